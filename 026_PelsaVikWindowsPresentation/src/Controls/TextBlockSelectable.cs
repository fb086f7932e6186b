/*
 * Adds mouse text selection and copying to a TextBlock by painting a background brush over a
 * TextRange. A single left click records StartSelection and starts a drag. OnMouseMove repaints
 * the range up to the pointer, and OnMouseLeftButtonUp sets EndSelection and stores the range's
 * text in SelectedText. A double click selects the word under the pointer, and a Shift+click grows
 * the current selection to cover the clicked word. A class-level Copy binding copies SelectedText,
 * or the whole Text when nothing is selected, and losing focus clears the highlight unless focus
 * moves into a context menu.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace PelsaVik.WindowsPresentation.Controls
{
    public class TextBlockSelectable: TextBlock
    {
        /// <summary>
        /// Holds the text of the last completed selection. Only UpdateTextSelection writes it, and
        /// focus loss sets it to null. It is not updated while dragging.
        /// </summary>
        public static readonly DependencyProperty SelectedTextProperty = DependencyProperty.Register("SelectedText", typeof(string), typeof(TextBlockSelectable), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty SelectionBrushProperty = DependencyProperty.Register("SelectionBrush", typeof(Brush), typeof(TextBlockSelectable), new PropertyMetadata(Brushes.DeepSkyBlue));

        /// <summary>
        /// True between a single click and the next mouse-up. OnMouseMove and OnMouseLeftButtonUp
        /// do nothing while it is false.
        /// </summary>
        private bool _inSelectionMode;

        public Brush SelectionBrush
        {
            get => (Brush)GetValue(SelectionBrushProperty);
            set => SetValue(SelectionBrushProperty, value);
        }

        public string? SelectedText
        {
            get => (string?)GetValue(SelectedTextProperty);
            set => SetValue(SelectedTextProperty, value);
        }

        private TextPointer? EndSelection { get; set; }

        private TextPointer? StartSelection { get; set; }

        static TextBlockSelectable()
        {
            // Points the default style key at TextBlock, so the control uses the ordinary
            // TextBlock style instead of needing one of its own.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TextBlockSelectable), new FrameworkPropertyMetadata(typeof(TextBlock)));

            // Registered once for the class, so every instance answers ApplicationCommands.Copy
            // while it has keyboard focus.
            var cb = new CommandBinding(ApplicationCommands.Copy, PerformCopy, CanPerformCopy);
            CommandManager.RegisterClassCommandBinding(typeof(TextBlockSelectable), cb);
        }

        private static void CanPerformCopy(object sender, CanExecuteRoutedEventArgs e)
        {
            if (sender is not TextBlockSelectable source)
                return;

            // Copy is reported available whenever the sender is this control, even with nothing
            // selected, because PerformCopy falls back to the full text.
            e.CanExecute = e.Handled = true;
        }

        private static void PerformCopy(object sender, ExecutedRoutedEventArgs e)
        {
            if (sender is not TextBlockSelectable source)
                return;

            // Example: with no selection, Copy on a block showing "Total: 42" puts "Total: 42" on
            // the clipboard. If both SelectedText and Text are empty, nothing is copied and the
            // command stays unhandled.
            var textToCopy = string.IsNullOrEmpty(source.SelectedText) ? source.Text : source.SelectedText;

            if (string.IsNullOrEmpty(textToCopy))
                return;

            Clipboard.SetText(textToCopy);
            e.Handled = true;
        }

        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            // The control is normally not focusable. Making it focusable and focused here lets the
            // menu's Copy command route to it, and the requery makes CanPerformCopy run again.
            Focusable = true;
            Keyboard.Focus(this);
            CommandManager.InvalidateRequerySuggested();

            base.OnContextMenuOpening(e);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            var clickPosition = e.GetPosition(this);
            // Snapping to text returns the nearest character position even when the click lands on
            // empty space. A null result ends the handler and leaves the selection unchanged.
            var textPointer = GetPositionFromPoint(clickPosition, true);

            if (textPointer == null)
                return;

            // A triple or later click changes nothing.
            switch (e.ClickCount)
            {
                case 1:
                    if (HoldingShift())
                    {
                        ExpandSelection(textPointer);
                        UpdateTextSelection();
                        FocusAndInvalidateCommand();
                        break;
                    }

                    // Only the start is recorded here. The old EndSelection and highlight stay
                    // until the first mouse move or the mouse-up replaces them.
                    StartSelection = textPointer;
                    _inSelectionMode = true;
                    break;

                case 2:
                    var pointerRange = ExpandToWord(textPointer);

                    StartSelection = pointerRange.Start;
                    EndSelection = pointerRange.End;

                    UpdateTextSelection();
                    FocusAndInvalidateCommand();
                    break;
            }
        }

        private static bool HoldingShift()
        {
            return (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
        }

        /// <summary>
        /// The range only grows: the clicked word's start replaces StartSelection only if it lies
        /// earlier, and its end replaces EndSelection only if it lies later. Example: with a
        /// selection from offset 5 to 10, a Shift+click on a word spanning 12 to 15 keeps the start
        /// at 5 and moves the end to 15.
        /// </summary>
        private void ExpandSelection(TextPointer textPointer)
        {
            var pointerRange = ExpandToWord(textPointer);

            MoveStartSelection(pointerRange.Start);
            MoveEndSelection(pointerRange.End);
        }

        private void MoveEndSelection(TextPointer end)
        {
            if (EndSelection != null)
            {
                // A zero or negative offset means the candidate is at or before the current end,
                // so the end is kept.
                if (EndSelection.GetOffsetToPosition(end) <= 0)
                    return;

                EndSelection = end;
            }
            else
            {
                EndSelection = end;
            }
        }

        private void MoveStartSelection(TextPointer start)
        {
            if (StartSelection != null)
            {
                // A zero or positive offset means the candidate is at or after the current start,
                // so the start is kept.
                if (StartSelection.GetOffsetToPosition(start) >= 0)
                    return;

                StartSelection = start;
            }
            else
            {
                StartSelection = start;
            }
        }

        private void FocusAndInvalidateCommand()
        {
            Focusable = true;

            Keyboard.Focus(this);
            CommandManager.InvalidateRequerySuggested();
            // Clearing drag mode stops a later mouse move, after a double click or Shift+click,
            // from repainting a drag range from StartSelection.
            _inSelectionMode = false;
        }

        /// <summary>
        /// Counts letters and digits on each side of the pointer and returns the span they form.
        /// Any other character, such as '_' or '-', ends the word, and GetTextInRun looks only
        /// inside the current run, so a word is also cut at a run edge. Example: in "hello world"
        /// with the pointer between "wo" and "rld", two characters back and three forward give a
        /// range over "world".
        /// </summary>
        private static TextPointerRange ExpandToWord(TextPointer textPointer)
        {
            var lastBeforeText = textPointer.GetTextInRun(LogicalDirection.Backward);
            var firstAfterText = textPointer.GetTextInRun(LogicalDirection.Forward);

            var charactersBack = 0;
            for (var i = lastBeforeText.Length - 1; i >= 0; i--)
            {
                if (!char.IsLetterOrDigit(lastBeforeText[i]))
                    break;

                charactersBack++;
            }

            var charactersForward = 0;
            for (var i = 0; i < firstAfterText.Length; i++)
            {
                if (!char.IsLetterOrDigit(firstAfterText[i]))
                    break;

                charactersForward++;
            }

            var start = textPointer.GetPositionAtOffset(-charactersBack);
            var end = textPointer.GetPositionAtOffset(charactersForward);

            return new TextPointerRange(start, end);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);

            // Only a drag begun by a single click is finished here, because double clicks and
            // Shift+clicks have already set both ends.
            if (!_inSelectionMode)
                return;

            var clickPosition = e.GetPosition(this);

            // The release point becomes the end even when it lies before the start. The capture
            // taken during the drag is released at the end of this handler.
            EndSelection = GetPositionFromPoint(clickPosition, true);

            UpdateTextSelection();
            _inSelectionMode = false;
            CommandManager.InvalidateRequerySuggested();
            Mouse.Capture(null);
        }

        private void UpdateTextSelection()
        {
            // Clears the brush from the whole content first, so an earlier highlight never stays
            // next to the new one.
            ResetBackground();

            // When either end is missing, the method only clears the highlight and leaves
            // SelectedText as it was.
            if (StartSelection == null || EndSelection == null)
                return;

            var tr = new TextRange(StartSelection, EndSelection);

            tr.ApplyPropertyValue(TextElement.BackgroundProperty, SelectionBrush);

            SelectedText = tr.Text;
        }

        private void ResetBackground()
        {
            var tr = new TextRange(ContentStart, ContentEnd);
            tr.ApplyPropertyValue(TextElement.BackgroundProperty, Brushes.Transparent);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);

            // If focus moves into the context menu, the highlight and SelectedText are kept, so
            // the menu's Copy still copies the selection.
            if (e.NewFocus is ContextMenu)
                return;

            ResetBackground();
            Focusable = false;
            SelectedText = null;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (!_inSelectionMode || e.LeftButton != MouseButtonState.Pressed)
                return;

            ResetBackground();

            var endPoint = e.GetPosition(this);
            var endPosition = GetPositionFromPoint(endPoint, true);

            // StartSelection is set whenever drag mode is on, because the single-click branch sets
            // both together.
            var tr = new TextRange(StartSelection, endPosition);

            tr.ApplyPropertyValue(TextElement.BackgroundProperty, SelectionBrush);

            // Once the dragged range holds text, the control takes focus and captures the mouse,
            // so the mouse-up still arrives if the pointer leaves the control. If the control is
            // already focused, nothing more is done.
            if (!tr.IsEmpty)
            {
                if (IsFocused) return;

                Focusable = true;
                Keyboard.Focus(this);
                Mouse.Capture(this);
            }
            else
            {
                // An empty range makes the control unfocusable again.
                Focusable = false;
            }
        }

        protected internal sealed class TextPointerRange
        {
            public TextPointer Start { get; }
            public TextPointer End { get; }

            public TextPointerRange(TextPointer start, TextPointer end)
            {
                Start = start;
                End = end;
            }
        }
    }
}
