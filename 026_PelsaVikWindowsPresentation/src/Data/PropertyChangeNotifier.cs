/*
 * Turns changes of a dependency property on another object into a plain .NET event. The
 * constructor binds this object's Value one-way to that property, so each change the binding
 * carries over runs the Value metadata callback, which raises ValueChanged.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace PelsaVik.WindowsPresentation.Data
{
    /// <summary>
    /// Raises <see cref="ValueChanged"/> whenever the watched dependency property of
    /// <see cref="PropertySource"/> changes, through a one-way binding to it.
    /// </summary>
    public sealed class PropertyChangeNotifier : DependencyObject
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(PropertyChangeNotifier),
                new FrameworkPropertyMetadata(null, OnValueChanged));

        public PropertyChangeNotifier(DependencyObject propertySource, DependencyProperty property)
        {
            PropertySource = propertySource;
            // The binding copies the source's current value at once, so the callback may run
            // during construction, before any ValueChanged handler can be attached.
            BindingOperations.SetBinding(this, ValueProperty, new Binding
            {
                Path = new PropertyPath(property),
                Mode = BindingMode.OneWay,
                Source = propertySource
            });
        }

        public DependencyObject PropertySource { get; }

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public event EventHandler ValueChanged;

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var notifier = (PropertyChangeNotifier)d;
            // Only the fact of a change is passed on; handlers read Value or the source for the
            // new value.
            notifier.ValueChanged?.Invoke(notifier, EventArgs.Empty);
        }
    }
}
