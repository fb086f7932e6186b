namespace PelsaVik.WindowsPresentation.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Represents an item in the radial menu.
    /// </summary>
    public class RadialMenuItemCommand : PropertyChangedBase, IRadialMenuItem
    {
        private ICommand _command;

        private object _commandParameter;

        private IInputElement _commandTarget;

        private string _header;

        private object _icon;

        private bool _isActive;

        private bool _hasParent;

        /// <summary>
        /// Initializes a new instance of the <see cref="RadialMenuItemCommand"/> class.
        /// </summary>
        public RadialMenuItemCommand()
        {
            // Whenever WPF asks commands to re-query, IsEnabled is announced again so CanExecute
            // is re-evaluated for the binding.
            CommandManager.RequerySuggested += CommandManagerRequerySuggested;
        }

        /// <summary>
        /// Occurs when the item is about to execute.
        /// </summary>
        public event EventHandler Executing;

        #region IRadialMenuItem Members

        /// <summary>
        /// Gets or sets the header to display on the radial menu item.
        /// </summary>
        /// <returns>The required header to display on the item.</returns>
        public string Header
        {
            get
            {
                // The stored header takes precedence; otherwise the text is taken from the
                // command.
                return GetHeaderText();
            }

            set
            {
                if (value == _header)
                {
                    return;
                }

                _header = value;

                this.OnPropertyChanged("Header");
            }
        }

        /// <summary>
        /// Gets or sets the icon for the menu item.
        /// </summary>
        public object Icon
        {
            get
            {
                return _icon;
            }

            set
            {
                if (value == _icon)
                {
                    return;
                }

                _icon = value;

                this.OnPropertyChanged("Icon");
            }
        }

        /// <summary>
        /// Determines whether this instance is executable.
        /// </summary>
        /// <returns><see langword="true" /> if enabled; otherwise, <see langword="false" />.</returns>
        public bool IsEnabled
        {
            get
            {
                // An item with no command counts as enabled; otherwise the command's CanExecute,
                // given the current parameter, decides.
                return Command == null || Command.CanExecute(CommandParameter);
            }
        }

        /// <summary>
        /// Determines whether this instance is checkable.
        /// </summary>
        /// <returns><see langword="true" /> if checkable; otherwise, <see langword="false" />.</returns>
        public bool IsCheckable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Determines whether this instance is checked.
        /// </summary>
        /// <returns><see langword="true" /> if checked; otherwise, <see langword="false" />.</returns>
        public bool IsChecked
        {
            get
            {
                return false;
            }

            set
            {
            }
        }

        /// <summary>
        /// Determines whether this instance is child active.
        /// </summary>
        /// <returns><see langword="true" /> if a child is active; otherwise, <see langword="false" />.</returns>
        public bool IsChildActive
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets or sets the value indicating whether this instance is active.
        /// </summary>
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

                this.OnPropertyChanged("IsActive");
            }
        }

        /// <summary>
        /// Determines whether this instance has children.
        /// </summary>
        /// <returns><see langword="true" /> if children; otherwise, <see langword="false" />.</returns>
        public bool HasChildren
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has a parent.
        /// </summary>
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
        /// Gets or sets the command to invoke when this button is pressed.
        /// </summary>
        public ICommand Command
        {
            get
            {
                return _command;
            }

            set
            {
                // object.Equals handles null on either side, so clearing an already null command
                // raises no notice.
                if (object.Equals(value, _command))
                {
                    return;
                }

                _command = value;

                this.OnPropertyChanged("Command");
                // Header is announced as well, because with no explicit header the text comes from
                // the command.
                this.OnPropertyChanged("Header");
                // The new command's CanExecute may differ, so the enabled state is announced too.
                this.OnPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// Gets or sets the command parameter.
        /// </summary>
        public object CommandParameter
        {
            get
            {
                return _commandParameter;
            }

            set
            {
                if (object.Equals(value, _commandParameter))
                {
                    return;
                }

                _commandParameter = value;

                this.OnPropertyChanged("CommandParameter");
                // CanExecute receives the parameter, so a new parameter can change the enabled
                // state.
                this.OnPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// Gets or sets the command target.
        /// </summary>
        public IInputElement CommandTarget
        {
            get
            {
                return _commandTarget;
            }

            set
            {
                if (object.Equals(value, _commandTarget))
                {
                    return;
                }

                _commandTarget = value;

                this.OnPropertyChanged("CommandTarget");
            }
        }

        #endregion

        private void CommandManagerRequerySuggested(object sender, EventArgs e)
        {
            // Only IsEnabled is raised; its getter calls CanExecute again when the binding reads
            // it.
            this.OnPropertyChanged("IsEnabled");
        }

        private string GetHeaderText()
        {
            // An empty header counts as unset, the same as null, so the command text shows
            // instead.
            if (!string.IsNullOrEmpty(_header))
            {
                return _header;
            }

            var uiCommand = _command as RoutedUICommand;
            if (uiCommand == null)
            {
                // Commands other than RoutedUICommand have no text of their own, so the header is
                // empty.
                return string.Empty;
            }

            return uiCommand.Text;
        }

        /// <summary>
        /// Raises the executing event.
        /// </summary>
        public void OnExecuting()
        {
            // The handler is copied to a local before the null check, so an unsubscribe between
            // the check and the call cannot cause a null call.
            EventHandler handler = Executing;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }
    }
}
