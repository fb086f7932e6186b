/*
 * Puts an updates icon in the right-hand header that also acts as a WPF command: it can run only
 * while the update service reports an applied update, and running it shows the Updates stage. Two
 * sources tell bound controls to re-query CanExecute by raising CanExecuteChanged: the update
 * service's status event, which also copies the applied flag into IsEnabled, and the WPF
 * CommandManager's RequerySuggested.
 */
using Caliburn.Micro;
using PelsaVik.Desktop.Common.Composition;
using PelsaVik.Desktop.Common.Interfaces;
using PelsaVik.Desktop.Update;
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels.Header
{
    /// <summary>
    /// MEF exports this both as a right-header item, placed after the item named AlertsViewModel,
    /// and as its own type; NonShared gives every import a new instance.
    /// </summary>
    [Export(typeof(IRightHeaderItem))]
    [Name("UpdatesIconViewModel")]
    [Order(after: "AlertsViewModel")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(UpdatesIconViewModel))]
    public class UpdatesIconViewModel : PropertyChangedBase, IRightHeaderItem, ICommand
    {
        /// <summary>
        /// Lazy, so the Updates stage is resolved only the first time ShowUpdates runs.
        /// </summary>
        private readonly Lazy<IStage> _stage;
        private readonly IAppUpdate _appUpdate;
        private bool _isEnabled;

        [ImportingConstructor]
        public UpdatesIconViewModel([Import("Updates")] Lazy<IStage> stage, IAppUpdate appUpdate)
        {
            _stage = stage;
            _appUpdate = appUpdate;
            _appUpdate.AppUpdateStatusChanged += AppUpdateStatusChanged;
            _isEnabled = false;

            CommandManager.RequerySuggested += RequerySuggested;
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                _isEnabled = value;
                NotifyOfPropertyChange(() => IsEnabled);
            }
        }

        private void AppUpdateStatusChanged(object sender, AppUpdateStatusChangedEventArgs args)
        {
            OnCanExecuteChanged();
            IsEnabled = args.UpdateHasBeenApplied;
        }

        private void RequerySuggested(object sender, EventArgs e)
        {
            OnCanExecuteChanged();
        }

        public void ShowUpdates()
        {
            // The shared Updates stage, the one the shell's stage manager hosts.
            _stage.Value.Show();
        }

        public bool CanExecute(object parameter)
        {
            // Reads the update service directly rather than IsEnabled, so the answer does not
            // depend on whether a status event has arrived yet.
            return _appUpdate.UpdateHasBeenApplied;
        }

        public void Execute(object parameter)
        {
            ShowUpdates();
        }

        public event EventHandler CanExecuteChanged;

        protected virtual void OnCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
