/*
 * Panes raise property change notifications and expose a header and a settable visibility.
 */
using System.ComponentModel;
using PelsaVik.Desktop.Common.ViewModels;

namespace PelsaVik.ArcFMSolutionCenter.Contracts;

public interface ISolutionCenterPaneViewModel : INotifyPropertyChanged
{
    public TextHeaderViewModel Header { get; }

    public bool IsVisible { get; set; }
}
