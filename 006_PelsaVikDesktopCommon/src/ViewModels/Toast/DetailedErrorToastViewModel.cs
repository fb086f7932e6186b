using System;
using PelsaVik.Desktop.Common.Enumerations;

namespace PelsaVik.Desktop.Common.ViewModels.Toast
{
	/// <summary>
	/// DetailedErrorToastViewModel 
	/// </summary>
	/// <seealso cref="DetailedToastViewModel" />
	public class DetailedErrorToastViewModel : DetailedToastViewModel
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DetailedErrorToastViewModel"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="actionText">The action text.</param>
		/// <param name="actionCallback">The action callback.</param>
		public DetailedErrorToastViewModel(string message, string actionText, Action actionCallback)
			:base(message,actionText,actionCallback,ToastType.Error)
		{
		}
	}
}
