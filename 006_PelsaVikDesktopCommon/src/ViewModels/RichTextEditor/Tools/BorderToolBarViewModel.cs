/*
 * Keeps a border color and thickness picker in step with a target control, which is the container
 * given to SetContainer or else the RichTextBox. SetContainer reads the control's current border
 * into the two selected values without writing anything back. A user choice through the public
 * properties writes the new brush or thickness to the control, raises a change notification and
 * returns focus. Choosing a thickness also closes the drop-down.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PelsaVik.Desktop.Common.ViewModels.RichTextEditor.Tools;

public class BorderToolBarViewModel : ToolBarViewModelBase
{
    /// <summary>
    /// Target set by SetContainer; while it is null, every read and write falls back to the
    /// RichTextBox.
    /// </summary>
    private Control _container;
    private double? _selectedBorderThickness;
    private Color _selectedBorderColor;
    private bool _showDropDown;
    
    /// <summary>
    /// Setter for container.
    /// </summary>
    /// <param name="control">Container control.</param>
    public void SetContainer(Control control)
    {
        _container = control;
        // Both reads pass isPrivateSet true, so loading the control's current border only updates
        // the bindings and never writes back to the control or moves focus.
        SetBorderThickness();
        SetBorderColor();
    }
    
    public Color SelectedBorderColor
    {
        get => _selectedBorderColor;
        set => SetSelectedBorderColor(value);
    }
    
    /// <summary>
    /// isPrivateSet true marks a value loaded from the control, and false marks a user choice; only
    /// a user choice writes the brush and refocuses. An equal color returns before any
    /// notification.
    /// </summary>
    private void SetSelectedBorderColor(Color value, bool isPrivateSet = false)
    {
        if (value.Equals(_selectedBorderColor))
        {
            return;
        }

        _selectedBorderColor = value;

        if (!isPrivateSet)
        {
            UpdateBorderColorSelection(value);
        }

        NotifyOfPropertyChange(() => SelectedBorderColor);

        if (!isPrivateSet)
        {
            Focus();
        }
    }
    
    private void SetBorderColor()
    {
        var container = _container ?? RichTextBox;

        if (container is not null)
        {
            var color = container.GetValue(Control.BorderBrushProperty) as SolidColorBrush;
            // A missing or non-solid brush shows as Transparent.
            SetSelectedBorderColor(color?.Color ?? Colors.Transparent, true);
        }
    }

    private void UpdateBorderColorSelection(Color value)
    {
        var container = _container ?? RichTextBox;

        if (container is not null)
        {
            container.BorderBrush = new SolidColorBrush(value);
        }
    }
    
    /// <summary>
    /// Fixed steps of 0.5 from 0 to 5, built anew on each read.
    /// </summary>
    public IEnumerable<double> BorderThicknesses => [0.0, 0.5, 1.0, 1.5, 2.0, 2.5, 3.0, 3.5, 4.0, 4.5, 5.0];
    
    public bool ShowDropDown
    {
        get => _showDropDown;
        set
        {
            if (value == _showDropDown)
            {
                return;
            }
            
            _showDropDown = value;
            NotifyOfPropertyChange("ShowDropDown");
        }
    }
    
    public void Close()
    {
        ShowDropDown = false;
    }
    
    public double? SelectedBorderThickness
    {
        get => _selectedBorderThickness;
        set => SetSelectedBorderThickness(value);
    }
    
    private void SetSelectedBorderThickness(double? value, bool isPrivateSet = false)
    {
        // Close runs before the equality check, so picking the thickness that is already selected
        // still hides the drop-down.
        Close();
        if (value.Equals(_selectedBorderThickness))
        {
            return;
        }

        _selectedBorderThickness = value;

        if (!isPrivateSet)
        {
            UpdateBorderThicknessSelection(value);
        }

        NotifyOfPropertyChange(() => SelectedBorderThickness);

        if (!isPrivateSet)
        {
            Focus();
        }
    }
    
    private void SetBorderThickness()
    {
        var container = _container ?? RichTextBox;
        if (container is not null)
        {
            var thickness = (Thickness)container.GetValue(Control.BorderThicknessProperty);
            // Only the left side is read: a Thickness of (1,2,3,4) shows as 1.
            SetSelectedBorderThickness(thickness.Left, true);
        }
    }

    private void UpdateBorderThicknessSelection(double? value)
    {
        var container = _container ?? RichTextBox;
        // A null thickness leaves the control unchanged.
        if (container is not null && value.HasValue)
        {
            // Writes a uniform border: 2.5 sets all four sides to 2.5 and replaces any uneven
            // sides.
            container.BorderThickness = new Thickness(value.Value);
        }
    }
}
