/*
 * Extension helpers for ICollection<T> that add a sequence item by item and remove every item
 * matching a predicate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using PelsaVik.Desktop.Common.Controls;
using PelsaVik.Desktop.Common.Models;
using PelsaVik.WindowsPresentation;
using PelsaVik.WindowsPresentation.Controls;
using Rect = System.Windows.Rect;

namespace PelsaVik.Desktop.Common.Extensions
{
    public static class CollectionExtensions
    {
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                collection.Add(item);
            }
        }

        public static int RemoveAll<T>(this ICollection<T> collection, Func<T, bool> match)
        {
            // The matches are copied into a list first, so the collection is not changed while
            // Where is still enumerating it.
            IList<T> toRemove = collection.Where(match).ToList();
            
            foreach (T item in toRemove)
            {
                collection.Remove(item);
            }

            // The count is the number of matches found, one Remove call each, even where Remove
            // finds nothing left to remove.
            return toRemove.Count;
        }
    }
}
