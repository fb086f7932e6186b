/*
 * Picks a toast's DataTemplate by ToastType: Alert and Error share the alert template, and
 * Completed has its own. Any other value, a null item or a non-ToastType item falls back to the
 * information template.
 */
using System.Windows;
using System.Windows.Controls;
using PelsaVik.Desktop.Common.Enumerations;

namespace PelsaVik.Desktop.Common.Views.Toast;

public class ToastTypeDataTemplateSelector : DataTemplateSelector
{
    public DataTemplate InformationTemplate { get; set; }
    public DataTemplate CompletedTemplate { get; set; }
    public DataTemplate AlertTemplate { get; set; }
    

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        if (item is not ToastType)
            return this.InformationTemplate;

        return (ToastType)item switch
        {
            ToastType.Alert or ToastType.Error => this.AlertTemplate,
            ToastType.Completed => this.CompletedTemplate,
            _ => this.InformationTemplate
        };
    }
}
