/*
 * Collects a feedback message and a caption in a Caliburn screen, then reports the message as a
 * "UserFeedback" event through Bootstrapper.Client and closes the screen.
 */
using Caliburn.Micro;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels
{
    sealed class FeedbackViewModel : Screen
    {
        string _message;
        string _title;

        /// <summary>
        /// With no argument, the localized message label becomes the title; the window caption is
        /// the same resource text with either constructor.
        /// </summary>
        public FeedbackViewModel() : this(Properties.Resources.FeedbackView_MessageLabel)
        {
        }

        public FeedbackViewModel(string title)
        {
            _title = title;
            DisplayName = Properties.Resources.SendFeedback_Text;
        }

        public string Title
        {
            get => _title;
            set => Set(ref _title, value);
        }

        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                Set(ref _message, value);
            }
        }

        /// <summary>
        /// The message goes in under the "Message" key and may be null if the user never typed one;
        /// the screen closes with result true only after the event is handed off.
        /// </summary>
        public async Task Send()
        {
            var properties = new Dictionary<string, string>
            {
                ["Message"] = _message
            };

            Bootstrapper.Client.TrackEvent("UserFeedback", properties, null);
            await TryCloseAsync(true).ConfigureAwait(false);
        }
    }
}
