/*
 * Wraps one early-access entry as an editable, validated row. The constructor copies PackageId and
 * Enabled from the resource, starts change tracking, launches validation without awaiting it and
 * joins the shared aggregator. Remove hands the row to the owner's callback and then leaves the
 * aggregator. Error queries and ErrorsChanged subscriptions are forwarded to the Validation
 * object.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Caliburn.Micro;
using Nito.Mvvm;
using PelsaVik.Client.Common.Validation;
using PelsaVik.Client.Common.Validation.Aggregation;
using Resources = PelsaVik.ArcFMSolutionCenter.Properties.Resources;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels.Panes.Settings.EarlyAccess
{
    public class EarlyAccessKeyViewModel : PropertyChangedBase, INotifyDataErrorInfo
    {
        private readonly Action<EarlyAccessKeyViewModel> _earlyAccessRemovedAction;
        private readonly ViewModelAggregator _viewModelAggregator;
        private string _packageId;
        private bool _enabled;

        public readonly ValidationWithChangeTracking<EarlyAccessKeyViewModel> Validation;

        public EarlyAccessKeyViewModel(PluginManagement.Models.EarlyAccessResource earlyAccessDetail, Action<EarlyAccessKeyViewModel> earlyAccessRemovedAction, ViewModelAggregator viewModelAggregator)
        {
            _earlyAccessRemovedAction = earlyAccessRemovedAction;
            _viewModelAggregator = viewModelAggregator;
            // Validation is created before the properties are assigned. InitChangesTracking runs
            // only after both are set, so the loaded values are the starting point for later
            // change tracking.
            Validation = new ValidationWithChangeTracking<EarlyAccessKeyViewModel>(this);
            PackageId = earlyAccessDetail.PackageId;
            Enabled = earlyAccessDetail.Enabled;

            Validation.InitChangesTracking();

            // NotifyTask.Create lets validation run in the background while the constructor stays
            // synchronous.
            NotifyTask.Create(Validation.ValidateAllAsync());

            viewModelAggregator.Connect(this);
        }

        public void Remove()
        {
            _earlyAccessRemovedAction(this);
            _viewModelAggregator.Disconnect(this);
        }

        [Required]
        [RegularExpression(@"^[a-zA-Z0-9.]*$", ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = nameof(Resources.Invalid_Characters))]
        public string PackageId {
            get => _packageId;
            set => Set(ref _packageId, value);
        }

        [ChangeTrackedProperty]
        public bool Enabled {
            get => _enabled;
            set => Set(ref _enabled, value);
        }

        public IEnumerable GetErrors(string propertyName)
        {
            return Validation.GetErrors(propertyName);
        }

        public bool HasErrors => Validation.HasErrors;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged
        {
            add => Validation.ErrorsChanged += value;
            remove => Validation.ErrorsChanged -= value;
        }
    }
}
