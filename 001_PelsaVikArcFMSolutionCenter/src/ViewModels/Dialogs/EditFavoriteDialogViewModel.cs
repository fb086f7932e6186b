/*
 * Backs a dialog for editing a favorite. The title and deep link are copied out of the given
 * FavoriteResource into bindable properties, so edits change only this view model and the caller
 * must read them back after closing. Confirm closes with false, while CloseDialog and Cancel both
 * close with true, so callers can tell acceptance from dismissal by that value.
 */
using PelsaVik.ArcFMSolutionCenter.ViewModels.Panes.Settings.Favorites;
using PelsaVik.Desktop.Common.ViewModels;
using PelsaVik.WindowsPresentation.Properties;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels.Dialogs
{
    /// <summary>
    /// View model to edit favorites
    /// </summary>
    public class EditFavoriteDialogViewModel : DialogBase
    {
        private string _title;
        private string _deepLink;
        private string _confirmText;
        private string _cancelText;

        public EditFavoriteDialogViewModel(FavoriteResource favoriteResource)
        {
            Title = favoriteResource.Title;
            DeepLink = favoriteResource.DeepLink;
            // The button captions come from the shared WindowsPresentation resources rather than
            // this project's own resources.
            ConfirmText = Resources.Label_OK;
            CancelText = Resources.Label_Cancel;
        }

        public string Title
        {
            get { return _title; }
            set { Set(ref _title, value); }
        }

        public string DeepLink
        {
            get { return _deepLink; }
            set { Set(ref _deepLink, value); }
        }

        public string CancelText
        {
            get { return _cancelText; }
            set { Set(ref _cancelText, value); }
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

        public void Cancel()
        {
            Close(true);
        }
    }
}
