using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using PelsaVik.Desktop.Common.Interfaces;

namespace PelsaVik.Desktop.Common.Reactive
{
    public static class ReactiveExtensions
    {
        /// <summary>
        /// Emits a single Unit and then completes. Each subscriber registers its own callback on
        /// the token, and disposing the subscription disposes that registration. If the token is
        /// already cancelled at call time, the sequence signals at once and cancellationCallback is
        /// not invoked.
        /// </summary>
        public static IObservable<Unit> ToObservable(this CancellationToken token, Action cancellationCallback = null) =>
            token.IsCancellationRequested
                ? Observable.Create<Unit>(o =>
                {
                    // already cancelled - tell subscriber immediately
                    o.OnNext(Unit.Default);
                    // Completing right after OnNext lets operators such as TakeUntil finish
                    // without waiting on anything further.
                    o.OnCompleted();
                    // Nothing was registered in this branch, so there is nothing to release.
                    return () => { };
                })
                : Observable.Create<Unit>(o => token.Register(() =>
                {
                    // Runs on whichever thread calls Cancel, so subscribers see OnNext on that
                    // thread.
                    o.OnNext(Unit.Default);
                    o.OnCompleted();
                    // Runs after OnCompleted, so subscribers have already been notified when the
                    // callback executes. It runs once per subscription, not once per token.
                    cancellationCallback?.Invoke();

                    // no cleanup needed here to return `DisposableAction` because the user should just unregister the callback returned
                    // from `Register` which also should internally unregister from the `CancellationToken` that was the source of the callback.
                }));

        /// <summary>
        /// Observes the <see cref="IClosable.Closed"/> event.
        /// </summary>
        /// <param name="closable">The <see cref="IClosable"/> to observe.</param>
        /// <returns>An <see cref="IObservable{T}"/> with <see cref="EventPattern"/> events for the <see cref="IClosable.Closed"/>
        /// event.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="closable"/> is <c>null</c>.</exception>
        public static IObservable<EventPattern<EventArgs>> ObserveClosed(this IClosable closable) =>
            closable == null
                ? throw new ArgumentNullException(nameof(closable))
                : Observable.FromEventPattern<EventHandler, EventArgs>(
                    h => closable.Closed += h,
                    h => closable.Closed -= h);
    }
}
