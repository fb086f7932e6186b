/*
 * Drives an ArcMap sign-out button that shares the login state of the AuthManagerAdapter from the
 * IoC container, used here through its ILoginManager interface. Enabled follows IsLoggedIn, so
 * this button is usable exactly while the sign-in button is not. Clicking calls Logout
 * synchronously; the sign-in command then resets its own icon and tooltip through its LoggedOut
 * handler.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using Caliburn.Micro;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using log4net;
using PelsaVik.Redlining.ArcGisDesktop.Authentication;
using PelsaVik.Redlining.ArcGisDesktop.Interfaces;

namespace PelsaVik.Redlining.ArcGisDesktop.Commands
{
    /// <summary>
    /// A button used to sign out of ArcFM.
    /// </summary>
    [ComVisible(true)]
    [AutomationProxy(true)]
    [Guid("C24A6054-30BE-4F0A-9A09-0D37F7ADE6FB")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("NorteTo.ArcFmSignoutCommand")]
    public class ArcFmSignoutCommand : BaseCommand
    {
        private ILoginManager _authManager;
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ArcFmSignoutCommand()
        {
            /* Initialize default values. */
            m_name = "ArcFmSignout";
            m_caption = "Sign out";
            m_category = "ArcFM XI";
            m_toolTip = @"ArcFM Sign out";

            m_checked = false;
            m_message = "";
            // No icon, so ArcMap shows the caption text instead.
            m_bitmap = null;
        }

        #region Overridden Class Methods

        [ComRegisterFunction, ComVisible(false)]
        public static void RegisterFunction(Type registerType)
        {
            // Same registry key shape as the sign-in command: the class GUID in braces under the
            // ArcMap commands category.
            MxCommands.Register(@"HKEY_CLASSES_ROOT\CLSID\" + registerType.GUID.ToString("B"));
        }

        [ComUnregisterFunction, ComVisible(false)]
        public static void UnregisterFunction(Type registerType)
        {
            MxCommands.Unregister(@"HKEY_CLASSES_ROOT\CLSID\" + registerType.GUID.ToString("B"));
        }

        public override void OnCreate(object hook)
        {
            // Unlike the sign-in command, this one keeps no application reference and subscribes
            // to no events; it only polls IsLoggedIn.
            _authManager = IoC.Get<AuthManagerAdapter>();
        }

        public override bool Enabled => _authManager != null && _authManager.IsLoggedIn;

        public override void OnClick()
        {
            try
            {
                Log.Info("User initiated logout");
                // Runs on the UI thread and blocks it until Logout returns.
                _authManager.Logout();
            }
            catch (Exception exception)
            {
                Log.Error("Failed to sign out", exception);
                MessageBox.Show(exception.Message);
                // The failure is logged and shown, then rethrown to the framework that invoked
                // OnClick.
                throw;
            }
        }

        #endregion Overridden Class Methods
    }
}
