using System;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Desktop.Common.Services;

namespace PelsaVik.Desktop.Common.ViewModels
{
	/// <summary>
	/// View model for the save, cancel, and delete buttons.  Holds action handler functions that will execute when the button is clicked.
	/// </summary>
	public class SaveCancelDeleteViewModel : PropertyChangedBase
	{
		private Visibility _saveVisibility;
		private Visibility _deleteVisibility;
		private Visibility _cancelVisibility;
		private string _saveText;
		private string _deleteText;
		private string _cancelText;
		private Visibility _auxiliaryButtonVisibility = Visibility.Collapsed;
		private string _auxiliaryButtonText;
		private string _saveToolTipText;
		private string _deleteToolTipText;
		private string _cancelToolTipText;
		private string _auxiliaryButtonToolTipText;
		private object _additionalContent;
		private bool _canAuxiliary = true;

		/// <summary>
		/// gets or sets the ApproveSave
		/// </summary>
		public Func<bool> ApproveSave { get; set; }

		/// <summary>
		/// gets or sets the ApproveAuxiliary
		/// </summary>
		public Func<bool> ApproveAuxiliary { get; set; } = () => true;

		/// <summary>
		/// Initializes a new instance of the <see cref="SaveCancelDeleteViewModel" /> class.
		/// </summary>
		/// <param name="service">The service.</param>
		public SaveCancelDeleteViewModel(INotificationService service)
		{
			// Errors raised by actions run through this panel are logged, as set here in both
			// constructors.
			ConfirmDialog = new ConfirmingActionPanelViewModel(service) {LogErrors = true};

			// Both constructors fill in the same default texts, so a change to one list needs the
			// same change in the other.
			DeleteConfirmationMessage = PelsaVik.Desktop.Common.Properties.Resources.Delete_Confirmation;
			SaveConfirmationMessage = PelsaVik.Desktop.Common.Properties.Resources.Save_Confirmation;
			SaveText = PelsaVik.Desktop.Common.Properties.Resources.Label_Save;
			DeleteText = PelsaVik.Desktop.Common.Properties.Resources.Label_Delete;
			CancelText = PelsaVik.Desktop.Common.Properties.Resources.Label_Cancel;
			// The tooltips start out as the button labels. SaveEditDialog later swaps the save
			// tooltip to a validation message.
			SaveToolTipText = PelsaVik.Desktop.Common.Properties.Resources.Label_Save;
			DeleteToolTipText = PelsaVik.Desktop.Common.Properties.Resources.Label_Delete;
			CancelToolTipText = PelsaVik.Desktop.Common.Properties.Resources.Label_Cancel;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SaveCancelDeleteViewModel"/> class.
		/// </summary>
		/// <param name="onError"></param>
		public SaveCancelDeleteViewModel(Action<Exception> onError)
		{
			ConfirmDialog = new ConfirmingActionPanelViewModel(onError) {LogErrors = true};

			DeleteConfirmationMessage = PelsaVik.Desktop.Common.Properties.Resources.Delete_Confirmation;
			SaveConfirmationMessage = PelsaVik.Desktop.Common.Properties.Resources.Save_Confirmation;
			SaveText = PelsaVik.Desktop.Common.Properties.Resources.Label_Save;
			DeleteText = PelsaVik.Desktop.Common.Properties.Resources.Label_Delete;
			CancelText = PelsaVik.Desktop.Common.Properties.Resources.Label_Cancel;
			SaveToolTipText = PelsaVik.Desktop.Common.Properties.Resources.Label_Save;
			DeleteToolTipText = PelsaVik.Desktop.Common.Properties.Resources.Label_Delete;
			CancelToolTipText = PelsaVik.Desktop.Common.Properties.Resources.Label_Cancel;
		}

		/// <summary>
		/// Gets or sets the text show for the save button.
		/// </summary>
		public string SaveText
		{
			get { return _saveText; }
			set { Set(ref _saveText, value); }
		}

		/// <summary>
		/// gets or sets the string to display as the SaveButton's tooltip.
		/// </summary>
		public string SaveToolTipText
		{
			get { return _saveToolTipText; }
			set { Set(ref _saveToolTipText, value); }
		}

		/// <summary>
		/// Gets or sets the save button visibility.
		/// </summary>
		public Visibility SaveVisibility
		{
			get { return _saveVisibility; }

			set { Set(ref _saveVisibility, value); }
		}

		/// <summary>
		/// gets or sets the SaveAction
		/// </summary>
		public Func<Task> SaveAction { get; set; }

		/// <summary>
		/// gets or sets the CanSaveFunction.
		/// </summary>
		public Func<bool> CanSaveFunction { get; set; }

		private bool _canSave = true;

		/// <summary>
		/// Gets or sets a value indicating whether this instance can save.
		/// </summary>
		public virtual bool CanSave
		{
			// A function that has been set always wins over the stored flag. Setting CanSave while
			// CanSaveFunction is set raises a change, but the getter still returns the function's
			// result.
			get { return CanSaveFunction?.Invoke() ?? _canSave; }
			set { Set(ref _canSave, value); }
		}

		/// <summary>
		/// Called when [save].
		/// </summary>
		public async Task Save()
		{
			// The confirmation prompt is shown only when ApproveSave is set and returns true. When
			// ApproveSave is null, the save runs straight away.
			if (ApproveSave != null && ApproveSave())
			{
				// ConfirmAction is not awaited, so Save returns before the user answers and before
				// SaveAction runs.
				ConfirmDialog.ConfirmAction(SaveConfirmationMessage, async () => await SaveAction() );
			}
			else
			{
				// The save is awaited here, so the caller waits for SaveAction to complete.
				await ConfirmDialog.ExecuteAction(async () => await SaveAction() );
			}
		}

		/// <summary>
		/// gets or sets the aux button text
		/// </summary>
		public string AuxiliaryButtonText
		{
			get { return _auxiliaryButtonText; }
			set { Set(ref _auxiliaryButtonText, value); }
		}

		/// <summary>
		/// gets or sets the string to display as the AuxiliaryButton's tooltip.
		/// </summary>
		public string AuxiliaryButtonToolTipText
		{
			get { return _auxiliaryButtonToolTipText; }
			set { Set(ref _auxiliaryButtonToolTipText, value); }
		}

		/// <summary>
		/// gets or sets the aux button visibility
		/// </summary>
		public Visibility AuxiliaryButtonVisibility
		{
			get { return _auxiliaryButtonVisibility; }
			set { Set(ref _auxiliaryButtonVisibility, value); }
		}

		/// <summary>
		/// gets or sets the bool whether the aux action is enabled
		/// </summary>
		public bool CanAuxiliary
		{
			// CanAuxiliaryFunction takes precedence over CanAuxiliary, in the same way the save
			// guard works.
			get { return CanAuxiliaryFunction?.Invoke() ?? _canAuxiliary; }
			set { Set(ref _canAuxiliary, value); }
		}

		/// <summary>
		/// gets or sets the aux action
		/// </summary>
		public Func<Task> AuxiliaryAction { get; set; }

		/// <summary>
		/// gets or sets the aux CanAuxiliaryFunction
		/// </summary>
		public Func<bool> CanAuxiliaryFunction { get; set; }

		/// <summary>
		/// gets or sets the AuxiliaryConfirmationMessage
		/// </summary>
		public string AuxiliaryConfirmationMessage { get; set; }

		/// <summary>
		/// Called when [auxiliary click].
		/// </summary>
		public async Task Auxiliary()
		{
			// Both conditions are needed to prompt. ApproveAuxiliary defaults to always true, so
			// by default an empty message alone skips the prompt. Setting ApproveAuxiliary to null
			// makes this line throw.
			if (ApproveAuxiliary() && !string.IsNullOrEmpty(AuxiliaryConfirmationMessage))
			{
				// AuxiliaryAction is invoked without a null check, so it must be set before the
				// button can be clicked.
				ConfirmDialog.ConfirmAction(AuxiliaryConfirmationMessage, async () => await AuxiliaryAction() );
			}
			else
			{
				await ConfirmDialog.ExecuteAction(async () => await AuxiliaryAction() );
			}
		}

		/// <summary>
		/// Gets or sets the text shown for the delete button.
		/// </summary>
		public string DeleteText
		{
			get { return _deleteText; }
			set { Set(ref _deleteText, value); }
		}

		/// <summary>
		/// gets or sets the string to display as the DeleteButton's tooltip.
		/// </summary>
		public string DeleteToolTipText
		{
			get { return _deleteToolTipText; }
			set { Set(ref _deleteToolTipText, value); }
		}

		/// <summary>
		/// Gets or sets the delete visibility.
		/// </summary>
		public Visibility DeleteVisibility
		{
			get { return _deleteVisibility; }

			set { Set(ref _deleteVisibility, value); }
		}

		/// <summary>
		/// gets or sets the DeleteAction
		/// </summary>
		public Func<Task> DeleteAction { get; set; }

		/// <summary>
		/// Gets or sets the CanDeleteFunction
		/// </summary>
		public Func<bool> CanDeleteFunction { get; set; }

		private bool _canDelete = true;

		/// <summary>
		/// Gets or sets whether this instance can delete.
		/// </summary>
		public virtual bool CanDelete
		{
			get { return CanDeleteFunction?.Invoke() ?? _canDelete; }
			set { Set(ref _canDelete, value); }
		}

		/// <summary>
		/// Gets or sets the delete confirmation message.
		/// </summary>
		public string DeleteConfirmationMessage { get; set; }

		/// <summary>
		/// gets or sets the save Confirmation Message.
		/// </summary>
		public string SaveConfirmationMessage { get; set; }

		/// <summary>
		/// Called when [delete click].
		/// </summary>
		public async Task Delete()
		{
			// Delete prompts by default, because the constructors set a message. Set
			// DeleteConfirmationMessage to null or empty to delete without asking.
			if (string.IsNullOrEmpty(DeleteConfirmationMessage))
			{
				await ConfirmDialog.ExecuteAction(async () => await DeleteAction() );
			}
			else
			{
				// This call is not awaited, so Delete completes before the user confirms.
				ConfirmDialog.ConfirmAction(DeleteConfirmationMessage, async () => await DeleteAction() );
			}
		}

		/// <summary>
		/// Gets or sets the text to show for the cancel button.
		/// </summary>
		public string CancelText
		{
			get { return _cancelText; }
			set { Set(ref _cancelText, value); }
		}

		/// <summary>
		/// gets or sets the string to display as the CancelButton's tooltip.
		/// </summary>
		public string CancelToolTipText
		{
			get { return _cancelToolTipText; }
			set { Set(ref _cancelToolTipText, value); }
		}

		/// <summary>
		/// Gets or sets the cancel visibility.
		/// </summary>
		public Visibility CancelVisibility
		{
			get { return _cancelVisibility; }
			set { Set(ref _cancelVisibility, value); }
		}

		/// <summary>
		/// gets or sets the CanCancelFunction.
		/// </summary>
		public Func<bool> CanCancelFunction { get; set; }

		/// <summary>
		/// gets or sets the cancel action.
		/// </summary>
		public Func<Task> CancelAction { get; set; }

		private bool _canCancel = true;

		/// <summary>
		/// Gets or sets whether this instance can cancel.
		/// </summary>
		public virtual bool CanCancel
		{
			get { return CanCancelFunction?.Invoke() ?? _canCancel; }
			set { Set(ref _canCancel, value); }
		}

		/// <summary>
		/// Called when [cancel click].
		/// </summary>
		public async Task Cancel()
		{
			// Cancel never asks for confirmation.
			await ConfirmDialog.ExecuteAction(async () => await CancelAction());
		}

		/// <summary>
		/// gets or sets the AdditionalContent shown next to the familiar buttons.
		/// </summary>
		public object AdditionalContent
		{
			get { return _additionalContent; }
			set { Set(ref _additionalContent, value); }
		}

		/// <summary>
		/// Gets the confirm dialog.
		/// </summary>
		public ConfirmingActionPanelViewModel ConfirmDialog { get; }

		/// <summary>
		/// Fires off that all the state properties have changed.
		/// </summary>
		public void RaiseChanged()
		{
			// Each guard is read again from its function, so call this after any state that those
			// functions depend on has changed.
			NotifyOfPropertyChange(() => CanCancel);
			NotifyOfPropertyChange(() => CanSave);
			NotifyOfPropertyChange(() => CanDelete);
			NotifyOfPropertyChange(() => CanAuxiliary);
		}
	}
}
