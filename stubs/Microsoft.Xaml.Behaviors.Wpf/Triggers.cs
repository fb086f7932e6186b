// Stand-in for Microsoft.Xaml.Behaviors.Wpf (package not served): triggers and their actions,
// attached to an element through Interaction.GetTriggers. A trigger added to an element's
// collection is attached to it (OnAttached), and detached (OnDetaching) when removed; when the
// trigger fires (InvokeActions) each of its actions is invoked with the parameter.
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public static class Interaction
    {
        private static readonly DependencyProperty TriggersProperty = DependencyProperty.RegisterAttached(
            "ShadowTriggers", typeof(TriggerCollection), typeof(Interaction), new PropertyMetadata(null));

        /// <summary>
        /// The triggers of the element, made (empty) on first use.
        /// </summary>
        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            var triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
            if (triggers == null)
            {
                triggers = new TriggerCollection(obj);
                obj.SetValue(TriggersProperty, triggers);
            }
            return triggers;
        }
    }

    public sealed class TriggerCollection : Collection<TriggerBase>
    {
        private readonly DependencyObject _associatedObject;

        internal TriggerCollection(DependencyObject associatedObject)
        {
            _associatedObject = associatedObject;
        }

        protected override void InsertItem(int index, TriggerBase item)
        {
            base.InsertItem(index, item);
            item.Attach(_associatedObject);
        }

        protected override void SetItem(int index, TriggerBase item)
        {
            this[index].Detach();
            base.SetItem(index, item);
            item.Attach(_associatedObject);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Detach();
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var trigger in this)
                trigger.Detach();
            base.ClearItems();
        }
    }

    public sealed class TriggerActionCollection : Collection<TriggerAction>
    {
        internal DependencyObject AssociatedObject { get; set; }

        protected override void InsertItem(int index, TriggerAction item)
        {
            base.InsertItem(index, item);
            item.AssociatedObject = AssociatedObject;
        }

        protected override void RemoveItem(int index)
        {
            this[index].AssociatedObject = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var action in this)
                action.AssociatedObject = null;
            base.ClearItems();
        }
    }

    public abstract class TriggerBase : DependencyObject
    {
        protected TriggerBase()
        {
            Actions = new TriggerActionCollection();
        }

        public TriggerActionCollection Actions { get; }

        protected DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            if (AssociatedObject != null && !ReferenceEquals(AssociatedObject, dependencyObject))
                throw new InvalidOperationException("The trigger is already attached to another element.");
            AssociatedObject = dependencyObject;
            Actions.AssociatedObject = dependencyObject;
            foreach (var action in Actions)
                action.AssociatedObject = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
            Actions.AssociatedObject = null;
            foreach (var action in Actions)
                action.AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected void InvokeActions(object parameter)
        {
            foreach (var action in Actions)
                action.CallInvoke(parameter);
        }
    }

    public abstract class TriggerBase<T> : TriggerBase where T : DependencyObject
    {
        /// <summary>
        /// This stub's Attach accepts an element that is not a T, and the cast fails only when
        /// AssociatedObject is read; Microsoft.Xaml.Behaviors instead throws
        /// InvalidOperationException when the trigger is attached.
        /// </summary>
        protected new T AssociatedObject => (T)base.AssociatedObject;
    }

    public abstract class TriggerAction : DependencyObject
    {
        /// <summary>
        /// IsEnabled is a plain property in this stub, unlike Microsoft.Xaml.Behaviors, where a
        /// dependency property backs it, so a XAML binding or style setter cannot target it here.
        /// </summary>
        public bool IsEnabled { get; set; } = true;

        protected internal DependencyObject AssociatedObject { get; internal set; }

        internal void CallInvoke(object parameter)
        {
            if (IsEnabled && AssociatedObject != null)
                Invoke(parameter);
        }

        protected abstract void Invoke(object parameter);
    }

    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected new T AssociatedObject => (T)base.AssociatedObject;
    }
}
