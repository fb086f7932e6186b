/*
 * Helpers that run asynchronous code synchronously and reorder observable collections in place
 * into sorted order, moving only misplaced items so bound views see individual remove and insert
 * notifications rather than a full reset.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;

namespace PelsaVik.ArcFMSolutionCenter
{
    public static class Extensions
    {
        /// <summary>
        /// Starts fn on the thread pool so its awaits don't resume on the caller's synchronization
        /// context, then blocks for the result; GetResult rethrows the original exception instead
        /// of an AggregateException.
        /// </summary>
        public static T Invoke<T>(System.Func<Task<T>> fn) => Task.Factory.StartNew<Task<T>>(s => ((System.Func<Task<T>>)s).Invoke(), fn, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).Unwrap<T>().GetAwaiter().GetResult();

        public static void Sort<T>(this BindableCollection<T> bindable) where T : System.IComparable<T>, System.IEquatable<T>
        {
            // The cast selects the ObservableCollection overload; without it this call would bind
            // to itself and recurse.
            Sort((ObservableCollection<T>)bindable);
        }

        public static void Sort<T>(this ObservableCollection<T> observable) where T: System.IComparable<T>, System.IEquatable<T>
        {
            List<T> sorted = observable.OrderBy(x => x).ToList();

            // Returns the last index holding an equal item, or -1 if none matches.
            int FindFromEnd(IReadOnlyList<T> list, T itemToFind)
            {
                int index = list.Count - 1;
                for (; index >= 0; index--)
                {
                    if (list[index].Equals(itemToFind)) { break; }
                }
                return index;
            }

            // Each pass fixes position i; for example [b,a] against [a,b] moves a from index 1 to
            // 0.
            for (int i = 0; i < sorted.Count; i++)
            {
                if (!observable[i].Equals(sorted[i]))
                {
                    int currentIndex = FindFromEnd(observable, sorted[i]);
                    var item = observable[currentIndex];
                    observable.RemoveAt(currentIndex);
                    observable.Insert(sorted.IndexOf(item), item);
                }
            }
        }
    }
}
