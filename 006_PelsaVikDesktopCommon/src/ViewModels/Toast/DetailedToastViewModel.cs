using System;
using System.Timers;
using Caliburn.Micro;
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Desktop.Common.Enumerations;
using PelsaVik.Desktop.Common.Extensions;

namespace PelsaVik.Desktop.Common.ViewModels.Toast
{
	/// <summary>
	/// This will display a simple toast message that can also be configured to also perform an action as well as being clickable
	/// </summary>
	/// <seealso cref="Caliburn.Micro.PropertyChangedBase" />
	/// <seealso cref="IToast" />
	public class DetailedToastViewModel : PropertyChangedBase, IToast
	{
		private readonly Action _actionCallback;
		private Timer _timer;
		private int _count;

		/// <summary>
		/// Gets the message.
		/// </summary>
		public string Message { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="DetailedToastViewModel"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="actionText">The action text.</param>
		/// <param name="actionCallback">The action callback.</param>
		/// <param name="toastType">Type of the toast.</param>
		public DetailedToastViewModel(string message, string actionText, Action actionCallback, ToastType toastType)
		{
			_actionCallback = actionCallback;
			Message = message;
			ActionText = actionText;
			ToastType = toastType;
			ShowActionText = !string.IsNullOrEmpty(actionText);
			Signature = ComputeSignature(message);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DetailedToastViewModel"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="actionText">The action text.</param>
		/// <param name="actionCallback">The action callback.</param>
		public DetailedToastViewModel(string message, string actionText, Action actionCallback)
			:this(message,actionText,actionCallback,ToastType.Information)
		{

		}

		/// <summary>
		/// This will run the close timer and set to close.
		/// </summary>
		public void OnActivated()
		{
			// The toast closes itself 20 seconds after activation. With AutoReset off, the timer
			// fires only once.
			_timer = new Timer(TimeSpan.FromSeconds(20).TotalMilliseconds) { AutoReset = false };
			// Elapsed runs on a thread-pool thread, so Completed can be raised off the UI thread.
			_timer.Elapsed += OnTimerCompleted;
			_timer.Start();
		}

		/// <summary>
		/// Gets the kind of toast.
		/// </summary>
		/// <value>
		/// The kind of toast.
		/// </value>
		public ToastType ToastType { get; }

		/// <summary>
		/// Gets the action text.
		/// </summary>
		public string ActionText { get; }

		/// <summary>
		/// Gets a value indicating whether [show action text].
		/// </summary>
		/// <value>
		///   <c>true</c> if [show action text]; otherwise, <c>false</c>.
		/// </value>
		public bool ShowActionText { get; }

		/// <summary>
		/// Performs the action callback if it is set, then completes.
		/// </summary>
		public void PerformAction()
		{
			// The callback runs before the toast completes. If the callback throws, the toast does
			// not close.
			_actionCallback?.Invoke();
			OnCompleted();
		}

		/// <summary>
		/// Called when [timer completed].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="ElapsedEventArgs"/> instance containing the event data.</param>
		private void OnTimerCompleted(object sender, ElapsedEventArgs e)
		{
			OnCompleted();
		}

		/// <summary>
		/// Called when [completed].
		/// </summary>
		protected virtual void OnCompleted()
		{
			// The timer is null if the toast was closed before OnActivated ran.
			if (_timer != null)
			{
				// The handler is detached before stopping, so a late tick cannot raise Completed
				// again. Completed can still fire more than once if Close and PerformAction are
				// both called.
				_timer.Elapsed -= OnTimerCompleted;
				_timer.Stop();
			}
			Completed?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Occurs when [completed].
		/// </summary>
		public event EventHandler Completed;

		/// <summary>
		/// Notifies completed event that it should close this toast
		/// </summary>
		public void Close()
		{
			OnCompleted();
		}

		/// <summary>
		/// Gets or sets the string signature.
		/// </summary>
		public string Signature { get; set; }


		/// <summary>
		/// Computes the signature.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <returns></returns>
		private static string ComputeSignature(string message)
		{
			// Null and empty messages both give a null signature, so SignatureHash should not be
			// read for them.
			if (string.IsNullOrEmpty(message)) return null;

			return message ?? "";
		}

		/// <summary>
		/// Gets the SHA256 of the signature.
		/// </summary>
		public string SignatureHash => Signature.ToSHA256().ToBase64UrlSafe();

		/// <summary>
		/// Gets the count of matching toasts.
		/// </summary>
		public int Count
		{
			get { return _count; }
			// Set raises a change notification, so a bound counter updates when matching toasts
			// are merged.
			set { Set(ref _count, value); }
		}
	}
}
