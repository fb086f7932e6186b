/*
 * Base class for stages that keeps the display name and Name and maps Show and Close onto Caliburn
 * activation. Show activates the screen, and Close deactivates it without closing it, so the stage
 * can be shown again.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using Caliburn.Micro;
using PelsaVik.Client.Common.Validation;
using PelsaVik.Desktop.Common.Interfaces;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels.Stages
{
    public abstract class StageViewModelBase : Screen, IStage
    {
        private string _displayName = string.Empty;

        protected StageViewModelBase()
        {
        }

        public override string DisplayName
        {
            get => _displayName;

            // Skips the notification when the value is unchanged.
            set
            {
                if (value == _displayName)
                {
                    return;
                }

                _displayName = value;
                NotifyOfPropertyChange(() => DisplayName);
            }
        }

        public string Name { get; protected set; }


        /// <summary>
        /// The deactivation task is not awaited, so Close returns before deactivation finishes.
        /// </summary>
        public virtual void Close()
        {
            ((IDeactivate)this).DeactivateAsync(close: false, CancellationToken.None);
        }

        public virtual void Show()
        {
            ((IActivate)this).ActivateAsync(CancellationToken.None);
        }
    }
}
