using System.Linq.Expressions;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using PelsaVik.Desktop.Common.Extensions;
using PelsaVik.WindowsPresentation.Data;

namespace PelsaVik.Desktop.Common.ViewModels.RichTextEditor.Tools;

public class FormatTextToolBarViewModel : ToolBarViewModelBase
{
    private readonly DelegateCommand _boldCommand;
    private readonly DelegateCommand _italicCommand;
    private readonly DelegateCommand _underlineCommand;

    #region Constructor
    // ReSharper disable once NotNullMemberIsNotInitialized
    public FormatTextToolBarViewModel()
    {
        // All three commands share HasTextSelection as their enablement check, so
        // OnTextSelectionChanged refreshes them together.
        _boldCommand = new DelegateCommand(ExecuteBold, HasTextSelection);
        _italicCommand = new DelegateCommand(ExecuteItalic, HasTextSelection);
        _underlineCommand = new DelegateCommand(ExecuteUnderline, HasTextSelection);
    }
    #endregion

    protected override void KeyUp(object sender, KeyEventArgs e)
    {
        base.KeyUp(sender, e);
        
        // Fires on release of these keys with or without modifiers, so the state is read again
        // after formatting done from the keyboard and also after plain typing of those letters.
        switch (e.Key)
        {
            case Key.B: NotifyOfPropertyChange("IsBold"); break;
            case Key.I: NotifyOfPropertyChange("IsItalic"); break;
            case Key.U: NotifyOfPropertyChange("IsUnderlined"); break;
        }
    }
    
    #region Commands
    public ICommand BoldCommand => _boldCommand;

    public ICommand ItalicCommand => _italicCommand;

    public ICommand UnderlineCommand => _underlineCommand;
    #endregion

    #region Bindable methods
    /// <summary>
    /// Reads straight from the current selection each time; nothing is cached, so a notification is
    /// enough to refresh the binding.
    /// </summary>
    public bool IsBold => TextSelection.IsBold();

    public bool IsItalic => TextSelection.IsItalic();

    public bool IsUnderlined => TextSelection.IsUnderlined();

    protected override void OnTextSelectionChanged()
    {
        base.OnTextSelectionChanged();
        _boldCommand.RaiseCanExecuteChanged();
        _italicCommand.RaiseCanExecuteChanged();
        _underlineCommand.RaiseCanExecuteChanged();
        
        NotifyOfPropertyChange(() => IsBold);
        NotifyOfPropertyChange(() => IsItalic);
        NotifyOfPropertyChange(() => IsUnderlined);
    }
    #endregion

    #region Execute command methods
    private void ExecuteUnderline()
    {
        var textSelection = TextSelection;
        if (textSelection is not null)
        {
            // A selection with mixed decorations yields a value that is not a collection; the
            // as-cast turns it into null and then an empty set, so the toggle adds underline.
            var applyphysical = textSelection.GetPropertyValue(Inline.TextDecorationsProperty) as TextDecorationCollection;
            applyphysical ??= [];
            var isUnderlined = applyphysical.Contains(TextDecorations.Underline[0]);

            // Changes go to a copy, which leaves the collection read from the selection untouched
            // and keeps other decorations such as strikethrough.
            var physical = new TextDecorationCollection(applyphysical);

            if (isUnderlined)
            {
                physical.Remove(TextDecorations.Underline[0]);
            }
            else
            {
                physical.Add(TextDecorations.Underline[0]);
            }

            textSelection.ApplyPropertyValue(Inline.TextDecorationsProperty, physical);
            NotifyOfPropertyChange(() => IsUnderlined);
        }

        // Focus returns to the editor even when there is no selection.
        Focus();
    }

    private void ExecuteItalic()
    {
        var textSelection = TextSelection;
        if (textSelection is not null)
        {
            // Passes Italic and Normal as the two font style values for the toggle.
            ToggleProperty(textSelection, TextElement.FontStyleProperty, FontStyles.Italic, FontStyles.Normal);
            NotifyOfPropertyChange(() => IsItalic);
        }

        Focus();

    }

    private void ExecuteBold()
    {
        var textSelection = TextSelection;
        if (textSelection is not null)
        {
            ToggleProperty(textSelection, TextElement.FontWeightProperty, FontWeights.Bold, FontWeights.Normal);
            NotifyOfPropertyChange(() => IsBold);
        }

        Focus();
    }
    #endregion
}
