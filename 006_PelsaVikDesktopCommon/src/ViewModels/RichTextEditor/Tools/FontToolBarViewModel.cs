/*
 * Drives the font family, size and color pickers for the RichTextBox selection. Each selection
 * change reads the three values from the selection into the bound properties without applying
 * them. A user choice applies the value to the selected range, or to the RichTextBox defaults when
 * nothing is selected, and sets a pending flag. When typed text next arrives with an empty
 * selection, the pending formatting becomes an empty Run at the caret, so the typed characters
 * pick it up.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using PelsaVik.Desktop.Common.Extensions;

namespace PelsaVik.Desktop.Common.ViewModels.RichTextEditor.Tools;

/// <summary>
/// Class representing the view model for font tool.
/// </summary>
public class FontToolBarViewModel(): ToolBarViewModelBase
{
    /// <summary>
    /// Set to true after a user choice through a public setter and to false after a value is loaded
    /// from the selection; the next text input consumes it.
    /// </summary>
    private bool _pendingUserChanges;
    private Color _selectedFontColor;
    private FontFamily _selectedFontFamily;
    private double? _selectedFontSize;

    protected override void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        if (_pendingUserChanges)
        {
            // When text is selected, the typed input replaces it and no run is built; the flag is
            // cleared in either case.
            if (string.IsNullOrEmpty(TextSelection.Text))
            {
                // The run goes at the nearest insertion position after the caret, so it lands in
                // valid content.
                var position = RichTextBox.CaretPosition.GetInsertionPosition(LogicalDirection.Forward);
                // Bold, italic and underline copy the selection's state, while family, color and
                // size take the picker values; a null size falls back to the first list entry, 7.
                var run = new Run(string.Empty, position)
                {
                    FontWeight = TextSelection.IsBold() ? FontWeights.Bold : FontWeights.Normal,
                    FontStyle = TextSelection.IsItalic() ? FontStyles.Italic : FontStyles.Normal
                };
                    
                if (TextSelection.IsUnderlined() && !run.TextDecorations.Contains(TextDecorations.Underline[0]))
                    run.TextDecorations.Add(TextDecorations.Underline[0]);

                if (!TextSelection.IsUnderlined() && run.TextDecorations.Contains(TextDecorations.Underline[0]))
                    run.TextDecorations.Remove(TextDecorations.Underline[0]);
                    
                run.FontFamily = SelectedFontFamily;
                run.Foreground = new SolidColorBrush(SelectedFontColor);
                run.FontSize = SelectedFontSize ?? FontSizes.First();
                    
                // Moving the caret to the end of the new empty run makes the following input go
                // into it.
                RichTextBox.CaretPosition = run.ContentEnd;
            }
                
            _pendingUserChanges = false;
        }
            
        // The base handler runs last, after the caret has moved.
        base.OnPreviewTextInput(sender, e);
    }
    
    protected override void OnTextSelectionChanged()
    {
        base.OnTextSelectionChanged();
        // All three calls load with isPrivateSet true, so they refresh the bindings and clear
        // _pendingUserChanges without editing the document.
        SetFontFamily();
        SetFontSize();
        SetFontColor();
    }
        
    /// <summary>
    /// Sorted by family name and enumerated again on every read.
    /// </summary>
    public IEnumerable<FontFamily> FontFamilies => Fonts.SystemFontFamilies.OrderBy(f => f.Source);

    public FontFamily SelectedFontFamily
    {
        get => _selectedFontFamily;
        set => SetSelectedFontFamily(value);
    }

    private void SetSelectedFontFamily(FontFamily value, bool isPrivateSet = false)
    {
        // A null family never counts as equal, so the null from a mixed selection is stored and
        // notified every time.
        if (value is not null && value.Equals(_selectedFontFamily))
        {
            return;
        }

        _selectedFontFamily = value;
            
        if (!isPrivateSet)
        {
            UpdateFontFamilySelection(value);
        }

        NotifyOfPropertyChange(() => SelectedFontFamily);
            
        if (!isPrivateSet)
        {
            Focus();
        }

        // Reached only when the value changed; picking the current value again leaves the pending
        // flag as it was.
        _pendingUserChanges = !isPrivateSet;
    }
        
    private void SetFontFamily()
    {
        if (TextSelection is not null)
        {
            var fontFamily = TextSelection.GetPropertyValue(TextElement.FontFamilyProperty);
            // UnsetValue means the selection mixes families, and the picker then shows no family.
            SetSelectedFontFamily(fontFamily == DependencyProperty.UnsetValue ? null : (FontFamily)fontFamily, true);
        }
    }
    
    private void UpdateFontFamilySelection(FontFamily value)
    {
        if (RichTextBox is null)
        {
            return;
        }
            
        var selection = TextSelection;
        if (selection is not null)
        {
            // An empty selection sets the control-wide default rather than a range property; the
            // pending run built in OnPreviewTextInput then carries the value into new text.
            if (selection.IsEmpty)
            {
                RichTextBox.FontFamily = value;
            }
            else
            {
                TextRange editableTextRange = new(selection.Start, selection.End);
                editableTextRange.ApplyPropertyValue(TextElement.FontFamilyProperty, value);
            }
        }
    }
    
    public IEnumerable<double> FontSizes => [7, 8, 9, 10, 11, 12, 14, 16, 18, 24, 36, 48, 72, 96];

    public double? SelectedFontSize
    {
        get => _selectedFontSize;
        set => SetSelectedFontSize(value);
    }
    
    private void SetSelectedFontSize(double? value, bool isPrivateSet = false)
    {
        if (value.Equals(_selectedFontSize))
        {
            return;
        }

        _selectedFontSize = value;
            
        if (!isPrivateSet)
        {
            UpdateFontSizeSelection(value);
        }

        NotifyOfPropertyChange(() => SelectedFontSize);
            
        if (!isPrivateSet)
        {
            Focus();
        }

        _pendingUserChanges = !isPrivateSet;
    }

    private void SetFontSize()
    {
        if (TextSelection is not null)
        {
            var fontSize = TextSelection.GetPropertyValue(TextElement.FontSizeProperty);
            // A selection with mixed sizes shows the first size, 7, rather than null.
            SetSelectedFontSize(fontSize == DependencyProperty.UnsetValue ? FontSizes.First() : (double)fontSize, true);
        }
    }
    
    private void UpdateFontSizeSelection(double? value)
    {
        if (RichTextBox is null)
        {
            return;
        }

        // A cleared size changes nothing in the document.
        if (!value.HasValue)
        {
            return;
        }
            
        var selection = TextSelection;
        if (selection is not null)
        {
            if (selection.IsEmpty)
            {
                RichTextBox.FontSize = value.Value;
            }
            else
            {
                TextRange editableTextRange = new(selection.Start, selection.End);
                editableTextRange.ApplyPropertyValue(TextElement.FontSizeProperty, value.Value);
            }
        }
    }

    public Color SelectedFontColor
    {
        get => _selectedFontColor;
        set => SetSelectedFontColor(value);
    }
    
    private void SetSelectedFontColor(Color value, bool isPrivateSet = false)
    {
        if (value.Equals(_selectedFontColor))
        {
            return;
        }

        _selectedFontColor = value;
            
        if (!isPrivateSet)
        {
            UpdateFontColorSelection(value);
        }

        NotifyOfPropertyChange(() => SelectedFontColor);

        if (!isPrivateSet)
        {
            Focus();
        }

        _pendingUserChanges = !isPrivateSet;
    }

    private void SetFontColor()
    {
        if (TextSelection is not null)
        {
            var color = TextSelection.GetPropertyValue(TextElement.ForegroundProperty);
            // A selection with mixed colors shows Black.
            SetSelectedFontColor(color == DependencyProperty.UnsetValue ? Colors.Black : ((SolidColorBrush)color).Color, true);
        }
    }
    
    private void UpdateFontColorSelection(Color value)
    {
        if (RichTextBox is null)
        {
            return;
        }
            
        var selection = TextSelection;
        if (selection is not null)
        {
            if (selection.IsEmpty)
            {
                RichTextBox.Foreground = new SolidColorBrush(value);
            }
            else
            {
                var editableTextRange = new TextRange(selection.Start, selection.End);
                editableTextRange.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush(value));
            }
        }
    }
}
