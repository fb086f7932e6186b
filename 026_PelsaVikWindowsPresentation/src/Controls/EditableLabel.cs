/*
 * A TextBox that acts as a label and starts read-only. A left double-click enters edit mode when
 * CanEdit is true and otherwise only selects all text. Pressing Enter or losing focus returns it
 * to read-only and clears the selection. IsInEditMode and CanEdit each set IsReadOnly through
 * their change callbacks, so whichever changes last decides it. Right-click handling is let
 * through only while editing or when text is selected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PelsaVik.WindowsPresentation.Controls
{
    public class EditableLabel : TextBox
    {
        public static readonly DependencyProperty IsInEditModeProperty =
            DependencyProperty.Register("IsInEditMode",
                typeof(bool), typeof(EditableLabel),
            new PropertyMetadata(false, OnIsInEditModeChanged));

        public static readonly DependencyProperty CanEditProperty =
            DependencyProperty.Register("CanEdit",
                typeof(bool), typeof(EditableLabel),
            new PropertyMetadata(true, OnCanEditChanged));

        public static readonly DependencyProperty SelectAllOnEditProperty =
            DependencyProperty.Register("SelectAllOnEdit",
                typeof(bool), typeof(EditableLabel),
            new PropertyMetadata(false));

        static EditableLabel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EditableLabel), 
                new FrameworkPropertyMetadata(typeof(EditableLabel)));
        }

        public EditableLabel()
        {
            // CanEdit's default of true raises no change callback, so this read-only state holds
            // until CanEdit or IsInEditMode actually changes.
            this.IsReadOnly = true;
        }

        public bool IsInEditMode
        {
            get => (bool)GetValue(IsInEditModeProperty);
            set => SetValue(IsInEditModeProperty, value);
        }

        private static void OnIsInEditModeChanged(DependencyObject d,
                                                  DependencyPropertyChangedEventArgs e)
        {
            var label = d as EditableLabel;
            if (label is not null)
            {
                if (e.NewValue is bool)
                {
                    // Writing back the same value raises no new change callback. IsReadOnly then
                    // follows it, so binding IsInEditMode to true makes the box writable.
                    label.IsInEditMode = (bool)e.NewValue;
                    label.IsReadOnly = !label.IsInEditMode;
                }
            }
        }

        public bool CanEdit
        {
            get => (bool)GetValue(CanEditProperty);
            set => SetValue(CanEditProperty, value);
        }

        private static void OnCanEditChanged(DependencyObject d,
                                             DependencyPropertyChangedEventArgs e)
        {
            var label = d as EditableLabel;
            if (label is not null)
            {
                // Setting CanEdit to true clears IsReadOnly even when IsInEditMode is false.
                label.IsReadOnly = !label.CanEdit;
            }
        }

        public bool SelectAllOnEdit
        {
            get => (bool)GetValue(SelectAllOnEditProperty);
            set => SetValue(SelectAllOnEditProperty, value);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Enter)
            {
                // base runs first, so the key is processed before the box becomes read-only.
                SetReadonly();
            }
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (e.ChangedButton == MouseButton.Left)
            {
                if (CanEdit)
                {
                    SetEditing();
                }
                else
                {
                    // Queued on the dispatcher so the selection happens after the current
                    // double-click input has been processed, not inside it.
                    Dispatcher.BeginInvoke(SelectAll);
                }
            }
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            // Leaving focus always ends editing; the selection is cleared before base handling
            // runs.
            SetReadonly();
            base.OnLostFocus(e);
        }

        protected override void OnPreviewMouseRightButtonUp(MouseButtonEventArgs e)
        {
            // This reduces to "editing with CanEdit, or any selection". For example, CanEdit true,
            // not editing and no selection marks the event handled, so it goes no further.
            if ((CanEdit && (IsInEditMode || SelectionLength > 0))
            || (!CanEdit && SelectionLength > 0))
            {
                base.OnPreviewMouseRightButtonUp(e);
            }
            else
            {
                e.Handled = true;
            }
        }

        private void SetReadonly()
        {
            IsInEditMode = false;
            IsReadOnly = true;
            // Select(0, 0) clears any selection and puts the caret at the start.
            Select(0, 0);
        }

        private void SetEditing()
        {
            // Checks CanEdit again, so a direct call cannot enter edit mode when editing is off.
            if (CanEdit)
            {
                IsInEditMode = true;
                IsReadOnly = false;
                if (SelectAllOnEdit)
                {
                    Dispatcher.BeginInvoke(SelectAll);
                }
                else
                {
                    Select(0, 0);
                }
            }
        }
    }
}
