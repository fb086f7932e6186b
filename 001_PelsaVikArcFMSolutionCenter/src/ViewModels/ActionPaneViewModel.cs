/*
 * Exposes notifications in the region the RegionViewModel attribute names "ActionPane", wrapping
 * the notification service that MEF injects in a NotificationViewModel that views bind to through
 * Notifications.
 */
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Desktop.Common.Composition;
using PelsaVik.Desktop.Common.ViewModels;
using System.ComponentModel.Composition;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels;

[RegionViewModel("ActionPane")]
[Export(typeof(ActionPaneViewModel))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class ActionPaneViewModel
{
    [ImportingConstructor]
    public ActionPaneViewModel(INotificationService notificationService)
    {
        Notifications = new NotificationViewModel(notificationService);
    }

    public NotificationViewModel Notifications { get;}
}
