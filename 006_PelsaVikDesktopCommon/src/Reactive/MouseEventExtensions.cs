/*
 * Filters a stream of mouse events so that it passes an event only when it ends a run of the
 * requested number of events close enough in time and position, as in detecting a double click.
 * Each subscription gets its own tracker that keeps the latest two events. The subscriber then
 * either emits and resets the tracker, or decrements it so the newest event can start the next
 * run.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using PelsaVik.WindowsPresentation.Native;
namespace PelsaVik.Desktop.Common.Reactive
{
	public static class MouseEventExtensions
	{
		private static bool IsWithin(Vector valueToCheck, Vector maximum)
		{
			return valueToCheck.X <= maximum.X && valueToCheck.Y <= maximum.Y;
		}
		public static IObservable<System.Reactive.EventPattern<T>> WithMouseEventCount<T>(this IObservable<System.Reactive.EventPattern<T>> source, int count, TimeSpan withinInterval, Vector withinDistance) where T : MouseEventArgs
		{
			return Observable.Create<System.Reactive.EventPattern<T>>((o) =>
			{
				MouseEventVectorTracker tracker = new MouseEventVectorTracker();
				return source.Timestamp().Subscribe(value =>
				{
					tracker.Mark(value.Timestamp, (T)value.Value.EventArgs);
					if (tracker.Count < count)
					{
						return;
					}
					// Only the gap between the last two marks is checked, and distance is compared
					// per axis. Example with count 2 and a 500 ms interval: clicks at 0 and 300 ms
					// that are within the distance emit the second click. Clicks at 0 and 700 ms
					// decrement Count to 1, so a click at 900 ms pairs with the 700 ms one.
					if (tracker.ToInterval() <= withinInterval)
					{
						if (IsWithin(tracker.ToAbsVector(), withinDistance))
						{
							o.OnNext(value.Value);
							tracker.Reset();
							return;
						}
					}
					tracker.Decrement();
				}, o.OnError, o.OnCompleted);
			});
		}

		/// <summary>
		/// Defaults to the double-click interval and size reported by SystemInformation.
		/// </summary>
		public static IObservable<System.Reactive.EventPattern<T>> WithMouseEventCount<T>(this IObservable<System.Reactive.EventPattern<T>> source, int count = 2) where T : MouseEventArgs
		{
			return source.WithMouseEventCount(count, SystemInformation.GetDoubleClickInterval(), SystemInformation.GetDoubleClickSize());
		}
		private class MouseEventVectorTracker
		{

			private DateTimeOffset CurrentTimestamp
			{
				get; set;
			}
			private Point CurrentPos
			{
				get; set;
			}
			private Point PriorPos
			{
				get; set;
			}
			private DateTimeOffset PriorTimestamp
			{
				get; set;
			}
			public long Count
			{
				get;
				private set;
			}

			public void Mark(DateTimeOffset timestamp, MouseEventArgs args)
			{
				Count++;
				// Every mark from the second on shifts current into prior, so the interval and
				// distance are measured between the last two marks.
				if (Count >= 2)
				{
					PriorTimestamp = CurrentTimestamp;
					PriorPos = CurrentPos;
				}
				CurrentTimestamp = timestamp;
				CurrentPos = args.GetPosition(null);
			}
			public void Reset()
			{
				Count = 0;
			}
			private Vector ToVector()
			{
				if (Count < 2)
				{
					return default(Vector);
				}
				return CurrentPos - PriorPos;
			}
			public Vector ToAbsVector()
			{
				var val = ToVector();
				return new Vector(Math.Abs(val.X), Math.Abs(val.Y));
			}
			public TimeSpan ToInterval()
			{
				if (Count < 2)
				{
					return TimeSpan.Zero;
				}
				return CurrentTimestamp - PriorTimestamp;
			}
			public void Decrement()
			{
				Count--;
			}
		}
	}
}
