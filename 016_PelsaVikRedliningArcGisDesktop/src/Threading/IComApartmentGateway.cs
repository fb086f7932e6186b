/*
 * COM-visible dual interfaces for running work through a gateway: the caller hands an IComCallable
 * to the gateway's Call, and the gateway invokes its parameterless Call.
 */
using System.Runtime.InteropServices;

namespace PelsaVik.Redlining.ArcGisDesktop.Threading {
    [ComVisible(true)]
    [Guid("3A5B9008-92FC-4CA3-A4F1-A70F0AD6EFD5")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IComApartmentGateway {
        void Call(IComCallable callable);
    }

    [ComVisible(true)]
    [Guid("1D48DB9A-3F44-4323-81A7-AA76AD572FD4")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IComCallable {
        void Call();
    }
}
