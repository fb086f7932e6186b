using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;

namespace PelsaVik.Desktop.Common.Reactive
{
    /// <summary>
    /// None of these methods check element for null. Because the add and remove lambdas only run on
    /// subscribe, a null element throws at Subscribe rather than at the call. Each subscription
    /// attaches its own handler, and disposing it detaches that handler.
    /// </summary>
    public static class UIElementKeyboardObservableExtensions
    {
        /// <summary>
        /// Observes the KeyDown event and produces a sequence of <see cref="EventPattern{TEventArgs}"/> events
        /// containing the element and associated <see cref="KeyEventArgs"/>.
        /// </summary>
        /// <param name="element">UIElement to observe.</param>
        /// <returns>An <see cref="IObservable{T}"/> with <see cref="EventPattern"/> events for the <see cref="UIElement.KeyDown"/>
        /// event.</returns>
        public static IObservable<EventPattern<KeyEventArgs>> ObserveKeyDown(this UIElement element) =>
            Observable.FromEventPattern<KeyEventHandler, KeyEventArgs>(
                h => element.KeyDown += h,
                h => element.KeyDown -= h);

        /// <summary>
        /// Observes the KeyUp event and produces a sequence of <see cref="EventPattern{TEventArgs}"/> events
        /// containing the element and associated <see cref="KeyEventArgs"/>.
        /// </summary>
        /// <param name="element">UIElement to observe.</param>
        /// <returns>An <see cref="IObservable{T}"/> with <see cref="EventPattern"/> events for the <see cref="UIElement.KeyUp"/>
        /// event.</returns>
        public static IObservable<EventPattern<KeyEventArgs>> ObserveKeyUp(this UIElement element) =>
            Observable.FromEventPattern<KeyEventHandler, KeyEventArgs>(
                h => element.KeyUp += h,
                h => element.KeyUp -= h);

        /// <summary>
        /// Observes the PreviewKeyDown event and produces a sequence of <see cref="EventPattern{TEventArgs}"/> events
        /// containing the element and associated <see cref="KeyEventArgs"/>.
        /// </summary>
        /// <param name="element">UIElement to observe.</param>
        /// <returns>An <see cref="IObservable{T}"/> with <see cref="EventPattern"/> events for the <see cref="UIElement.PreviewKeyDown"/>
        /// event.</returns>
        public static IObservable<EventPattern<KeyEventArgs>> ObservePreviewKeyDown(this UIElement element) =>
            Observable.FromEventPattern<KeyEventHandler, KeyEventArgs>(
                h => element.PreviewKeyDown += h,
                h => element.PreviewKeyDown -= h);

        /// <summary>
        /// Observes the PreviewKeyUp event and produces a sequence of <see cref="EventPattern{TEventArgs}"/> events
        /// containing the element and associated <see cref="KeyEventArgs"/>.
        /// </summary>
        /// <param name="element">UIElement to observe.</param>
        /// <returns>An <see cref="IObservable{T}"/> with <see cref="EventPattern"/> events for the <see cref="UIElement.PreviewKeyUp"/>
        /// event.</returns>
        public static IObservable<EventPattern<KeyEventArgs>> ObservePreviewKeyUp(this UIElement element) =>
            Observable.FromEventPattern<KeyEventHandler, KeyEventArgs>(
                h => element.PreviewKeyUp += h,
                h => element.PreviewKeyUp -= h);

        /// <summary>
        /// Observes the GotKeyboardFocus event and produces a sequence of <see cref="EventPattern{KeyboardFocusChangedEventArgs}"/> events
        /// containing the element and associated <see cref="KeyboardFocusChangedEventArgs"/>.
        /// </summary>
        /// <param name="element">UIElement to observe.</param>
        /// <returns>An <see cref="IObservable{T}"/> with <see cref="EventPattern"/> events for the <see cref="UIElement.GotKeyboardFocus"/>
        /// event.</returns>
        public static IObservable<EventPattern<KeyboardFocusChangedEventArgs>> ObserveGotKeyboardFocus(this UIElement element) =>
            Observable.FromEventPattern<KeyboardFocusChangedEventHandler, KeyboardFocusChangedEventArgs>(
                h => element.GotKeyboardFocus += h,
                h => element.GotKeyboardFocus -= h);

