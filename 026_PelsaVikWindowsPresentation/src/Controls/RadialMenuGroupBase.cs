namespace PelsaVik.WindowsPresentation.Controls
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Represents the base for all radial menu group items.</summary>
    public abstract class RadialMenuGroupBase : PropertyChangedBase, IRadialMenuItem, IEnumerable<IRadialMenuItem>
    {
        private string _groupName;
        private object _icon;
        private IRadialMenuItem _activeItem;
        private bool _isActive;
        private bool _hasParent;

        #region Properties

        /// <summary>
        /// Gets the fixed size.</summary>
        /// <value><see langword="true" /> if the collection is a fixed size; otherwise, <see langword="false" />.</value>
        public abstract bool IsFixedSize { get; }

        /// <summary>
        /// Gets the active enumerator.</summary>
        /// <returns>The active <see cref="T:System.Collections.IEnumerator" />.</returns>
        public abstract IEnumerator<IRadialMenuItem> GetEnumerator();

        /// <summary>
        /// Gets a value indicating whether this instance is enabled.</summary>
        /// <value><see langword="true" /> if this instance is enabled; otherwise, <see langword="false" />.</value>
        public abstract bool IsEnabled { get; }

        /// <summary>
        /// Gets a value indicating whether this instance has children.</summary>
        /// <value>
        /// <see langword="true" /> if this instance has children; otherwise, <see langword="false" />.</value>
        public abstract bool HasChildren { get; }

        #endregion

        #region IRadialMenuItem Members

        /// <summary>
        /// Gets the active item.</summary>
        public IRadialMenuItem ActiveItem
        {
            get
            {
                return _activeItem;
            }
            set
            {
                // Assigning the same item again returns early, so no change notices are raised.
                if (value == _activeItem)
                {
                    return;
                }

                _activeItem = value;

                // GroupName, Icon, IsChecked, Command, CommandParameter and CommandTarget are all
                // read through the active item, so every one of them is announced whenever the
                // active item changes.
                this.OnPropertyChanged("ActiveItem");
                this.OnPropertyChanged("GroupName");
                this.OnPropertyChanged("Icon");
                this.OnPropertyChanged("IsChecked");
                this.OnPropertyChanged("Command");
                this.OnPropertyChanged("CommandParameter");
                this.OnPropertyChanged("CommandTarget");
                this.OnPropertyChanged("IsChildActive");
            }
        }

        /// <summary>
        /// Gets or sets the name of the group.</summary>
        public string GroupName
        {
            get
            {
                return _groupName;
            }

            set
            {
                // Ordinal string comparison; setting an equal name raises no notice.
                if (value == _groupName)
                {
                    return;
                }

                _groupName = value;

                this.OnPropertyChanged("GroupName");
            }
        }

        /// <summary>
        /// Gets or sets the active items icon.</summary>
        public object Icon
        {
            get
            {
                // The group shows the last-run entry's icon only when that entry is a
                // RadialMenuItemCommand with a non-null icon; otherwise it falls back to the
                // group's own icon.
                return (ActiveItem as RadialMenuItemCommand)?.Icon ?? _icon;
            }
            set
            {
                // Reference comparison on object, so an equal but distinct icon instance still
                // counts as a change.
                if (value == _icon)
                {
                    return;
                }

                _icon = value;

                this.OnPropertyChanged("Icon");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is active.</summary>
        /// <value><see langword="true" /> if this instance is active; otherwise, <see langword="false" />.</value>
        public bool IsActive
        {
            get
            {
                return _isActive;
            }

            set
            {
                if (value == _isActive)
                {
                    return;
                }

                _isActive = value;

                // IsChildActive is announced alongside IsActive so bindings on both refresh
                // together.
                this.OnPropertyChanged("IsActive");
                this.OnPropertyChanged("IsChildActive");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has a parent group.</summary>
        public bool HasParent
        {
            get
            {
                return _hasParent;
            }

            set
            {
                if (value == _hasParent)
                {
                    return;
                }

                _hasParent = value;

                this.OnPropertyChanged("HasParent");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the collection is read-only.</summary>
        /// <value><see langword="true" /> if this instance is read only; otherwise, <see langword="false" />.</value>
        public bool IsReadOnly
        {
            get
            {
                // Always false: the child list can be changed through the IList members.
                return false;
            }
        }
        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Returns an enumerator that iterates through the sub items.</summary>
        /// <returns>An <see cref="T:System.Collections.IEnumerator" /> object that can be used to iterate through the collection.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic enumerator defers to the abstract generic one, so subclasses supply
            // only one enumerator.
            return this.GetEnumerator();
        }

        #endregion

        #region ICommand Properties

        /// <summary>
        /// Gets a value indicating whether this instance is checkable.</summary>
        /// <value><see langword="true" /> if this instance is checkable; otherwise, <see langword="false" />.</value>
        public bool IsCheckable
        {
            get
            {
                // A group is never checkable itself; its checked state comes only from the active
                // item.
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is a child active.</summary>
        /// <value><see langword="true" /> if this instance is child active otherwise, <see langword="false" />.</value>
        public bool IsChildActive
        {
            get
            {
                // True once any sub-entry has run and become the active item; null means none has
                // yet.
                return ActiveItem != null;
            }
        }

        #endregion

        #region ICommand Methods

        /// <summary>
        /// Called from implementation to execute.</summary>
        public void OnExecuting()
        {
            // The handler is copied to a local first so a subscriber removed on another thread
            // between the check and the call does not cause a null call.
            EventHandler handler = Executing;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        /// <summary>
        /// Occurs when this instance is executing.</summary>
        public event EventHandler Executing;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is checked.</summary>
        /// <value><see langword="true" /> if this instance is checked; otherwise, <see langword="false" />.</value>
        public bool IsChecked
        {
            get
            {
                // With no active item the group reports unchecked.
                if (ActiveItem != null)
                {
                    return ActiveItem.IsChecked;
                }

                return false;
            }

            // Setting has no effect, because the value is always taken from the active item.
            set
            {
            }
        }

        /// <summary>
        /// Gets the command to invoke when this button is pressed.</summary>
        public ICommand Command
        {
            get
            {
                // Null until a sub-entry has run, so the group has no command to invoke before
                // then.
                return ActiveItem?.Command;
            }
        }

        /// <summary>
        /// Gets the command parameter.</summary>
        public object CommandParameter
        {
            get
            {
                return ActiveItem?.CommandParameter;
            }
        }

        /// <summary>
        /// Gets the command target.</summary>
        public IInputElement CommandTarget
        {
            get
            {
                return ActiveItem?.CommandTarget;
            }
        }
        #endregion
    }
}
