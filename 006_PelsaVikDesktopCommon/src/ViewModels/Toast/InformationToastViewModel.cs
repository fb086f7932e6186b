using PelsaVik.Desktop.Common.Enumerations;

namespace PelsaVik.Desktop.Common.ViewModels.Toast
{
    /// <summary>
    /// InformationToastViewModel 
    /// </summary>
    public class InformationToastViewModel : DetailedToastViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InformationToastViewModel"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="message">The message.</param>
        public InformationToastViewModel(ToastType type, string message) 
            : base(message, null, null, type)
        {
        }
    }
}
