/*
 * Turns a toolbar button into a show/hide toggle for the redline dockable pane in ArcMap. OnCreate
 * takes an ILoginManager from the IoC container and looks up the pane by the GUID of RedlinePane
 * through the application's IDockableWindowManager. Each click first awaits a login. It then shows
 * or hides the pane, and a one-time flag makes the very first click always show it. Checked is
 * read from the pane's live visibility, so the button's pressed state tracks the pane even when
 * the pane is closed some other way. Logging goes through Common.Logging rather than log4net.
 */
using System;
using System.Runtime.InteropServices;

using Caliburn.Micro;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.SystemUI;
using Common.Logging;
using PelsaVik.Redlining.ArcGisDesktop.Extensions;
using PelsaVik.Redlining.ArcGisDesktop.Interfaces;
using PelsaVik.Redlining.ArcGisDesktop.Properties;
using PelsaVik.Redlining.ArcGisDesktop.Views;
using PelsaVik.Services.Common.SDK.Exceptions;

namespace PelsaVik.Redlining.ArcGisDesktop.Commands
{
    /// <summary>
    /// A button used to display a window to view, edit, and/or delete redlines.
    /// </summary>
    [ComVisible(true)]
    [Guid("6F85AF09-B5E5-456E-85D7-3AE0ED11D835")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("NorteTo.ShowRedlinesCommand")]
    public sealed class ShowRedlinesCommand : BaseCommand
    {
        #region Private Fields

        /// <summary>
        /// Null when the hook is missing or is not an IApplication; SetupDockableWindow is then
        /// never called.
        /// </summary>
        private IApplication _application;
        private IDockableWindow _dockableWindow;

        private ILoginManager _login;

        /// <summary>
        /// False until the first click reaches the pane; while false, a click always shows the
        /// pane, even when it is already visible.
        /// </summary>
        private bool _firstTimeShowRedlines;
        private static readonly Common.Logging.ILog Log = Common.Logging.LogManager.GetLogger<ShowRedlinesCommand>();

        #endregion

        #region Com Registration Functions

        [ComRegisterFunction]
        [ComVisible(false)]
        static void RegisterFunction(Type registerType)
        {
            ArcGISCategoryRegistration(registerType);
        }

        [ComUnregisterFunction]
        [ComVisible(false)]
        static void UnregisterFunction(Type registerType)
        {
            ArcGISCategoryUnregistration(registerType);
        }

        [ComVisible(false)]
        private static void ArcGISCategoryRegistration(Type registerType)
        {
            // Guid.ToString() without a format gives the hyphenated form, so adding braces yields
            // the same key string as the "B" format used by the sign-in commands.
            MxCommands.Register(@"HKEY_CLASSES_ROOT\CLSID\{" + registerType.GUID + "}");
        }

        [ComVisible(false)]
        private static void ArcGISCategoryUnregistration(Type registerType)
        {
            MxCommands.Unregister(@"HKEY_CLASSES_ROOT\CLSID\{" + registerType.GUID + "}");
        }

        #endregion

        #region Constructor

        public ShowRedlinesCommand()
        {
            /* required AO properties */
            m_category = Resources.ArcFMMobile;  // localizable text
            m_caption = Resources.ArcFMRedlineViewerCaption;  // localizable text 
            m_toolTip = Resources.ListOfRedlines;  // localizable text 
            m_name = "ShowRedlinesCommand";   // unique id, non-localizable (e.g. "MyCategory_MyCommand")
            m_bitmap = Resources.ShowRedlinesIcon;
        }

        #endregion

        #region Public Methods

        ///<summary>Called when the command is created.</summary>
        public override void OnCreate(object hook)
        {
            // Resolved by type with a null key; this comes before any check on the hook, so it
            // runs even when no application is present.
            _login = (ILoginManager)IoC.GetInstance(typeof (ILoginManager), null);
            if (hook != null)
            {
                _application = hook as IApplication;
            }

            //Disable if it is not ArcMap
            if (_application != null)
            {
                SetupDockableWindow();
                // m_enabled stays false when the pane cannot be found by its GUID.
                m_enabled = _dockableWindow != null;
            }
            else
            {
                m_enabled = false;
            }
        }

        /// <summary>
        /// Occurs when this command is clicked
        /// </summary>
        public override async void OnClick()
        {
            // Login is ensured before toggling. After a cancelled login the pane still toggles.
            // Any other failure is logged and leaves the pane unchanged.
            try
            {
                // Throws LoginCancelledException when the user dismisses the login; that case
                // falls through to the toggle below.
                await _login.EnsureLoggedIn();
            }
            catch (LoginCancelledException)
            {
                Log.Info("ArcFM signin cancelled");
            }
            catch (Exception ex)
            {
                Log.Error("ArcFM signin failed", ex);
                // Any other login failure stops here, so the pane is neither shown nor hidden.
                return;
            }

            if (_dockableWindow != null)
            {
                // Toggle showing/hiding the window
                if (_dockableWindow.IsVisible() && _firstTimeShowRedlines)
                {
                    // Close the window
                    _dockableWindow.Show(false);
                }
                else
                {
                    // Show the window
                    _dockableWindow.Show(true);
                }

                // Example: the pane is already open at startup. The first click shows it again and
                // sets this flag. The second click finds it visible with the flag set, so it hides
                // the pane.
                _firstTimeShowRedlines = true;

                //Checked if the dockable window is visible
                m_checked = _dockableWindow.IsVisible();
            }
        }

        /// <summary>
        /// Recomputed on every query, so it does not depend on the m_checked value stored in
        /// OnClick.
        /// </summary>
        public override bool Checked => _dockableWindow != null && _dockableWindow.IsVisible();

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns true whatever OnCreate stored in m_enabled; clicks with no pane only perform the
        /// login.
        /// </summary>
        public override bool Enabled => true;

        /// <summary>
        /// Only looks the pane up once; a pane already found is kept.
        /// </summary>
        private void SetupDockableWindow()
        {
            //Get the dockable window
            if (_dockableWindow == null)
            {
                var dockWinMgr = _application as IDockableWindowManager;
                if (dockWinMgr != null)
                {
                    UID dockWinID = new UIDClass();
                    // The pane is found by the COM GUID of the RedlinePane type, formatted by
                    // ToEsriString, so that type's GUID must match the one its dockable window is
                    // registered under.
                    dockWinID.Value = typeof(RedlinePane).GuidForType().ToEsriString();
                    _dockableWindow = dockWinMgr.GetDockableWindow(dockWinID);
                }
            }
        }

        #endregion
    }
}
