/*
 * Maps a DialogIcon value to one of the DataTemplate properties set from XAML, so a content
 * presenter can show the icon that matches a dialog's kind.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PelsaVik.Desktop.Common.ViewModels;

namespace PelsaVik.Desktop.Common.Views; 

internal class DialogIconTemplateSelector : DataTemplateSelector
{
    public DialogIconTemplateSelector()
    {
        // Preset so that None renders an empty template even when the XAML sets no EmptyTemplate.
        this.EmptyTemplate = new DataTemplate();
    }

    public DataTemplate OkTemplate { get; set; }

    public DataTemplate EmptyTemplate { get; set; }

    public DataTemplate ErrorTemplate { get; set; }

    public DataTemplate AlertTemplate { get; set; }

    public DataTemplate CriticalTemplate { get; set; }

    public DataTemplate NonCriticalTemplate { get; set; }

    public DataTemplate WarningTemplate { get; set; }

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        // An item that is not a DialogIcon, null included, becomes the enum's zero value here
        // instead of failing.
        switch ((item as DialogIcon?).GetValueOrDefault())
        {
            case DialogIcon.None:
                return this.EmptyTemplate;
            case DialogIcon.Ok:
                return this.OkTemplate;
            case DialogIcon.Error:
                return this.ErrorTemplate;
            case DialogIcon.Alert:
                return this.AlertTemplate;
            case DialogIcon.Critical:
                return this.CriticalTemplate;
            case DialogIcon.NonCritical:
                return this.NonCriticalTemplate;
            case DialogIcon.Warning:
                return this.WarningTemplate;
            // A DialogIcon value outside these seven cases, such as a cast integer, throws.
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

}
