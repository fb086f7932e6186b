/*
 * Shared MEF notification service that holds messages back until the application reports it is
 * ready, then replays them through the base class's toast handling. While the ready flag is false,
 * both AddMessage overloads only queue a tuple. When ApplicationIsReady fires, the flag is set and
 * each queued tuple goes to the overload that matches whether it carried a toast. After the base
 * class handles a message, the message is logged through Serilog. Errors are also sent to
 * Application Insights, with the originating assembly found by walking the call stack.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using System.Diagnostics;
using Microsoft.ApplicationInsights.DataContracts;
using Serilog;
using PelsaVik.ArcFMSolutionCenter.Contracts;
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Desktop.Common.Interfaces;
using PelsaVik.Desktop.Common.Services;
using PelsaVik.Desktop.Common.Services.Implementation;
using PelsaVik.Desktop.Common.ViewModels.Notifications;
using IoC = Caliburn.Micro.IoC;

namespace PelsaVik.ArcFMSolutionCenter.Services.Implementation;

[Export(typeof(INotificationService))]
[PartCreationPolicy(CreationPolicy.Shared)]
public class NotificationService : NotificationServiceBase
{
    /// <summary>
    /// Set once by the ready event and never cleared; while it is false, AddMessage only queues.
    /// </summary>
    private bool _applicationIsReady;

    /// <summary>
    /// Holds messages received before readiness. The bool overload stores a null toast, and the
    /// toast overload always stores showToast as true, so the replay tells them apart by the toast
    /// field.
    /// </summary>
    private readonly ConcurrentQueue<(INotificationMessage message, bool showToast, IToast toast)> _pendingMessages = new();

    [ImportingConstructor]
    public NotificationService(IToastService toastService, IApplicationReady applicationReady) : base(toastService)
    {
        applicationReady.ApplicationIsReady += ApplicationReady_ApplicationIsReady;
    }

    private void ApplicationReady_ApplicationIsReady(object sender, EventArgs e)
    {
        // The flag is set before the replay, so the AddMessage calls below go straight to the base
        // class instead of queuing the same messages again.
        _applicationIsReady = true;

        // Enumerating a ConcurrentQueue walks a snapshot in enqueue order, so messages replay in
        // the order they arrived.
        foreach (var pendingMessage in _pendingMessages)
        {
            if (pendingMessage.toast is not null)
            {
                AddMessage(pendingMessage.message, pendingMessage.toast);
            }
            else
            {
                AddMessage(pendingMessage.message, pendingMessage.showToast);
            }
        }
    }

    public override void AddMessage(INotificationMessage message, bool showToast = true)
    {
        if (!_applicationIsReady)
        {
            _pendingMessages.Enqueue((message, showToast, null));
            return;
        }

        base.AddMessage(message, showToast);

        LogAndAddTelemetry(message);
    }

    public override void AddMessage(INotificationMessage message, IToast toast)
    {
        if (!_applicationIsReady)
        {
            _pendingMessages.Enqueue((message, true, toast));
            return;
        }

        base.AddMessage(message, toast);

        LogAndAddTelemetry(message);
    }

    private void LogAndAddTelemetry(INotificationMessage message)
    {
        // Three branches. Error view models become exception telemetry, other errors become an
        // Alert_Notification event, and non-errors are only logged at Information level.
        if (message.NotificationType == NotificationType.Error)
        {
            if (message is ErrorNotificationViewModel notification)
            {
                var exceptionTelemetry = new ExceptionTelemetry(notification.Exception)
                {
                    HandledAt = ExceptionHandledAt.UserCode,
                    SeverityLevel = SeverityLevel.Error,
                };

                exceptionTelemetry.Properties.Add("ErrorMessageTitle", notification.ErrorMessageTitle);

                // The trace is captured here, so its first frames are this type's own methods;
                // WalkStackTrace skips them by declaring type.
                exceptionTelemetry.Properties.Add("CallingAssembly", WalkStackTrace(new StackTrace()));

                // The null-conditional chain records null when there is no solution center view,
                // no active item or no header.
                exceptionTelemetry.Properties.Add("ActivePlugin", IoC.Get<ISolutionCenterView>()?.ActiveItem?.Header?.Text);

                Bootstrapper.Client.TrackException(exceptionTelemetry);

                Log.Error(notification.Exception, notification.Message);
            }
            else
            {
                var eventTelemetry = new EventTelemetry("Alert_Notification");

                eventTelemetry.Properties.Add("Message", message.Message);

                Bootstrapper.Client.TrackEvent(eventTelemetry);

                Log.Error(message.Message);
            }
        }
        else
        {
            Log.Information(message.Message);
        }
    }

    /// <summary>
    /// Walk the stack trace to get the first non-shared assembly
    /// </summary>
#pragma warning disable CA1822 // Mark members as static
    private string WalkStackTrace(StackTrace stackTrace)
#pragma warning restore CA1822 // Mark members as static
    {
        // Starting at 1 skips frame 0. Example: the frames are LogAndAddTelemetry, AddMessage, a
        // base method in a PelsaVik.Desktop.Common assembly, then a plugin method. The first two
        // belong to this type and the third is shared, so the plugin's assembly name is returned.
        for (var i = 1; i < stackTrace.FrameCount; i++)
        {
            var frame = stackTrace.GetFrame(i);
            var method = frame.GetMethod();
            // DeclaringType can be null, which gives a null name, and the frame is then skipped.
            var assemblyName = method.DeclaringType?.Assembly.GetName().Name;

            if (!string.IsNullOrWhiteSpace(assemblyName) &&
                method.DeclaringType != typeof(NotificationService) && // this service's own frames
                !assemblyName.StartsWith("PelsaVik.Desktop.Common") && // shared DLLs
                !assemblyName.StartsWith("System.") &&
                !assemblyName.StartsWith("mscorlib"))
            {
                return assemblyName;
            }
        }

        // Returned when every frame is filtered out.
        return "Unknown";
    }
}
