using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace PelsaVik.WindowsPresentation.Controls
{
    /// <summary>
    /// A <c>Spinner</c> inspired control (i.e., similar in function to a UI Numerical Up-Down Button).
    /// </summary>
    public abstract class SpinnerBase : Control
    {
        /// <summary>
        /// <see cref="SpinnerItems"/> dependency property definition.
        /// </summary>
        /// <remarks>This represents our source collection.</remarks> 
        public static readonly DependencyProperty SpinnerItemsProperty =
            DependencyProperty.Register(nameof(SpinnerItems),
                typeof(IEnumerable),
                typeof(SpinnerBase),
                new FrameworkPropertyMetadata(default, SpinnerItemsChanged));

        /// <summary>
        /// <see cref="SelectedItem"/> dependency property definition.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register(nameof(SelectedItem),
                typeof(object),
                typeof(SpinnerBase),
                new FrameworkPropertyMetadata(default, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnSelectedItemChanged));

        /// <summary>
        /// <see cref="DisplayMemberPath"/> dependency property definition.
        /// </summary>
        public static readonly DependencyProperty DisplayMemberPathProperty =
            DependencyProperty.Register(nameof(DisplayMemberPath),
                typeof(string),
                typeof(SpinnerBase),
                new FrameworkPropertyMetadata(default, OnDisplayMemberPathChanged));

        /// <summary>
        /// <see cref="LoopCollection"/> dependency property definition.
        /// </summary>
        public static readonly DependencyProperty LoopCollectionProperty =
            DependencyProperty.Register(nameof(LoopCollection),
                typeof(bool),
                typeof(SpinnerBase),
                new PropertyMetadata(false));

        /// <summary>
        /// <see cref="StringFormat"/> dependency property definition.
        /// </summary>
        public static readonly DependencyProperty StringFormatProperty =
            DependencyProperty.Register(nameof(StringFormat),
                typeof(string),
                typeof(SpinnerBase),
                new PropertyMetadata(default(string)));

        /// <summary>
        /// Collection that gets our current list of items. 
        /// </summary>
        /// <returns>Items to use in representing our source.</returns>
        /// <remarks><see cref="SpinnerItemsChanged"/> is fired when it is changed.</remarks>
        public virtual IEnumerable SpinnerItems
        {
            // Any IEnumerable is accepted; only the derived control decides how it is turned into
            // an indexed list.
            get => (IEnumerable)GetValue(SpinnerItemsProperty);
            set
            {
                // The comparison is by reference, so setting the same collection again does not
                // rebuild the list; a changed value also reaches OnItemsChanged through the
                // property callback.
                var changed = value != SpinnerItems;
                SetValue(SpinnerItemsProperty, value);
                if (changed)
                    OnItemsChanged();
            }
        }

        /// <summary>
        /// Handles what to do when <see cref="SpinnerItems"/> is changed.
        /// </summary>
        internal abstract void OnItemsChanged();

        /// <summary>
        /// Fires for every value change, including changes made by bindings or styles that do not
        /// go through the property setter.
        /// </summary>
        private static void SpinnerItemsChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            (d as SpinnerBase)?.OnItemsChanged();
        }

        /// <summary>
        /// Event to indicate that <see cref="SelectedItem"/> has changed.
        /// </summary>
        public event DependencyPropertyChangedEventHandler SelectedItemChanged;

        private static void OnSelectedItemChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            if (d is not SpinnerBase sender)
                return;

            // Updating here covers changes made through bindings, which set the property directly
            // and skip the property setter.
            sender?.UpdateSpinnerItems();

            // Handlers run after the presenters are redrawn, so they see the new display.
            sender?.SelectedItemChanged?.Invoke(d, e);
        }

        /// <summary>
        /// <see cref="SpinnerItems"/>
        /// </summary>
        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set
            {
                // The comparison is by reference; boxed values that are equal in value still count
                // as changed.
                var changed = value != SelectedItem;
                SetValue(SelectedItemProperty, value);
                if (changed)
                    UpdateSpinnerItems();
            }
        }


        /// <summary>
        /// <see cref="DisplayMemberPathProperty"/>
        /// </summary>
        public string DisplayMemberPath
        {
            get => (string)GetValue(DisplayMemberPathProperty);
            set => SetValue(DisplayMemberPathProperty, value);
        }

        private static void OnDisplayMemberPathChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
        }
        
        /// <summary>
        /// Boolean indicating whether the collection should loop across boundaries. 
        /// </summary>
        public bool LoopCollection
        {
            get => (bool)GetValue(LoopCollectionProperty);
            set => SetValue(LoopCollectionProperty, value);
        }

        /// <summary>
        /// <see cref="StringFormatProperty"/>
        /// </summary>
        public string StringFormat
        {
            get => (string)GetValue(StringFormatProperty);
            set => SetValue(StringFormatProperty, value);
        }

        /// <summary>
        /// Handles parsing <see cref="SpinnerItems"/> into what may be shown in the control.
        /// </summary>
        /// <remarks> This will handling things like filtering by an item's <see cref="DisplayMemberPath"/>.</remarks>
        internal abstract void UpdateSpinnerItems();
    }
}
