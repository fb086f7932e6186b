/*
 * A non-error notification holding a message, optional extra text, a callback that Execute runs, a
 * timestamp and a NotificationType. The shorter constructors chain to the full one and fill in
 * DateTime.Now, a no-op action, or the Information type as needed. The copy button appears only
 * when the AdvancedDebugFeatures setting parses as true.
 */
using System;
using System.Configuration;
using System.Windows;
using Caliburn.Micro;
using PelsaVik.Client.Common.Notifications;

namespace PelsaVik.Desktop.Common.ViewModels.Notifications
{
    public class InfoNotificationViewModel : Screen, INotificationMessage
    {
        private readonly Action _action;

        public InfoNotificationViewModel(string message, string additionalInformation, Action action, DateTime timestamp, NotificationType notificationType)
        {
            AdditionalInformation = additionalInformation;
            _action = action;

            Message = message;
            Timestamp = timestamp;
            NotificationType = notificationType;
            // The copy text joins the message and the extra text with a newline. Trim drops the
            // dangling newline when the extra text is empty, so "Saved" plus "" copies as "Saved".
            MessageCopyToClipBoardViewModel = new CopyToClipBoardViewModel(null, () => (Message + "\n" + AdditionalInformation).Trim());

            var _ = bool.TryParse(ConfigurationManager.AppSettings["AdvancedDebugFeatures"], out var advancedDebugFeatures);
            CopyButtonVisibility = Visibility.Collapsed;
            if (advancedDebugFeatures)
            {
                CopyButtonVisibility = Visibility.Visible;
            }
        }

        public InfoNotificationViewModel(string message, string additionalInformation, Action action) : this(message, additionalInformation, action, DateTime.Now, NotificationType.Information)
        {
        }

        public InfoNotificationViewModel(string message, string additionalInformation, NotificationType notificationType) : this(message, additionalInformation, () => { }, DateTime.Now, notificationType)
        {
        }

        public InfoNotificationViewModel(string message, NotificationType notificationType) : this(message, string.Empty, () => { }, DateTime.Now, notificationType)
        {
        }

        /// <summary>
        /// This constructor passes MessageAction through as given, so the action can be null here,
        /// unlike in the shorter constructors.
        /// </summary>
        public InfoNotificationViewModel(InfoNotificationMessage infoMessage) : this(infoMessage.Message, infoMessage.AdditionalInformation, infoMessage.MessageAction, infoMessage.Timestamp, infoMessage.NotificationType)
        {
        }

        public string AdditionalInformation { get; }

        public string Message { get; }

        public DateTime Timestamp { get; }

        public NotificationType NotificationType { get; }

        /// <summary>
        /// Exactly one of IsError, IsInfo and IsCompletion is true for these three types, so views
        /// can bind to each one separately.
        /// </summary>
        public bool IsError => NotificationType == NotificationType.Error;

        public bool IsInfo => NotificationType == NotificationType.Information;

        public bool IsCompletion => NotificationType == NotificationType.Completion;

        public CopyToClipBoardViewModel MessageCopyToClipBoardViewModel { get; }

        public Visibility CopyButtonVisibility { get; }
        
        public void Close()
        {
            TryCloseAsync();
        }

        public void Copy()
        {
            MessageCopyToClipBoardViewModel.CopyToClipBoard();
        }

        public void Execute()
        {
            // The null check covers an action passed in as null; without an action, Execute does
            // nothing.
            _action?.Invoke();
        }
    }
}
