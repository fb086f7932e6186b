/*
 * Wraps an INotifyPropertyChanged owner: the constructor reflects over its public readable
 * non-indexed properties, splitting them into those with validation attributes (keyed by name) and
 * those marked for change tracking, then subscribes to PropertyChanged and registers itself in
 * ValidationTrackers under the owner. Each change notification revalidates the named property, or
 * every validated property for a null or empty name, and ErrorsChanged fires only when a
 * property's message list actually differs. ValidateAllAsync runs synchronously, stores its task
 * in LastValidation and raises the Validated event. HasChanges compares current tracked values
 * with the baseline that InitChangesTracking must take first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace PelsaVik.Client.Common.Validation
{
    /// <summary>
    /// Validates the owner's properties by their DataAnnotations attributes (each one again when
    /// the owner reports it changed) and serves the errors the way INotifyDataErrorInfo does. It
    /// also tracks the owner's [ChangeTrackedProperty] properties against a baseline taken by
    /// <see cref="InitChangesTracking"/>; sequences are compared item by item.
    /// </summary>
    public class ValidationWithChangeTracking<T> : IValidationTracker where T : INotifyPropertyChanged
    {
        private readonly T _owner;
        /// <summary>
        /// Guards every read and write of _errors.
        /// </summary>
        private readonly object _sync = new object();
        /// <summary>
        /// Maps a property name to its current messages; a property with no errors has no entry, so
        /// any entry at all means HasErrors.
        /// </summary>
        private readonly Dictionary<string, List<string>> _errors = new Dictionary<string, List<string>>();
        private readonly Dictionary<string, PropertyInfo> _validatedProperties;
        private readonly PropertyInfo[] _trackedProperties;
        /// <summary>
        /// Null until InitChangesTracking runs; values are snapshots, so a sequence is held as its
        /// own List&lt;object&gt; of items.
        /// </summary>
        private Dictionary<PropertyInfo, object> _baseline;
        /// <summary>
        /// Backs the explicitly implemented Validated event, so subscribers reach it only through
        /// IValidationTracker.
        /// </summary>
        private EventHandler _validated;

        public ValidationWithChangeTracking(T owner)
        {
            _owner = owner;
            // Indexers are left out because GetValue(_owner) without index arguments cannot read
            // them.
            var properties = owner.GetType()
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .ToArray();
            // Keyed by name so a PropertyChanged name finds its property; ToDictionary throws
            // ArgumentException if two returned properties share a name.
            _validatedProperties = properties
                .Where(p => p.GetCustomAttributes<ValidationAttribute>(true).Any())
                .ToDictionary(p => p.Name);
            _trackedProperties = properties
                .Where(p => p.GetCustomAttributes<ChangeTrackedPropertyAttribute>(true).Any())
                .ToArray();

            // Register replaces any tracker stored earlier for the same owner, so an aggregator
            // finds this one.
            owner.PropertyChanged += OnOwnerPropertyChanged;
            ValidationTrackers.Register(owner, this);
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        event EventHandler IValidationTracker.Validated
        {
            add => _validated += value;
            remove => _validated -= value;
        }

        /// <summary>
        /// Null until ValidateAllAsync first runs; afterwards always an already finished task,
        /// faulted if a property read or validation threw.
        /// </summary>
        public Task LastValidation { get; private set; }

        public bool HasErrors
        {
            get
            {
                lock (_sync)
                    return _errors.Count > 0;
            }
        }

        public bool IsValid => !HasErrors;

        /// <summary>
        /// The error messages of one property, or of all properties for a null or empty name.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            lock (_sync)
            {
                // Copies are returned, so callers iterate them outside the lock.
                if (string.IsNullOrEmpty(propertyName))
                    return _errors.Values.SelectMany(e => e).ToList();
                // An unknown name or a property without errors gives an empty list, not null.
                return _errors.TryGetValue(propertyName, out var errors) ? errors.ToList() : new List<string>();
            }
        }

        /// <summary>
        /// Validates every validated property of the owner.
        /// </summary>
        public Task ValidateAllAsync()
        {
            Task validation;
            // An exception stops the loop; properties validated before it keep their new errors,
            // and it is returned in a faulted task instead of being thrown.
            try
            {
                foreach (var property in _validatedProperties.Values)
                    ValidateProperty(property);
                validation = Task.CompletedTask;
            }
            catch (Exception e)
            {
                validation = Task.FromException(e);
            }

            // Set before Validated fires, so a handler reading LastValidation sees this run.
            LastValidation = validation;
            _validated?.Invoke(this, EventArgs.Empty);
            return validation;
        }

        /// <summary>
        /// Takes the current values of the tracked properties as the unchanged state.
        /// </summary>
        public void InitChangesTracking()
        {
            // Example: a tracked list {"a"} is stored as a separate List<object> {"a"}; adding "b"
            // to the owner's list later makes HasChanges true.
            _baseline = _trackedProperties.ToDictionary(p => p, p => Snapshot(p.GetValue(_owner)));
        }

        /// <summary>
        /// Whether a tracked property differs from the baseline; false before the baseline is taken.
        /// </summary>
        public bool HasChanges()
        {
            var baseline = _baseline;
            // Any stops at the first tracked property that differs.
            return baseline != null && baseline.Any(pair => !SameValue(pair.Value, Snapshot(pair.Key.GetValue(_owner))));
        }

        private void OnOwnerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null or empty name means all properties changed; names without validation
            // attributes are ignored.
            if (string.IsNullOrEmpty(e.PropertyName))
                ValidateAllAsync();
            else if (_validatedProperties.TryGetValue(e.PropertyName, out var property))
                ValidateProperty(property);
        }

        private void ValidateProperty(PropertyInfo property)
        {
            var results = new List<ValidationResult>();
            Validator.TryValidateProperty(property.GetValue(_owner), new ValidationContext(_owner) { MemberName = property.Name }, results);
            var messages = results.Select(r => r.ErrorMessage).ToList();

            lock (_sync)
            {
                _errors.TryGetValue(property.Name, out var previous);
                // Example: no previous entry and no messages returns; ["Required"] then
                // ["Required"] returns; ["Required"] then none removes the entry and raises the
                // event.
                if (previous == null ? messages.Count == 0 : previous.SequenceEqual(messages))
                    return;
                if (messages.Count == 0)
                    _errors.Remove(property.Name);
                else
                    _errors[property.Name] = messages;
            }

            // Raised after the lock is released, with the owner as sender.
            ErrorsChanged?.Invoke(_owner, new DataErrorsChangedEventArgs(property.Name));
        }

        private static object Snapshot(object value)
        {
            // Strings are sequences of chars but stay whole, so they compare by Equals.
            return value is IEnumerable sequence && !(value is string) ? sequence.Cast<object>().ToList() : value;
        }

        private static bool SameValue(object baseline, object current)
        {
            // Items compare by Equals; e.g. int[] {1,2} then a new int[] {1,2} counts as
            // unchanged.
            if (baseline is List<object> before && current is List<object> now)
                return before.SequenceEqual(now);
            return Equals(baseline, current);
        }
    }
}
