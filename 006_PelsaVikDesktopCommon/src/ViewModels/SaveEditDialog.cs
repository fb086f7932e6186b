using System;
using System.Collections;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Client.Common.Validation;
using PelsaVik.Client.Common.Validation.Aggregation;
using PelsaVik.Desktop.Common.Services;


namespace PelsaVik.Desktop.Common.ViewModels
{
	/// <summary>
	/// View model to provide save, delete and cancel state of a viewmodel dialog
	/// 
	/// View model to provide save, delete and cancel state of a viewmodel dialog. Provides virtual methods and services to 
	/// asynchronously save, delete and cancel. it also provides validation error and modification tracking.
	/// </summary>
	public abstract class SaveEditDialog : ScreenWithActivated, INotifyDataErrorInfo
	{
		/// <summary>
		/// Validation instance.
		/// </summary>
		public readonly ValidationWithChangeTracking<SaveEditDialog> Validation;

		/// <summary>
		/// Save method
		/// </summary>
		public abstract Task Save();

		/// <summary>
		/// Delete method
		/// </summary>
		public abstract Task Delete();

		/// <summary>
		/// Cancel method
		/// </summary>
		public abstract Task Cancel();

		/// <summary>
		/// Gets the aggregator.
		/// </summary>
		public ViewModelAggregator Aggregator { get; }

		/// <summary>
		/// Gets the edit dialog. View model with delete, cancel and save properties.
		/// </summary>
		public SaveCancelDeleteViewModel EditDialog { get; }

		/// <summary>
		/// Gets a value indicating whether [parent or children have errors].
		/// </summary>
		/// <value>
		/// <c>true</c> if [parent or children have errors]; otherwise, <c>false</c>.
		/// </value>
		public bool ParentOrChildrenHaveErrors => Validation.HasErrors || Aggregator.Errors.HasErrors;

