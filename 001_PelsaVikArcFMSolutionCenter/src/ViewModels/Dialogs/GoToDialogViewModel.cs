/*
 * Backs a dialog where the user enters a deep link to go to. The caption and the confirm button
 * text start from localized resources, and DeepLink starts null. Confirm closes with false and
 * CloseDialog with true.
 */
using PelsaVik.ArcFMSolutionCenter.Properties;
using PelsaVik.Desktop.Common.ViewModels;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels.Dialogs
{
    /// <summary>
    /// View model for go to dialog.
    /// </summary>
    public class GoToDialogViewModel : DialogBase
    {
        private string _caption;
        private string _confirmText;
        private string _deepLink;

        public GoToDialogViewModel()
        {
            // Fields are assigned directly because nothing is bound yet, so no change notification
            // is needed.
            _caption = Resources.Label_GoTo;
            _confirmText = Resources.Label_Go;
        }

        public string Caption
        {
            get { return _caption; }
            set { Set(ref _caption, value); }
        }

        public string DeepLink
        {
            get { return _deepLink; }
            set { Set(ref _deepLink, value); }
        }

        public string ConfirmText
        {
            get { return _confirmText; }
            set { Set(ref _confirmText, value); }
        }

        /// <summary>
        /// confirm dialog
        /// </summary>
        public void Confirm()
        {
            Close(false);
        }

        /// <inheritdoc />
        public void CloseDialog()
        {
            Close(true);
        }
    }
}
