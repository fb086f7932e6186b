using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace PelsaVik.Client.Common.Validation.Aggregation
{
    /// <summary>
    /// Rolls up the state of the view models connected to it: their validation errors
    /// (<see cref="Errors"/>), their changes against their change-tracking baseline
    /// (<see cref="Changes"/>) and whether their last full validation ran
    /// (<see cref="Initialization"/>). A disconnected view model stops counting.
    /// </summary>
    public class ViewModelAggregator
    {
        private readonly List<object> _viewModels = new List<object>();

        public ViewModelAggregator()
        {
            Errors = new ErrorsAggregation(this);
            Changes = new ChangesAggregation(this);
            Initialization = new InitializationAggregation(this);
        }

        public ErrorsAggregation Errors { get; }

        public ChangesAggregation Changes { get; }

        public InitializationAggregation Initialization { get; }

        /// <summary>
        /// Starts counting the view model; connecting it again does nothing.
        /// </summary>
        public void Connect(object viewModel)
        {
            lock (_viewModels)
            {
                if (_viewModels.Contains(viewModel))
                    return;
                _viewModels.Add(viewModel);
            }

            if (viewModel is INotifyDataErrorInfo errorInfo)
                errorInfo.ErrorsChanged += Errors.OnErrorsChanged;
            if (viewModel is INotifyPropertyChanged notifier)
                notifier.PropertyChanged += Changes.OnPropertyChanged;
            var tracker = ValidationTrackers.Find(viewModel);
            if (tracker != null)
                tracker.Validated += Initialization.OnValidated;

            Refresh();
        }

        public void Disconnect(object viewModel)
        {
            lock (_viewModels)
            {
                if (!_viewModels.Remove(viewModel))
                    return;
            }

            if (viewModel is INotifyDataErrorInfo errorInfo)
                errorInfo.ErrorsChanged -= Errors.OnErrorsChanged;
            if (viewModel is INotifyPropertyChanged notifier)
                notifier.PropertyChanged -= Changes.OnPropertyChanged;
            var tracker = ValidationTrackers.Find(viewModel);
            if (tracker != null)
                tracker.Validated -= Initialization.OnValidated;

            Refresh();
        }

        public void DisconnectAll()
        {
            foreach (var viewModel in ViewModels)
                Disconnect(viewModel);
        }

        private object[] ViewModels
        {
            get
            {
                lock (_viewModels)
                    return _viewModels.ToArray();
            }
        }

        private IEnumerable<IValidationTracker> Trackers => ViewModels.Select(ValidationTrackers.Find).Where(t => t != null);

        private void Refresh()
        {
            Errors.OnErrorsChanged(this, new DataErrorsChangedEventArgs(null));
            Changes.OnPropertyChanged(this, new PropertyChangedEventArgs(null));
            Initialization.OnValidated(this, EventArgs.Empty);
        }

        /// <summary>
        /// The errors of all connected view models.
        /// </summary>
        public class ErrorsAggregation : INotifyDataErrorInfo
        {
            private readonly ViewModelAggregator _aggregator;

            internal ErrorsAggregation(ViewModelAggregator aggregator)
            {
                _aggregator = aggregator;
            }

            public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

            public bool HasErrors => _aggregator.ViewModels.OfType<INotifyDataErrorInfo>().Any(v => v.HasErrors);

            public IEnumerable GetErrors(string propertyName)
            {
                return _aggregator.ViewModels.OfType<INotifyDataErrorInfo>()
                    .SelectMany(v => v.GetErrors(propertyName)?.Cast<object>() ?? Enumerable.Empty<object>())
                    .ToList();
            }

            internal void OnErrorsChanged(object sender, DataErrorsChangedEventArgs e)
            {
                ErrorsChanged?.Invoke(sender, e);
            }
        }

        /// <summary>
        /// Whether any connected view model has changes. PropertyChanged is raised only when that
        /// answer changes, so a view model that reacts to it by raising its own PropertyChanged
        /// does not start a loop.
        /// </summary>
        public class ChangesAggregation : INotifyPropertyChanged
        {
            private readonly ViewModelAggregator _aggregator;
            private bool _lastHasChanges;

            internal ChangesAggregation(ViewModelAggregator aggregator)
            {
                _aggregator = aggregator;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public bool HasChanges => _aggregator.Trackers.Any(t => t.HasChanges());

            internal void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                var hasChanges = HasChanges;
                if (hasChanges == _lastHasChanges)
                    return;
                _lastHasChanges = hasChanges;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasChanges)));
            }
        }

        /// <summary>
        /// Whether the last full validation of every connected view model has completed (and
        /// without a fault). A view model not yet validated holds nothing up.
        /// </summary>
        public class InitializationAggregation : INotifyPropertyChanged
        {
            private readonly ViewModelAggregator _aggregator;

            internal InitializationAggregation(ViewModelAggregator aggregator)
            {
                _aggregator = aggregator;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public bool AllCompleted => _aggregator.Trackers.All(t => t.LastValidation == null || t.LastValidation.IsCompleted);

            public bool AllSuccessfullyCompleted => _aggregator.Trackers.All(t => t.LastValidation == null || t.LastValidation.Status == System.Threading.Tasks.TaskStatus.RanToCompletion);

            internal void OnValidated(object sender, EventArgs e)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
            }
        }
    }
}
