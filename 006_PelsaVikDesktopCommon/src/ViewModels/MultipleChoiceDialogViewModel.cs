/*
 * Backs a dialog that offers two or more labelled choices and records which one was picked by its
 * key. Select stores the chosen key and closes normally. Cancel and the window's close end the
 * dialog as canceled only when a cancel text exists; otherwise they do nothing. Callers check
 * Canceled first and then read SelectedKey.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;

namespace PelsaVik.Desktop.Common.ViewModels
{
    public class DialogChoice
    {
        public DialogChoice(string key, string header) : this(key, header, string.Empty)
        {
        }

        /// <summary>
        /// Only the key is null-checked. The sub-header's visibility is fixed here, so an empty
        /// sub-header stays collapsed.
        /// </summary>
        public DialogChoice(string key, string header, string subHeader)
        {
            if (key is null) throw new ArgumentNullException(nameof(key));
            Key = key;
            Header = header;
            SubHeader = subHeader;
            SubHeaderVisibility = string.IsNullOrEmpty(subHeader) ? Visibility.Collapsed : Visibility.Visible;
        }

        public string Key { get; }
        public string Header { get; }
        public string SubHeader { get; }
        public Visibility SubHeaderVisibility { get; }
    }

    public class MultipleChoiceDialogViewModel : DialogBase
    {
        private string _caption;
        private string _cancelText;
        private string _message;

        public MultipleChoiceDialogViewModel(string caption, string message, params DialogChoice[] choices)
            : this(caption, message, string.Empty, choices)
        {
        }

        public MultipleChoiceDialogViewModel(string caption, string message, string cancelText,
                                             params DialogChoice[] choices)
        {
            _caption = caption;
            _message = message;
            _cancelText = cancelText;
            // Fewer than two choices throws, for example a single choice or none at all.
            if (choices.Length < 2)
                throw new InvalidOperationException("A multiple choice dialog requires two or more choices.");
            Choices = choices;
        }

        public string Caption
        {
            get => _caption;
            set
            {
                if (value == _caption) return;
                _caption = value;
                NotifyOfPropertyChange(() => Caption);
            }
        }

        public string Message
        {
            get => _message;
            set
            {
                if (value == _message) return;
                _message = value;
                NotifyOfPropertyChange(() => Message);
            }
        }

        public string CancelText
        {
            get => _cancelText;
            set
            {
                if (value == _cancelText) return;
                _cancelText = value;
                NotifyOfPropertyChange(() => CancelText);
                // CanCancel is derived from the cancel text, so it is refreshed along with it.
                NotifyOfPropertyChange(() => CanCancel);
            }
        }

        public IEnumerable<DialogChoice> Choices { get; }

        public void Select(DialogChoice choice)
        {
            // A null choice is ignored and the dialog stays open.
            if (choice != null)
            {
                SelectedKey = choice.Key;
                Close();
            }
        }

        /// <summary>
        /// Stays null if the dialog closes without a selection.
        /// </summary>
        public string SelectedKey { get; private set; }

        public void Cancel()
        {
            if (CanCancel)
                Close(true);
        }

        public void CloseDialog()
        {
            Cancel();
        }

        /// <summary>
        /// With a null or empty cancel text, the dialog can only be closed by picking a choice.
        /// </summary>
        public bool CanCancel => !string.IsNullOrEmpty(CancelText);
    }
}
