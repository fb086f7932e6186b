/*
 * Base tool whose activation and deactivation run through overridable hooks and raise events that
 * a manager can veto. Activate checks CanActivate, raises Activating so handlers can cancel, then
 * calls InternalActivate, sets IsActive and raises Activated. Deactivate consults Cancel, then
 * calls InternalDeactivate, clears IsActive and raises Deactivated. Dispose raises Disposing
 * before the overridable Dispose(bool).
 */
using System;
using System.ComponentModel;
using Caliburn.Micro;

namespace PelsaVik.Desktop.Common.ToolManagement
{
	public class UserToolBase : PropertyChangedBase, IUserTool, IDisposable
	{
		protected bool _isActivating;
		protected bool _isActive;
		protected bool _isEnabled = true;

		public event CancelEventHandler Activating;
		public event EventHandler Activated;
		public event EventHandler Deactivated;
		public event EventHandler Disposing;

		public virtual bool IsEnabled
		{
			get => _isEnabled;
			protected set
			{
				if (_isEnabled == value)
				{
					return;
				}

				_isEnabled = value;
				NotifyOfPropertyChange(() => IsEnabled);
			}
		}

		public virtual bool IsActive
		{
			get => _isActive;
			protected set
			{
				if (_isActive == value)
				{
					return;
				}

				_isActive = value;
				NotifyOfPropertyChange(() => IsActive);
			}
		}

		public virtual bool CanActivate()
		{
			return true;
		}

		public void Activate()
		{
			// _isActivating blocks re-entry if an Activating or Activated handler calls Activate
			// again on this tool.
			if (IsActive || _isActivating)
			{
				return;
			}

			_isActivating = true;
			if (OnActivating()) //Delegate consumers can cancel.
			{
				InternalActivate();
				IsActive = true;

				OnActivated();
			}
			_isActivating = false;
		}
		
		public bool Deactivate()
		{
			var deactivated = true;
			if (IsActive)
			{
				// Cancel acts as the veto: returning false leaves the tool active and makes
				// Deactivate return false, while an inactive tool always reports success.
				deactivated = Cancel();

				if (deactivated)
				{
					InternalDeactivate();
					IsActive = false;

					OnDeactivated();
				}
			}

			return deactivated;
		}

		public virtual bool Cancel()
		{
			return true;
		}

		public void Dispose()
		{
			// Disposing is raised first so a tracking manager can unsubscribe before subclass
			// cleanup runs.
			Disposing?.Invoke(this, EventArgs.Empty);
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public virtual void Dispose(bool disposing)
		{
		}

		protected virtual void InternalActivate()
		{
		}

		protected virtual void InternalDeactivate()
		{
		}

		protected bool OnActivating()
		{
			if (CanActivate())
			{
				var e = new CancelEventArgs();
				Activating?.Invoke(this, e);

				return !e.Cancel;
			}

			return false;
		}

		protected void OnActivated()
		{
			Activated?.Invoke(this, EventArgs.Empty);
		}

		protected void OnDeactivated()
		{
			Deactivated?.Invoke(this, EventArgs.Empty);
		}
	}
}
