/*
 * Exposes keyboard and keyboard-focus events of some source as Rx observables, each yielding an
 * EventPattern that pairs the sender with the WPF event args. The Preview names follow the WPF
 * convention for tunnelling events, which are raised before their bubbling counterparts. The
 * interface is IDisposable, so callers release the implementation when done.
 */
using System;
using System.Reactive;
using System.Windows;
using System.Windows.Input;

namespace PelsaVik.Desktop.Common.Reactive;

public interface IKeyboardEventObservable : IDisposable
{
    IObservable<EventPattern<KeyEventArgs>> ObserveKeyDown();

    IObservable<EventPattern<KeyEventArgs>> ObserveKeyUp();

    IObservable<EventPattern<KeyEventArgs>> ObservePreviewKeyDown();

    IObservable<EventPattern<KeyEventArgs>> ObservePreviewKeyUp();

    IObservable<EventPattern<KeyboardFocusChangedEventArgs>> ObserveGotKeyboardFocus();

    IObservable<EventPattern<KeyboardFocusChangedEventArgs>> ObserveLostKeyboardFocus();

    IObservable<EventPattern<KeyboardFocusChangedEventArgs>> ObservePreviewGotKeyboardFocus();

    IObservable<EventPattern<KeyboardFocusChangedEventArgs>> ObservePreviewLostKeyboardFocus();

    /// <summary>
    /// Focus-within and focused changes are dependency-property changes, so they carry
    /// DependencyPropertyChangedEventArgs rather than routed event args.
    /// </summary>
    IObservable<EventPattern<DependencyPropertyChangedEventArgs>> ObserveIsKeyboardFocusWithinChanged();

    IObservable<EventPattern<DependencyPropertyChangedEventArgs>> ObserveIsKeyboardFocusedChanged();
}
