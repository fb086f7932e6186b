/*
 * Extends the WPF ICommand with a read-only checked state and parameterized check, uncheck, toggle
 * and can-toggle operations.
 */
using System.Windows.Input;

namespace PelsaVik.Desktop.Common.Interfaces;

public interface IToggleCommand : ICommand
{
    public bool IsChecked { get; }

    public void Check(object parameter);

    public void Uncheck(object parameter);

    public bool CanToggle(object parameter);

    public void Toggle(object parameter);
}
