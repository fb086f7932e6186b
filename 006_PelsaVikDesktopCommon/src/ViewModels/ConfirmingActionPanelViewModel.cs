/*
 * Drives a panel with three states that never show together: the idle action panel, a confirmation
 * prompt and a progress spinner. ConfirmAction stores an async action and shows the prompt. Yes
 * runs the stored action behind the spinner and No drops it, and both end back in the idle state.
 * ExecuteAction runs an action at once without prompting. Failures are caught, logged when
 * LogErrors is set, and passed to whichever error channel the constructor supplied, so a failed
 * action still returns the panel to idle.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Desktop.Common.Extensions;
using PelsaVik.Desktop.Common.ViewModels.Notifications;

namespace PelsaVik.Desktop.Common.ViewModels
{
    public class ConfirmingActionPanelViewModel : PropertyChangedBase
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly INotificationService? _notifications;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _confirmationPanelIsVisible;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _actionPanelIsVisible;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _progressBarIsVisible;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _confirmationText = null!;

        /// <summary>
        /// Each public constructor sets at most one of this and _notifications. With the
        /// parameterless one, errors are only logged, and only if LogErrors is true.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Action<Exception>? _onError;
        protected Func<Task>? ConfirmationAction { get; set; }

        /// <summary>
        /// Starts in the idle state, with the action panel shown and the spinner and prompt hidden.
        /// </summary>
        public ConfirmingActionPanelViewModel()
        {
            HideSpinner();
            ConfirmationPanelIsVisible = false;
        }

        public ConfirmingActionPanelViewModel(INotificationService notifications) : this()
        {
            _notifications = notifications;
        }

        public ConfirmingActionPanelViewModel(Action<Exception> onError) : this()
        {
            _onError = onError;
        }

        public bool ConfirmationPanelIsVisible
        {
            get => _confirmationPanelIsVisible;
            set => Set(ref _confirmationPanelIsVisible, value);
        }

        public bool ActionPanelIsVisible
        {
            get => _actionPanelIsVisible;
            set
            {
                // ActionPanelVisibility is derived from this flag, so it is re-raised only when
                // the flag really changed.
                if (Set(ref _actionPanelIsVisible, value))
                {
                    NotifyOfPropertyChange(() => ActionPanelVisibility);
                }
            }
        }

        public Visibility ActionPanelVisibility => ActionPanelIsVisible ? Visibility.Visible : Visibility.Collapsed;

        public string ConfirmationText
        {
            get => _confirmationText;
            set => Set(ref _confirmationText, value);
        }


        public bool ProgressBarIsVisible
        {
            get => _progressBarIsVisible;
            set => Set(ref _progressBarIsVisible, value);
        }

        public async Task Yes()
        {
            ShowSpinner();
            // With no stored action, Yes just shows the spinner briefly and returns to idle.
            if (ConfirmationAction != null)
            {
                try
                {
                    await ConfirmationAction();
                }
                catch (Exception e)
                {
                    if (LogErrors)
                    {
                        ErrorHandlingExtensions.DefaultLogger.LogError(e);
                    }

                    _onError?.Invoke(e);
                    _notifications?.AddMessage(new ErrorNotificationViewModel(e, nameof(Yes)), true);
                }
            }
            HideSpinner();
        }

        public void No()
        {
            // Dropping the action means a later Yes does nothing until ConfirmAction stores a new
            // one.
            ConfirmationAction = null;
            HideSpinner();
        }

        public void ConfirmAction(string confirmationText, Func<Task> confirmationAction)
        {
            ConfirmationAction = confirmationAction;
            ConfirmationText = confirmationText;
            ConfirmationPanelIsVisible = true;
            ActionPanelIsVisible = false;
        }

        /// <summary>
        /// Uses the same error handling as Yes, but runs the given action without a prompt and
        /// leaves ConfirmationAction untouched.
        /// </summary>
        public async Task ExecuteAction(Func<Task> confirmationAction)
        {
            ShowSpinner();
            try
            {
                await confirmationAction();
            }
            catch (Exception e)
            {
                if (LogErrors)
                {
                    ErrorHandlingExtensions.DefaultLogger.LogError(e);
                }

                _onError?.Invoke(e);
                _notifications?.AddMessage(new ErrorNotificationViewModel(e, nameof(ExecuteAction)), true);
            }
            HideSpinner();
        }

        /// <summary>
        /// ShowSpinner and HideSpinner set all three flags together, so only one panel is visible
        /// at a time.
        /// </summary>
        public void ShowSpinner()
        {
            ActionPanelIsVisible = false;
            ProgressBarIsVisible = true;
            ConfirmationPanelIsVisible = false;
        }

        public void HideSpinner()
        {
            ConfirmationPanelIsVisible = false;
            ProgressBarIsVisible = false;
            ActionPanelIsVisible = true;
        }

        public bool LogErrors { get; set; }
    }
}
