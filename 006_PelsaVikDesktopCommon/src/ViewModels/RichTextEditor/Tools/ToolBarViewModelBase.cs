/*
 * Base for rich-text toolbars. SetTarget moves the selection, text-input and key-up handlers from
 * the previous RichTextBox to the new one and loads its current selection. After that, every
 * SelectionChanged event resets TextSelection, and each assignment calls OnTextSelectionChanged so
 * derived toolbars can refresh commands and state. The static helpers read, apply or toggle one
 * dependency property across a TextRange.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Caliburn.Micro;

namespace PelsaVik.Desktop.Common.ViewModels.RichTextEditor.Tools
{
    public abstract class ToolBarViewModelBase : PropertyChangedBase
    {
        private TextSelection _textSelection;

        protected TextSelection TextSelection
        {
            get => _textSelection;
            set
            {
                // The hook runs on every assignment, even when the same selection is assigned
                // again.
                _textSelection = value;
                OnTextSelectionChanged();
            }
        }

        protected RichTextBox RichTextBox { get; private set; }

        protected virtual void OnTextSelectionChanged() { }

        protected virtual void KeyUp(object sender, KeyEventArgs e) { }

        public void Focus()
        {
            RichTextBox?.Focus();
        }

        public void SetTarget(RichTextBox textBox)
        {
            // Detaching from the previous box first means it no longer drives this toolbar after a
            // switch.
            var previous = RichTextBox;
            if (previous != null)
            {
                previous.SelectionChanged -= OnSelectionChanged;
                previous.PreviewTextInput -= OnPreviewTextInput;
                previous.KeyUp -= KeyUp;
            }

            // With a null target the old handlers are removed, but TextSelection keeps its last
            // value.
            RichTextBox = textBox;
            if (textBox != null)
            {
                // This keeps the selection highlighted while focus sits on the toolbar rather than
                // the text box.
                textBox.IsInactiveSelectionHighlightEnabled = true;
                TextSelection = textBox.Selection;
                textBox.SelectionChanged += OnSelectionChanged;
                textBox.PreviewTextInput += OnPreviewTextInput;
                textBox.KeyUp += KeyUp;
            }
        }

        protected virtual void OnPreviewTextInput(object sender, TextCompositionEventArgs e) { }

        /// <summary>
        /// HasTextSelection checks only that a selection object exists; an empty caret selection
        /// still counts.
        /// </summary>
        protected bool HasTextSelection() => _textSelection != null;

        protected static bool IsPropertySet(TextRange selection, DependencyProperty property, object value)
        {
            return Equals(selection.GetPropertyValue(property), value);
        }

        protected static void SetProperty(TextRange selection, DependencyProperty property, object value)
        {
            selection.ApplyPropertyValue(property, value);
        }

        protected static void ToggleProperty(TextRange selection, DependencyProperty property, object on, object off)
        {
            // The property is switched off only when the whole range already has the "on" value. A
            // mixed range reads as UnsetValue and is switched on.
            var value = IsPropertySet(selection, property, on) ? off : on;
            SetProperty(selection, property, value);
        }

        protected void OnSelectionChanged(object sender, RoutedEventArgs e)
        {
            var textBox = RichTextBox;
            // With no target attached, the selection becomes null, which disables commands that
            // use HasTextSelection.
            TextSelection = textBox?.Selection;
        }
    }
}
