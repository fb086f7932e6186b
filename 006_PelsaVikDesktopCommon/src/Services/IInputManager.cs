/*
 * Registers keyboard shortcuts as InputGesture-to-ICommand pairs, either scoped to a view
 * DependencyObject or global, with switches that disable and enable shortcuts per view.
 */
using System.Windows;
using System.Windows.Input;

namespace PelsaVik.Desktop.Common.Services
{
    public interface IInputManager
    {
        void SetShortcut(DependencyObject view, InputGesture gesture, ICommand command);

        void RemoveShortcut(DependencyObject view, InputGesture gesture);

        void SetGlobalShortcut(InputGesture gesture, ICommand command);

        void RemoveGlobalShortcut(InputGesture gesture);

        void DisableShortcuts(DependencyObject view);

        void EnableShortcuts(DependencyObject view);
    }
}
