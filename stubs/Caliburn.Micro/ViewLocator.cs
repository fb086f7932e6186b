// Stand-in for Caliburn.Micro's WPF platform part (not served): finding and binding views. A view
// model X.ViewModels.FooViewModel (generic arity dropped) has the view X.Views.FooView, looked up
// in AssemblySource and the view model's own assembly; binding sets the view's DataContext, binds
// its named elements by convention and attaches the view to a view-aware view model. View.Model
// shows a model's view in a ContentControl; lists of view models show each item's view that way.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Caliburn.Micro
{
    public static class AssemblySource
    {
        public static readonly IObservableCollection<Assembly> Instance = new BindableCollection<Assembly>();
    }

    public static class ViewLocator
    {
        /// <summary>
        /// The view type names tried for a view model type name.
        /// </summary>
        private static IEnumerable<string> TransformName(string viewModelTypeName)
        {
            var name = viewModelTypeName;
            var tick = name.IndexOf('`');
            if (tick >= 0)
                name = name.Substring(0, tick);
            var candidate = name.Replace(".ViewModels.", ".Views.");
            if (candidate.EndsWith("ViewModel"))
                yield return candidate.Substring(0, candidate.Length - "Model".Length);
            else if (candidate != name)
                yield return candidate;
        }

        private static Type LocateTypeForModelType(Type modelType)
        {
            var assemblies = AssemblySource.Instance.Concat(new[] { modelType.Assembly }).Distinct().ToList();
            foreach (var viewName in TransformName(modelType.FullName ?? modelType.Name))
            {
                var viewType = assemblies.Select(a => a.GetType(viewName, false)).FirstOrDefault(t => t != null);
                if (viewType != null && typeof(UIElement).IsAssignableFrom(viewType) && !viewType.IsAbstract)
                    return viewType;
            }
            return null;
        }

        /// <summary>
        /// A new view for the model, or a text saying none was found.
        /// </summary>
        public static UIElement LocateForModel(object model, DependencyObject displayLocation, object context)
        {
            var viewType = model == null ? null : LocateTypeForModelType(model.GetType());
            if (viewType == null)
                return new TextBlock { Text = "Cannot find view for " + model?.GetType() + "." };
            return (UIElement)Activator.CreateInstance(viewType);
        }
    }

    /// <summary>
    /// Binds a view to its view model: sets the DataContext, binds the view's named elements by
    /// convention and attaches the view to a view-aware view model. A named button (or menu item)
    /// calls the view model's method of that name (or of that name with Async), enabled by its
    /// Can{Name} property when there is one; another named element shows the property of that name
    /// through its usual property, unless the markup already binds that property.
    /// </summary>
    public static class ViewModelBinder
    {
        public static void Bind(object viewModel, DependencyObject view, object context)
        {
            if (view is FrameworkElement element)
            {
                element.DataContext = viewModel;
                if (viewModel != null)
                {
                    foreach (var named in NamedElements(element))
                        BindByConvention(viewModel, named);
                }
            }
            if (viewModel is IViewAware viewAware)
                viewAware.AttachView(view, context);
        }

        private static IEnumerable<FrameworkElement> NamedElements(FrameworkElement root)
        {
            var pending = new Stack<object>(new object[] { root });
            while (pending.Count > 0)
            {
                if (!(pending.Pop() is FrameworkElement element))
                    continue;
                if (!string.IsNullOrEmpty(element.Name) && !ReferenceEquals(element, root))
                    yield return element;
                // A nested view is bound to its own view model.
                if (ReferenceEquals(element, root) || !(element is UserControl))
                {
                    foreach (var child in LogicalTreeHelper.GetChildren(element))
                        pending.Push(child);
                }
            }
        }

        private static void BindByConvention(object viewModel, FrameworkElement element)
        {
            var type = viewModel.GetType();
            var method = type.GetMethod(element.Name, BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null)
                ?? type.GetMethod(element.Name + "Async", BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (method != null && (element is ButtonBase || element is MenuItem))
            {
                RoutedEventHandler click = (sender, e) => method.Invoke(viewModel, null);
                if (element is ButtonBase button)
                    button.Click += click;
                else
                    ((MenuItem)element).Click += click;
                if (type.GetProperty("Can" + element.Name)?.PropertyType == typeof(bool))
                    BindIfUnbound(element, UIElement.IsEnabledProperty, "Can" + element.Name, null);
                return;
            }

            var property = type.GetProperty(element.Name);
            if (property == null)
                return;
            var simple = property.PropertyType.IsPrimitive || property.PropertyType == typeof(string) || property.PropertyType.IsEnum;
            switch (element)
            {
                case TextBox _:
                    BindIfUnbound(element, TextBox.TextProperty, element.Name, null);
                    break;
                case TextBlock _:
                    BindIfUnbound(element, TextBlock.TextProperty, element.Name, null);
                    break;
                case ToggleButton _:
                    BindIfUnbound(element, ToggleButton.IsCheckedProperty, element.Name, null);
                    break;
                case ItemsControl itemsControl:
                    BindItems(type, property, itemsControl);
                    break;
                case ContentControl _:
                    BindIfUnbound(element, simple ? ContentControl.ContentProperty : View.ModelProperty, element.Name, null);
                    break;
                case RangeBase _:
                    BindIfUnbound(element, RangeBase.ValueProperty, element.Name, null);
                    break;
                case Image _:
                    BindIfUnbound(element, Image.SourceProperty, element.Name, null);
                    break;
                default:
                    if (property.PropertyType == typeof(bool))
                        BindIfUnbound(element, UIElement.VisibilityProperty, element.Name, new BooleanToVisibilityConverter());
                    else if (property.PropertyType == typeof(Visibility))
                        BindIfUnbound(element, UIElement.VisibilityProperty, element.Name, null);
                    break;
            }
        }

        /// <summary>
        /// Binds the items, unless the markup binds them itself. A selector also selects the view
        /// model's Selected, Active or Current{Singular} where it has one. View models among the items
        /// show their own views: in a tab control as its content, headed by their DisplayName; in
        /// another items control as its item template, unless it has its own or a display path.
        /// </summary>
        private static void BindItems(Type type, PropertyInfo property, ItemsControl itemsControl)
        {
            if (BindingOperations.GetBindingBase(itemsControl, ItemsControl.ItemsSourceProperty) != null)
                return;
            itemsControl.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(property.Name));

            var singular = property.Name.EndsWith("ies")
                ? property.Name.Substring(0, property.Name.Length - 3) + "y"
                : property.Name.EndsWith("s") ? property.Name.Substring(0, property.Name.Length - 1) : property.Name;
            var selected = new[] { "Selected", "Active", "Current" }.Select(p => p + singular).FirstOrDefault(n => type.GetProperty(n) != null);
            if (itemsControl is Selector && selected != null)
                BindIfUnbound(itemsControl, Selector.SelectedItemProperty, selected, null);

            if (!HoldsViewModels(property.PropertyType))
                return;
            if (itemsControl is TabControl tabControl)
            {
                if (tabControl.ContentTemplate == null)
                    tabControl.ContentTemplate = ModelTemplate();
                if (tabControl.ItemTemplate == null && string.IsNullOrEmpty(tabControl.DisplayMemberPath))
                    tabControl.DisplayMemberPath = nameof(IHaveDisplayName.DisplayName);
            }
            else if (itemsControl.ItemTemplate == null && itemsControl.ItemTemplateSelector == null && string.IsNullOrEmpty(itemsControl.DisplayMemberPath))
            {
                itemsControl.ItemTemplate = ModelTemplate();
            }
        }

        /// <summary>
        /// Whether a collection's items are view models: their type is an interface or notifies of
        /// its changes. A collection view does not tell its item type; its items count as view models.
        /// </summary>
        private static bool HoldsViewModels(Type collectionType)
        {
            var itemType = collectionType.GetInterfaces().Concat(new[] { collectionType })
                .Where(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                .Select(t => t.GetGenericArguments()[0])
                .FirstOrDefault();
            return itemType == null || itemType.IsInterface || typeof(INotifyPropertyChanged).IsAssignableFrom(itemType);
        }

        /// <summary>
        /// A template showing its item's view: a ContentControl whose View.Model is the item.
        /// </summary>
        private static DataTemplate ModelTemplate()
        {
            var host = new FrameworkElementFactory(typeof(ContentControl));
            host.SetBinding(View.ModelProperty, new Binding());
            return new DataTemplate { VisualTree = host };
        }

        /// <summary>
        /// Binds unless the markup binds the property itself; the source follows each change, so a
        /// text box updates it as the user types, not on losing focus.
        /// </summary>
        private static void BindIfUnbound(FrameworkElement element, DependencyProperty property, string path, IValueConverter converter)
        {
            if (BindingOperations.GetBindingBase(element, property) == null)
                element.SetBinding(property, new Binding(path) { Converter = converter, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
        }
    }

    public static class View
    {
        /// <summary>
        /// Set on a ContentControl, shows the located and bound view of the model as its content.
        /// </summary>
        public static readonly DependencyProperty ModelProperty = DependencyProperty.RegisterAttached(
            "Model", typeof(object), typeof(View), new PropertyMetadata(null, OnModelChanged));

        public static object GetModel(DependencyObject d) => d.GetValue(ModelProperty);

        public static void SetModel(DependencyObject d, object value) => d.SetValue(ModelProperty, value);

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (ReferenceEquals(e.OldValue, e.NewValue) || !(d is ContentControl host))
                return;
            if (e.NewValue == null)
            {
                host.Content = null;
                return;
            }
            var view = ViewLocator.LocateForModel(e.NewValue, host, null);
            ViewModelBinder.Bind(e.NewValue, view, null);
            host.Content = view;
        }
    }

    /// <summary>
    /// What an action message hands the method it invokes.
    /// </summary>
    public class ActionExecutionContext
    {
        public EventArgs EventArgs { get; set; }
    }

    /// <summary>
    /// Navigation between views; held here only for its assembly.
    /// </summary>
    public interface INavigationService
    {
    }
}