        /// <summary>
        /// Observes the LostKeyboardFocus event and produces a sequence of <see cref="EventPattern{KeyboardFocusChangedEventArgs}"/> events
        /// containing the element and associated <see cref="KeyboardFocusChangedEventArgs"/>.
        /// </summary>
        /// <param name="element">UIElement to observe.</param>
        /// <returns>An <see cref="IObservable{T}"/> with <see cref="EventPattern"/> events for the <see cref="UIElement.LostKeyboardFocus"/>
        /// event.</returns>
        public static IObservable<EventPattern<KeyboardFocusChangedEventArgs>> ObserveLostKeyboardFocus(this UIElement element) =>
            Observable.FromEventPattern<KeyboardFocusChangedEventHandler, KeyboardFocusChangedEventArgs>(
                h => element.LostKeyboardFocus += h,
                h => element.LostKeyboardFocus -= h);

        /// <summary>
        /// Observes the PreviewGotKeyboardFocus event and produces a sequence of <see cref="EventPattern{KeyboardFocusChangedEventArgs}"/> events
        /// containing the element and associated <see cref="KeyboardFocusChangedEventArgs"/>.
        /// </summary>
        /// <param name="element">UIElement to observe.</param>
        /// <returns>An <see cref="IObservable{T}"/> with <see cref="EventPattern"/> events for the <see cref="UIElement.PreviewGotKeyboardFocus"/>
        /// event.</returns>
        public static IObservable<EventPattern<KeyboardFocusChangedEventArgs>> ObservePreviewGotKeyboardFocus(this UIElement element) =>
            Observable.FromEventPattern<KeyboardFocusChangedEventHandler, KeyboardFocusChangedEventArgs>(
                h => element.PreviewGotKeyboardFocus += h,
                h => element.PreviewGotKeyboardFocus -= h);

        /// <summary>
        /// Observes the PreviewLostKeyboardFocus event and produces a sequence of <see cref="EventPattern{KeyboardFocusChangedEventArgs}"/> events
        /// containing the element and associated <see cref="KeyboardFocusChangedEventArgs"/>.
        /// </summary>
        /// <param name="element">UIElement to observe.</param>
        /// <returns>An <see cref="IObservable{T}"/> with <see cref="EventPattern"/> events for the <see cref="UIElement.PreviewLostKeyboardFocus"/>
        /// event.</returns>
        public static IObservable<EventPattern<KeyboardFocusChangedEventArgs>> ObservePreviewLostKeyboardFocus(this UIElement element) =>
            Observable.FromEventPattern<KeyboardFocusChangedEventHandler, KeyboardFocusChangedEventArgs>(
                h => element.PreviewLostKeyboardFocus += h,
                h => element.PreviewLostKeyboardFocus -= h);

        /// <summary>
        /// Observes the IsKeyboardFocusWithinChanged event and produces a sequence of <see cref="EventPattern{DependencyPropertyChangedEventArgs}"/> events
        /// containing the element and associated <see cref="DependencyPropertyChangedEventArgs"/>.
        /// </summary>
        /// <param name="element">UIElement to observe.</param>
        /// <returns>An <see cref="IObservable{T}"/> with <see cref="EventPattern"/> events for the <see cref="UIElement.IsKeyboardFocusWithinChanged"/>
        /// event.</returns>
        public static IObservable<EventPattern<DependencyPropertyChangedEventArgs>> ObserveIsKeyboardFocusWithinChanged(this UIElement element) =>
            Observable.FromEventPattern<DependencyPropertyChangedEventHandler, DependencyPropertyChangedEventArgs>(
                h => element.IsKeyboardFocusWithinChanged += h,
                h => element.IsKeyboardFocusWithinChanged -= h);

        /// <summary>
        /// Observes the IsKeyboardFocusedChanged event and produces a sequence of <see cref="EventPattern{DependencyPropertyChangedEventArgs}"/> events
        /// containing the element and associated <see cref="DependencyPropertyChangedEventArgs"/>.
        /// </summary>
        /// <param name="element">UIElement to observe.</param>
        /// <returns>An <see cref="IObservable{T}"/> with <see cref="EventPattern"/> events for the <see cref="UIElement.IsKeyboardFocusedChanged"/>
        /// event.</returns>
        public static IObservable<EventPattern<DependencyPropertyChangedEventArgs>> ObserveIsKeyboardFocusedChanged(this UIElement element) =>
            Observable.FromEventPattern<DependencyPropertyChangedEventHandler, DependencyPropertyChangedEventArgs>(
                h => element.IsKeyboardFocusedChanged += h,
                h => element.IsKeyboardFocusedChanged -= h);
    }
}
