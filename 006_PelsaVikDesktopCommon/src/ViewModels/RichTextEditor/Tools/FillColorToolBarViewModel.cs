/*
 * Keeps a background color picker in step with a target control, which is the container given to
 * SetContainer or else the RichTextBox. Loading the current background only updates the bound
 * value. A user choice writes a solid brush to the control and refocuses the RichTextBox.
 */
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace PelsaVik.Desktop.Common.ViewModels.RichTextEditor.Tools;

/// <summary>
/// Class representing the view model for fill color tools.
/// </summary>
public class FillColorToolBarViewModel : ToolBarViewModelBase
{
    private Control _container;
    private Color _selectedBackgroundColor;
        
    /// <summary>
    /// Setter for container.
    /// </summary>
    /// <param name="control">Container control.</param>
    public void SetContainer(Control control)
    {
        _container = control;
        SetBackgroundColor();
    }
        
    public Color SelectedBackgroundColor
    {
        get => _selectedBackgroundColor;
        set => SetSelectedBackgroundColor(value);
    }
        
    /// <summary>
    /// With isPrivateSet true the color comes from the control and is not written back; an equal
    /// color returns before notifying.
    /// </summary>
    private void SetSelectedBackgroundColor(Color value, bool isPrivateSet = false)
    {
        if (value.Equals(_selectedBackgroundColor))
        {
            return;
        }

        _selectedBackgroundColor = value;
                
        if (!isPrivateSet)
        {
            UpdateBackgroundColorSelection(value);
        }

        NotifyOfPropertyChange(() => SelectedBackgroundColor);
                
        if (!isPrivateSet)
        {
            RichTextBox.Focus();
        }
    }
    
    private void SetBackgroundColor()
    {
        var container = _container ?? RichTextBox;

        if (container is not null)
        {
            var color = container.GetValue(Control.BackgroundProperty) as SolidColorBrush;
            // Gradient, image or missing brushes show as Transparent.
            SetSelectedBackgroundColor(color?.Color ?? Colors.Transparent, true);
        }
    }

    private void UpdateBackgroundColorSelection(Color value)
    {
        var container = _container ?? RichTextBox;

        if (container is not null)
        {
            container.Background = new SolidColorBrush(value);

            // Only when the target is the RichTextBox itself, a TextChanged event with
            // UndoAction.None is raised, so handlers of text changes also see the background
            // change even though the document content is unchanged.
            if (container.Equals(RichTextBox))
            {
                var args = new TextChangedEventArgs(TextBoxBase.TextChangedEvent, UndoAction.None);
                container.RaiseEvent(args);
            }
        }
    }
}
