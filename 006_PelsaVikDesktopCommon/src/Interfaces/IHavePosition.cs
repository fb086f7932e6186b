using System.ComponentModel;
using System.Windows;
using PelsaVik.Desktop.Common.Models;

namespace PelsaVik.Desktop.Common.Interfaces
{
    /// <summary>
    /// A view model placed on an element canvas; ActualView is the view the canvas shows for it.
    /// </summary>
    public interface IHavePosition : INotifyPropertyChanged
    {
        PositionModel Position { get; set; }

        FrameworkElement ActualView { get; set; }
    }

    public interface ISelectable
    {
        bool Selected { get; }
    }
}
