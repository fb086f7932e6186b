/*
 * Exposes stylus input of some source as Rx observables of EventPattern with the matching WPF
 * args. Buttons carry StylusButtonEventArgs, contact-down carries StylusDownEventArgs and system
 * gestures carry StylusSystemGestureEventArgs; the rest use plain StylusEventArgs. The Preview set
 * covers buttons, down, up, in-air move, range and gestures, while move, enter and leave have
 * none.
 */
using System;
using System.Reactive;
using System.Windows;
using System.Windows.Input;

namespace PelsaVik.Desktop.Common.Reactive;

public interface IStylusEventObservable : IDisposable
{
    IObservable<EventPattern<StylusButtonEventArgs>> ObserveStylusButtonDown();

    IObservable<EventPattern<StylusButtonEventArgs>> ObserveStylusButtonUp();

    /// <summary>
    /// Down uses StylusDownEventArgs while the paired Up uses plain StylusEventArgs, so subscribers
    /// must not assume matching types.
    /// </summary>
    IObservable<EventPattern<StylusDownEventArgs>> ObserveStylusDown();

    IObservable<EventPattern<StylusEventArgs>> ObserveStylusUp();

    IObservable<EventPattern<StylusEventArgs>> ObserveStylusMove();

    IObservable<EventPattern<StylusEventArgs>> ObserveStylusEnter();

    IObservable<EventPattern<StylusEventArgs>> ObserveStylusLeave();

    /// <summary>
    /// In-air move and the range events concern the pen hovering near the digitizer without
    /// touching it.
    /// </summary>
    IObservable<EventPattern<StylusEventArgs>> ObserveStylusInAirMove();

    IObservable<EventPattern<StylusEventArgs>> ObserveStylusInRange();

    IObservable<EventPattern<StylusEventArgs>> ObserveStylusOutOfRange();

    /// <summary>
    /// System gestures such as a tap or drag arrive through their own args type, which names the
    /// gesture.
    /// </summary>
    IObservable<EventPattern<StylusSystemGestureEventArgs>> ObserveStylusSystemGesture();

    IObservable<EventPattern<StylusButtonEventArgs>> ObservePreviewStylusButtonDown();

    IObservable<EventPattern<StylusButtonEventArgs>> ObservePreviewStylusButtonUp();

    IObservable<EventPattern<StylusDownEventArgs>> ObservePreviewStylusDown();

    IObservable<EventPattern<StylusEventArgs>> ObservePreviewStylusUp();

    IObservable<EventPattern<StylusEventArgs>> ObservePreviewStylusInAirMove();

    IObservable<EventPattern<StylusEventArgs>> ObservePreviewStylusInRange();

    IObservable<EventPattern<StylusEventArgs>> ObservePreviewStylusOutOfRange();

    IObservable<EventPattern<StylusSystemGestureEventArgs>> ObservePreviewStylusSystemGesture();
}
