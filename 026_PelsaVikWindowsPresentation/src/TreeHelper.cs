using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace PelsaVik.WindowsPresentation
{
    /// <summary>
    /// Searches of the visual tree (and the logical tree where an element has no visual parent).
    /// </summary>
    public static class TreeHelper
    {
        /// <summary>
        /// The nearest ancestor of the given type, or null.
        /// </summary>
        public static T TryFindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            var parent = GetParent(child);
            while (parent != null)
            {
                if (parent is T found)
                    return found;
                parent = GetParent(parent);
            }

            return null;
        }

        /// <summary>
        /// The first descendant of the given type, breadth first; only the direct children when
        /// <paramref name="recursive"/> is false.
        /// </summary>
        public static T FirstOrDefault<T>(DependencyObject parent, bool recursive) where T : DependencyObject
        {
            var queue = new Queue<DependencyObject>();
            queue.Enqueue(parent);
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                foreach (var child in GetChildren(current))
                {
                    if (child is T found)
                        return found;
                    if (recursive)
                        queue.Enqueue(child);
                }
            }

            return null;
        }

        /// <summary>
        /// The element itself or its first descendant (breadth first) that has an adorner layer
        /// above it, paired with that layer; both null when there is none.
        /// </summary>
        public static Tuple<AdornerLayer, FrameworkElement> TryFindFirstAdornedChild(FrameworkElement element)
        {
            var queue = new Queue<DependencyObject>();
            queue.Enqueue(element);
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                if (current is FrameworkElement candidate && AdornerLayer.GetAdornerLayer(candidate) is { } layer)
                    return Tuple.Create(layer, candidate);
                foreach (var child in GetChildren(current))
                    queue.Enqueue(child);
            }

            return Tuple.Create<AdornerLayer, FrameworkElement>(null, null);
        }

        /// <summary>
        /// The named template part of a control, or null when it is missing or of another type.
        /// </summary>
        public static T GetTemplateChild<T>(this Control control, string name) where T : DependencyObject
        {
            return control.Template?.FindName(name, control) as T;
        }

        private static DependencyObject GetParent(DependencyObject child)
        {
            if (child is Visual || child is System.Windows.Media.Media3D.Visual3D)
                return VisualTreeHelper.GetParent(child) ?? LogicalTreeHelper.GetParent(child);
            return LogicalTreeHelper.GetParent(child);
        }

        private static IEnumerable<DependencyObject> GetChildren(DependencyObject parent)
        {
            if (parent is Visual)
            {
                var count = VisualTreeHelper.GetChildrenCount(parent);
                for (var i = 0; i < count; i++)
                    yield return VisualTreeHelper.GetChild(parent, i);
            }
        }
    }
}
