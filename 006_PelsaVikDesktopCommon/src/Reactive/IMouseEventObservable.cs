/*
 * Exposes mouse input of some source as Rx observables of EventPattern, pairing the sender with
 * the WPF event args. Movement and capture use MouseEventArgs, button presses use
 * MouseButtonEventArgs and the wheel uses MouseWheelEventArgs, so subscribers read button or delta
 * data directly from the args. Most input events come in plain and Preview pairs, following the
 * WPF naming for tunnelling events. The interface is IDisposable, so the implementation is
 * released when observation ends.
 */
using System;
using System.Reactive;
using System.Windows;
using System.Windows.Input;

namespace PelsaVik.Desktop.Common.Reactive;

public interface IMouseEventObservable : IDisposable
{
    IObservable<EventPattern<MouseEventArgs>> ObserveMouseMove();

    IObservable<EventPattern<MouseEventArgs>> ObservePreviewMouseMove();

    IObservable<EventPattern<MouseButtonEventArgs>> ObserveMouseDown();

    IObservable<EventPattern<MouseButtonEventArgs>> ObserveMouseUp();

    IObservable<EventPattern<MouseButtonEventArgs>> ObservePreviewMouseDown();

    IObservable<EventPattern<MouseButtonEventArgs>> ObservePreviewMouseUp();

    /// <summary>
    /// Separate left and right button observables mirror WPF's button-specific events, which share
    /// MouseButtonEventArgs with the general down and up events.
    /// </summary>
    IObservable<EventPattern<MouseButtonEventArgs>> ObserveMouseLeftButtonDown();

    IObservable<EventPattern<MouseButtonEventArgs>> ObserveMouseLeftButtonUp();

    IObservable<EventPattern<MouseButtonEventArgs>> ObservePreviewMouseLeftButtonDown();

    IObservable<EventPattern<MouseButtonEventArgs>> ObservePreviewMouseLeftButtonUp();

    IObservable<EventPattern<MouseButtonEventArgs>> ObserveMouseRightButtonDown();

    IObservable<EventPattern<MouseButtonEventArgs>> ObserveMouseRightButtonUp();

    IObservable<EventPattern<MouseButtonEventArgs>> ObservePreviewMouseRightButtonDown();

    IObservable<EventPattern<MouseButtonEventArgs>> ObservePreviewMouseRightButtonUp();

    IObservable<EventPattern<MouseWheelEventArgs>> ObserveMouseWheel();

    IObservable<EventPattern<MouseWheelEventArgs>> ObservePreviewMouseWheel();

    /// <summary>
    /// Capture gained and lost use plain MouseEventArgs and have no Preview counterparts here.
    /// </summary>
    IObservable<EventPattern<MouseEventArgs>> ObserveGotMouseCapture();

    IObservable<EventPattern<MouseEventArgs>> ObserveLostMouseCapture();

    /// <summary>
    /// The last three report dependency-property changes of capture and direct-over state, not
    /// routed events.
    /// </summary>
    IObservable<EventPattern<DependencyPropertyChangedEventArgs>> ObserveIsMouseCaptureWithinChanged();

    IObservable<EventPattern<DependencyPropertyChangedEventArgs>> ObserveIsMouseCapturedChanged();

    IObservable<EventPattern<DependencyPropertyChangedEventArgs>> ObserveIsMouseDirectlyOverChanged();
}
