/*
 * Exports the restart service as IRestarter. It passes the app update and notification services
 * unchanged to SquirrelRestarter, which supplies all of its behaviour.
 */
using System.ComponentModel.Composition;
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Desktop.Common.Interfaces;
using PelsaVik.Desktop.Update;

namespace PelsaVik.ArcFMSolutionCenter.Services.Implementation
{
    [Export(typeof(IRestarter))]
    public class Restarter : SquirrelRestarter
    {
        [ImportingConstructor]
        public Restarter(IAppUpdate appupdate, INotificationService service) : base(appupdate, service)
        {
            
        }
    }
}
