using System.ComponentModel;
using System.Threading.Tasks;
using Caliburn.Micro;
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Client.Common.Validation;

namespace PelsaVik.Desktop.Common.ViewModels
{
	/// <summary>
	/// view model with processing for validation of a trackable object and save,cancel,delete business.
	/// </summary>
	/// <typeparam name="T">Entity type</typeparam>
	public class SaveEditValidationViewModel<T> : PropertyChangedBase where T :INotifyDataErrorInfo, INotifyPropertyChanged
	{
		/// <summary>
		/// Validation instance.
		/// </summary>
		public readonly ValidationWithChangeTracking<T> Validation;

		/// <summary>
		/// Initializes a new instance of the <see cref="SaveEditValidationViewModel{T}"/> class.
		/// </summary>
		/// <param name="trackedItem">The item to track.</param>
		/// <param name="service">The notification service.</param>
		public SaveEditValidationViewModel(T trackedItem, INotificationService service)
		{
			// This is built before Validation is assigned. The guard lambdas only read Validation
			// when they are invoked.
			SaveCancelDeleteViewModel = new SaveCancelDeleteViewModel(service)
										{
											CanSaveFunction = () => Validation.IsValid && Validation.HasChanges(),
											CanCancelFunction = () => Validation.HasChanges()
										};
			Validation=new ValidationWithChangeTracking<T>(trackedItem);
			Validation.ErrorsChanged += (s, e) => StateChanged();

			// Validation runs on a worker thread and isn't awaited, so change tracking may start
			// before validation finishes.
			Task.Run(() => Validation.ValidateAllAsync().Wait());
			// The item's current state becomes the baseline, so both guards start out false.
			Validation.InitChangesTracking();
		}

		/// <summary>
		/// Save cancel delete viewmodel
		/// </summary>
		public SaveCancelDeleteViewModel SaveCancelDeleteViewModel { get; }

		/// <summary>
		/// Forces subclasses to add checking that they need. Will validate and return true in case saving changes is allowed.
		/// </summary>
		/// <returns></returns>
		public virtual async Task<bool> IsSavedAllowed()
		{
			await Validation.ValidateAllAsync();
			return Validation.IsValid && Validation.HasChanges();
		}

		/// <summary>
		/// Raises can change type properties to allow UI to update their guarding properties.
		/// </summary>
		public virtual void StateChanged()
		{
			SaveCancelDeleteViewModel.RaiseChanged();
		}
	}
}
