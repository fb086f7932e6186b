/*
 * Exposes touch input of some source as Rx observables, each carrying TouchEventArgs in an
 * EventPattern together with its sender. Down, move and up also have Preview forms; enter, leave
 * and capture changes do not.
 */
using System;
using System.Reactive;
using System.Windows.Input;

namespace PelsaVik.Desktop.Common.Reactive;

public interface ITouchEventObservable : IDisposable
{
    IObservable<EventPattern<TouchEventArgs>> ObserveTouchDown();

    IObservable<EventPattern<TouchEventArgs>> ObserveTouchEnter();

    IObservable<EventPattern<TouchEventArgs>> ObserveTouchLeave();

    IObservable<EventPattern<TouchEventArgs>> ObserveTouchMove();

    IObservable<EventPattern<TouchEventArgs>> ObserveTouchUp();

    /// <summary>
    /// Touch capture events share TouchEventArgs rather than a dedicated args type.
    /// </summary>
    IObservable<EventPattern<TouchEventArgs>> ObserveGotTouchCapture();

    IObservable<EventPattern<TouchEventArgs>> ObserveLostTouchCapture();

    IObservable<EventPattern<TouchEventArgs>> ObservePreviewTouchDown();

    IObservable<EventPattern<TouchEventArgs>> ObservePreviewTouchMove();

    IObservable<EventPattern<TouchEventArgs>> ObservePreviewTouchUp();
}
