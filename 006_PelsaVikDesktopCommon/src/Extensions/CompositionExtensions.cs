/*
 * Looks up composed parts and nodes by name and turns a view model into a bound WPF element. The
 * name lookups match case-insensitively with invariant culture and return the first hit.
 * BindToView locates a view through Caliburn.Micro, may unwrap it, then binds the model to it.
 */
using System.Windows;
using Caliburn.Micro;
using PelsaVik.Desktop.Common.Interfaces;

namespace PelsaVik.Desktop.Common.Extensions;

public static class CompositionExtensions
{
    public static Lazy<T, TMetadata> FindByName<T, TMetadata>(this IEnumerable<Lazy<T, TMetadata>> items, string name)
        where T : class
        where TMetadata : INamed
    {
        // Returns null when no item's metadata name matches.
        return items.FirstOrDefault(t => t.Metadata.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
    }

    public static INamedNode<T> FindByName<T>(this IEnumerable<INamedNode<T>> nodes, string name) where T : class
    {
        return nodes.FirstOrDefault(g => g.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
    }

    public static string[] PathParts(this IPath path)
    {
        // Empty segments are kept: "a / b/" gives ["a", "b", ""].
        return path.Path.Split('/').Select(p => p.Trim()).ToArray();
    }

    public static UIElement BindToView(this object model, bool extractFromUserControl = false)
    {
        UIElement element = ViewLocator.LocateForModel(model, null, null);

        if (extractFromUserControl)
        {
            // convert it to an actual control since views here are basic content controls.
            if (element is System.Windows.Controls.UserControl userControl)
            {
                var clonedElement = userControl.Content as UIElement;
                // Detaching the content frees it from the user control so it can be placed under
                // another parent.
                userControl.Content = null;
                element = clonedElement;
            }
        }

        // When the user control's content is not a UIElement, element is null here and no binding
        // happens.
        if(element != null)
        {
            ViewModelBinder.Bind(model, element, null);
        }

        return element;
    }
}
