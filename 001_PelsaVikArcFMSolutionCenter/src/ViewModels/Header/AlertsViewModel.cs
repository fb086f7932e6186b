/*
 * Ties the notification service's requested visibility to the web view, and exposes an
 * AlertHeaderViewModel built on the same service. A show request hides the web view until the
 * matching hide request. The link between them is a TaskCompletionSource: it is created on each
 * show and completed on the next hide.
 */
using Caliburn.Micro;
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Desktop.Common.Composition;
using PelsaVik.Desktop.Common.Interfaces;
using PelsaVik.Desktop.Common.ViewModels.Notifications;
using PelsaVik.Desktop.JsonEditor.Services;
using System;
using System.ComponentModel.Composition;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels.Header
{
    [Export(typeof(IRightHeaderItem)), Name("AlertsViewModel"), Order(After="", Before="UserStatusViewModel"), Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class AlertsViewModel : PropertyChangedBase, IRightHeaderItem
    {
        public bool IsEnabled { get; set; } = true;
        private TaskCompletionSource<bool> _tcs;

        [ImportingConstructor]
        public AlertsViewModel(INotificationService notificationService, IWebViewVisibilityManager webViewVisibilityManager)
        {
            // The returned subscription is not stored, so nothing in this class detaches the
            // handler.
            Observable.FromEventPattern<EventHandler<VisibilityEventArgs>, VisibilityEventArgs>(
                h => notificationService.RequestedVisibilityChanged += h,
                h => notificationService.RequestedVisibilityChanged -= h
            ).Subscribe(h =>
            {
                if (h.EventArgs.Show)
                {
                    // A new source per show request; HideWhile keeps the web view hidden until
                    // this task completes.
                    _tcs = new TaskCompletionSource<bool>();
                    webViewVisibilityManager.HideWhile(_tcs.Task);
                } else
                {
                    // Completes whichever source the latest show created, which ends that
                    // HideWhile and lets the web view reappear.
                    _tcs.SetResult(true);
                }
            });

            Alerts = new AlertHeaderViewModel(notificationService);
        }

        public AlertHeaderViewModel Alerts { get; }
    }
}
