/*
 * Gives access to stages by name and a bindable Caliburn collection of window stages.
 */
using System.Windows;
using PelsaVik.WindowsPresentation.Controls;
using Caliburn.Micro;
using PelsaVik.Desktop.Common.Interfaces;

namespace PelsaVik.Desktop.Common.Services
{
    public interface IStageManager
    {
        IStage GetStage(string name);

        BindableCollection<WindowStage> Stages { get; }
    }
}