		/// <summary>
		/// Only the protected constructors call this, and they run it first. The aggregators and
		/// Validation must exist before EditDialog's guards are ever evaluated.
		/// </summary>
		private SaveEditDialog()
		{
			//initialize the aggregators
			Aggregator = new ViewModelAggregator();
			// Every error, change or initialization event from a child refreshes the button
			// guards.
			Aggregator.Errors.ErrorsChanged += (s, e) => StateChanged(e.PropertyName);
			Aggregator.Changes.PropertyChanged += (s, e) => StateChanged(e.PropertyName);
			Aggregator.Initialization.PropertyChanged += (s, e) => StateChanged(e.PropertyName);

			//start the validation. this itself has change tracking as well as errors for this viewmodel.
			Validation=new ValidationWithChangeTracking<SaveEditDialog>(this);
			// The handlers are subscribed before InitChangesTracking, so validation events raised
			// during setup also update the state.
			Validation.ErrorsChanged += (s, e) => StateChanged(e.PropertyName);
			// The current values become the unchanged baseline, so CanSave and CanCancel start out
			// false.
			Validation.InitChangesTracking();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SaveEditDialog"/> class.
		/// </summary>
		protected SaveEditDialog(INotificationService notificationService) : this()
		{
			// StateChanged needs EditDialog to exist, so no aggregator event may fire before this
			// assignment.
			EditDialog = new SaveCancelDeleteViewModel(notificationService) 
			{
				CanSaveFunction = CanSave, 
				CanCancelFunction = CanCancel, 
				CanDeleteFunction = CanDelete,
				SaveAction = SaveInternal,
				DeleteAction = Delete,
				CancelAction = Cancel,
			};
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SaveEditDialog"/> class.
		/// </summary>
		/// <param name="action">The action.</param>
		protected SaveEditDialog(Action<Exception> action) : this()
		{
			//instanciate the edit dialog to get dialog button guards and defaults
			EditDialog = new SaveCancelDeleteViewModel(action) 
			{
				CanSaveFunction = CanSave, 
				CanCancelFunction = CanCancel, 
				CanDeleteFunction = CanDelete,
				SaveAction = SaveInternal,
				DeleteAction = Delete,
				CancelAction = Cancel,
			};
		}

		/// <summary>
		/// Gets a value indicating whether this instance can save.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance can save; otherwise, <c>false</c>.
		/// </value>
		public virtual bool CanSave()
		{
			// Every condition must hold: no child errors, this view model valid, something
			// changed, and every initialization finished successfully.
			return !Aggregator.Errors.HasErrors
						&& Validation.IsValid
						&& Validation.HasChanges()
						&& Aggregator.Initialization.AllSuccessfullyCompleted;
		}

		/// <summary>
		/// Gets a value indicating whether this instance can cancel.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance can cancel; otherwise, <c>false</c>.
		/// </value>
		public virtual bool CanCancel()
		{
			// Cancel is only possible when there is something to revert.
			return Validation.HasChanges() && Aggregator.Initialization.AllSuccessfullyCompleted;
		}

		/// <summary>
		/// Gets a value indicating whether this instance can delete.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance can delete; otherwise, <c>false</c>.
		/// </value>
		public virtual bool CanDelete()
		{
			// This uses AllCompleted rather than AllSuccessfullyCompleted, so delete stays enabled
			// even after a failed initialization.
			return Aggregator.Initialization.AllCompleted;
		}

		/// <summary>
		/// Will validate and return true in case saving changes is allowed.
		/// </summary>
		/// <returns></returns>
		protected virtual async Task<bool> IsSavedAllowed()
		{
			// Validation runs in full here, so errors that were never triggered by an edit still
			// block the save.
			await Validation.ValidateAllAsync();
			return Validation.IsValid && Validation.HasChanges();
		}

		/// <summary>
		/// Resets all child objects in the aggregator to unchanged.
		/// </summary>
		public void Initialize()
		{
			// Work is marshalled to the UI thread, because StateChanged raises bound property
			// changes.
			Execute.OnUIThread(() =>
			{
				Validation.InitChangesTracking();
				// An empty property name means every property changed.
				StateChanged(String.Empty);
			});
		}

		/// <summary>
		/// Raises can change type properties to allow UI to update their guarding properties.
		/// </summary>
		public virtual void StateChanged(string propertyName = "")
		{
			EditDialog.SaveToolTipText = ParentOrChildrenHaveErrors ? Properties.Resources.ValidationErrors_Label : Properties.Resources.Label_Save;

			// This skips notifying the property that triggered the call, so it doesn't loop.
			if (propertyName != nameof(ParentOrChildrenHaveErrors))
			{
				NotifyOfPropertyChange(() => ParentOrChildrenHaveErrors);
			}

			EditDialog.RaiseChanged();
		}

		/// <summary>
		/// Validate and sets changes.
		/// </summary>
		private async Task SaveInternal()
		{
			// A failed check skips the save without any feedback.
			if (await IsSavedAllowed())
			{
				await Save();
			}
		}

		/// <summary>
		/// Gets the validation errors for a specified property or for the entire entity.
		/// </summary>
		/// <param name="propertyName">The name of the property to retrieve validation errors for; or null or System.String.Empty, to retrieve entity-level errors.</param>
		/// <returns>The validation errors for the property or entity.</returns>
		public IEnumerable GetErrors(string propertyName)
		{
			return Validation.GetErrors(propertyName);
		}

		/// <summary>
		/// Gets a value indicating whether the entity has validation errors. .
		/// </summary>
		/// <returns> true if the entity currently has validation errors; otherwise, false.</returns>
		public bool HasErrors
		{
			get { return Validation.HasErrors; }
		}

		/// <summary>
		/// Notifies clients that the validation errors for a property or entity have changed.
		/// </summary>
		public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged
		{
			add { Validation.ErrorsChanged += value; }
			remove { Validation.ErrorsChanged -= value; }
		}

		/// <summary>
		/// No Delete operations allowed
		/// </summary>
		public abstract class NoDelete : SaveEditDialog
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="NoDelete"/> class.
			/// </summary>
			/// <param name="notificationService">The notification service.</param>
			protected NoDelete(INotificationService notificationService) : base(notificationService)
			{
				EditDialog.DeleteVisibility = Visibility.Hidden;
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="NoDelete"/> class.
			/// </summary>
			/// <param name="action">The action.</param>
			protected NoDelete(Action<Exception> action) : base(action)
			{
				EditDialog.DeleteVisibility = Visibility.Hidden;
			}

			/// <summary>
			/// Forces implementing classes to not delete anything.
			/// </summary>
			/// <exception cref="System.NotSupportedException"></exception>
			public override Task Delete()
			{
				throw new NotSupportedException();
			}
		}
	}
}
