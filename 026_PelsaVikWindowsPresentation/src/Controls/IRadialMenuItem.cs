using System;
using System.Windows;
using System.Windows.Input;

namespace PelsaVik.WindowsPresentation.Controls
{
    /// <summary>
    /// An entry of a radial menu: a command item or a group of items.
    /// </summary>
    public interface IRadialMenuItem
    {
        bool IsChecked { get; }

        bool HasParent { get; set; }

        ICommand Command { get; }

        object CommandParameter { get; }

        IInputElement CommandTarget { get; }

        event EventHandler Executing;
    }
}
