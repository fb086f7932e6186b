using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Caliburn.Micro;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Framework;
using PelsaVik.Redlining.ArcGisDesktop.Properties;
using PelsaVik.Redlining.ArcGisDesktop.ViewModels;

namespace PelsaVik.Redlining.ArcGisDesktop.Views
{
    /// <summary>
    /// The dockable redline pane: ArcMap creates it by its CLSID (ShowRedlinesCommand asks for it)
    /// and docks the window whose handle it gives, a host of the WPF ShowRedlinesView bound to the
    /// shared ShowRedlinesViewModel.
    /// </summary>
    [ComVisible(true)]
    [Guid("A7E2B76C-F959-4EE6-96AC-F4E3D43282E8")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("NorteTo.RedlinePane")]
    public class RedlinePane : IDockableWindowDef
    {
        private ElementHost _host;

        [ComRegisterFunction, ComVisible(false)]
        public static void RegisterFunction(Type registerType)
        {
            MxDockableWindows.Register(@"HKEY_CLASSES_ROOT\CLSID\" + registerType.GUID.ToString("B"));
        }

        [ComUnregisterFunction, ComVisible(false)]
        public static void UnregisterFunction(Type registerType)
        {
            MxDockableWindows.Unregister(@"HKEY_CLASSES_ROOT\CLSID\" + registerType.GUID.ToString("B"));
        }

        public string Name => "RedlinePane";

        public string Caption => Resources.ArcFMRedlineViewerCaption;

        public int ChildHWND => _host.Handle.ToInt32();

        /// <summary>
        /// The hook is the application; the view model takes it from the container.
        /// </summary>
        public void OnCreate(object hook)
        {
            var viewModel = IoC.Get<ShowRedlinesViewModel>();
            var view = ViewLocator.LocateForModel(viewModel, null, null);
            ViewModelBinder.Bind(viewModel, view, null);
            _host = new ElementHost { Dock = DockStyle.Fill, Child = view };
        }

        public void OnDestroy()
        {
            _host?.Dispose();
            _host = null;
        }
    }
}
