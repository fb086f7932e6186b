namespace PelsaVik.WindowsPresentation.Controls
{
    /// <summary>
    /// A toggle button item for a <see cref="RadialMenu" />
    /// </summary>
    public class RadialMenuItemToggleCommand : RadialMenuItemCommand
    {
        /// <summary>Initializes a new instance of the <see cref="RadialMenuItemToggleCommand" /> class.</summary>
        public RadialMenuItemToggleCommand()
        {
            // Sets CommandParameter to true before anything reads IsChecked; the getter unboxes
            // that parameter as a bool.
            IsChecked = false;
        }

        #region Public Properties

        /// <summary>
        /// Determines whether this instance is checked.</summary>
        /// <returns><see langword="true" /> if checked; otherwise, <see langword="false" />.</returns>
        public new bool IsChecked
        {
            get
            {
                // The checked state is kept as the negated CommandParameter, so a parameter that
                // is not a bool throws on read.
                return !(bool)CommandParameter;
            }

            set
            {
                // Stores the opposite state, so the command receives the state the toggle would
                // switch to; for example, when unchecked, the parameter is true.
                this.CommandParameter = !value;

                this.OnPropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// Determines whether this instance is checkable.</summary>
        /// <returns><see langword="true" /> if checkable; otherwise, <see langword="false" />.</returns>
        public new bool IsCheckable
        {
            get
            {
                return true;
            }
        }

        #endregion
    }
}
