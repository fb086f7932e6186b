/*
 * COM-visible login contract: report whether logged in, await an ensured login, and log out.
 */
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace PelsaVik.Redlining.ArcGisDesktop.Interfaces {
    [ComVisible(true)]
    [AutomationProxy(true)]
    [Guid("024F436D-F232-40F8-B090-8627B6FB33FB")]
    public interface ILoginManager {
        bool IsLoggedIn { get; }
        Task EnsureLoggedIn();
        void Logout();
    }
}
