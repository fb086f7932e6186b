using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace PelsaVik.Client.Common.Validation
{
    /// <summary>
    /// What the view model aggregator reads from the validation of a view model it is connected to.
    /// </summary>
    internal interface IValidationTracker
    {
        bool HasChanges();

        /// <summary>
        /// The last full validation; null before the first.
        /// </summary>
        Task LastValidation { get; }

        event EventHandler Validated;
    }

    /// <summary>
    /// The validation made for each owner, so an aggregator given the owner can find it.
    /// </summary>
    internal static class ValidationTrackers
    {
        private static readonly ConditionalWeakTable<object, IValidationTracker> Trackers = new ConditionalWeakTable<object, IValidationTracker>();

        public static void Register(object owner, IValidationTracker tracker)
        {
            Trackers.Remove(owner);
            Trackers.Add(owner, tracker);
        }

        public static IValidationTracker Find(object owner)
        {
            return Trackers.TryGetValue(owner, out var tracker) ? tracker : null;
        }
    }
}
