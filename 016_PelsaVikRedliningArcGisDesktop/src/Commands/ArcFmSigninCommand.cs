/*
 * Drives an ArcMap sign-in button whose look follows the shared AuthManagerAdapter taken from the
 * Caliburn.Micro IoC container. OnCreate subscribes to the adapter's LoggedIn and LoggedOut
 * events. Clicking starts an asynchronous login, and the LoggedIn handler then downloads the
 * user's picture, shrinks it to a 16x16 icon, and writes the user name and tenant alias into the
 * tooltip and status message. Both handlers finish by asking ArcMap to redraw this button, because
 * the framework does not see changes to the m_ fields by itself. Enabled reads the adapter on
 * every query, so the button greys out once a user is signed in.
 */
using System;
using System.Reflection;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows;
using Auth0.AuthenticationApi.Models;
using Caliburn.Micro;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.SystemUI;
using log4net;
using PelsaVik.Redlining.ArcGisDesktop.Authentication;
using PelsaVik.Redlining.ArcGisDesktop.Extensions;
using PelsaVik.Redlining.ArcGisDesktop.Properties;
using PelsaVik.Services.Common.SDK.Exceptions;
using drawing = System.Drawing;
using drawing2D = System.Drawing.Drawing2D;
using drawingImaging = System.Drawing.Imaging;

namespace PelsaVik.Redlining.ArcGisDesktop.Commands
{
    /// <summary>
    /// A button used to sign in to ArcFM.
    /// </summary>
    [ComVisible(true)]
    [AutomationProxy(true)]
    [Guid("CAE244D2-32AB-4B83-B395-3F3C7B9EF15C")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("NorteTo.ArcFmSigninCommand")]
    public class ArcFmSigninCommand : BaseCommand
    {
        /// <summary>
        /// Set in OnCreate from the hook and used only by RefreshUi to reach the document's command
        /// bars.
        /// </summary>
        private IApplication _app;
        /// <summary>
        /// Null until OnCreate runs, which keeps Enabled false before the command is hooked.
        /// </summary>
        private AuthManagerAdapter _authManager;

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// Registration hooks called by regasm, which record the class's GUID key in braces ("B"
        /// format) under the ArcMap commands category.
        /// </summary>
        [ComRegisterFunction, ComVisible(false)]
        public static void RegisterFunction(Type registerType)
        {
            MxCommands.Register(@"HKEY_CLASSES_ROOT\CLSID\" + registerType.GUID.ToString("B"));
        }

        [ComUnregisterFunction, ComVisible(false)]
        public static void UnregisterFunction(Type registerType)
        {
            MxCommands.Unregister(@"HKEY_CLASSES_ROOT\CLSID\" + registerType.GUID.ToString("B"));
        }

        public ArcFmSigninCommand()
        {
            /* Initialize default values. */
            m_name = "ArcFmSignin";
            m_caption = "ArcFM sign in";
            m_category = "ArcFM XI";
            m_toolTip = @"Not signed in";
            
            m_checked = false;
            m_message = "";
            
            m_bitmap = Resources.SignedOutUser;
        }

        #region Overridden Class Methods

        /// <summary>
        /// Requires the adapter to exist, a user agent that is installed or can be installed, and
        /// no active login; any one failing greys out the button.
        /// </summary>
        public override bool Enabled => _authManager != null
                                        && (_authManager.UserAgentInstalled || _authManager.ShouldTryToInstallUserAgent())
                                        && !_authManager.IsLoggedIn;

        ///<summary>
        /// This is called when an application hooks the command.
        /// </summary>
        /// <param name="hook">The hook object contains the appliation that the command is being hooked into.  
        /// At ArcGIS version 9.0 this was always a reference to a AppRef object. 
        /// At ArcGIS version 9.1 this can be an AppRef, MapControl or a PageLayoutControl</param>
        public override void OnCreate(object hook)
        {
            // A direct cast, so a hook that is not an IApplication throws here instead of leaving
            // _app null.
            _app = (IApplication)hook;

            /* Get the authentication manager. */
            _authManager = IoC.Get<AuthManagerAdapter>();
            // The handlers run on whatever thread the adapter raises its events on, and they
            // update the button's UI state.
            _authManager.LoggedIn += AuthManager_LoggedIn;
            _authManager.LoggedOut += AuthManager_LoggedOut;
        }

        /// <summary>
        /// async void, so an exception rethrown after the await would reach the UI synchronization
        /// context, not the caller. A failed or cancelled login is only logged.
        /// </summary>
        public override async void OnClick()
        {
            try
            {
                Log.Info("User initiated login");
                // Returns once the adapter reports a login; the button itself changes later, in
                // AuthManager_LoggedIn.
                await _authManager.EnsureLoggedIn();
            }
            catch(LoginCancelledException)
            {
                /* Ignore */
                Log.Info("ArcFM signin cancelled");
            }
            catch (Exception ex)
            {
                Log.Error("ArcFM signin failed", ex);
            }
        }

        private void AuthManager_LoggedIn(object sender, UserEventArgs e)
        {
            Log.Debug("Handle AuthManager::LoggedIn event");

            try
            {
                // LoggedInUser is read from the adapter, not from the event arguments, which are
                // unused.
                UserInfo userInfo = _authManager.LoggedInUser.Auth0User;
                Log.Info(string.Format("Signed in as {0}", userInfo.UserId));

                Uri pictureUri = new Uri(userInfo.Picture);
                // Can return null when the download yields no stream; the null bitmap is then
                // passed on to UpdateBitmap.
                drawing.Bitmap pictureData = DownloadBitmap(pictureUri);

                /* Show the photo on the sign in button. */
                UpdateBitmap(pictureData);

                /* Change tool tip to show the name of the logged in user. */
                string name = userInfo.FullName;
                // Tooltip and message live in BaseCommand fields, which ArcMap reads again only
                // after RefreshUi.
                m_toolTip = $@"{name} is signed in";
                m_message = $"Organization: {_authManager.LoggedInUser.TenantInfo.TenantAlias}";

                /* Show user and organization on tool bar button. */
                RefreshUi();
            }
            catch (Exception exception)
            {
                // Shows the message, then rethrows so the exception reaches the code that raised
                // LoggedIn.
                MessageBox.Show(exception.Message);
                Log.Error("Failed to retrieve user profile");

                throw;
            }
        }

        private void AuthManager_LoggedOut(object sender, EventArgs e)
        {
            Log.Debug("Handle AuthManager::LoggedOut event");
            // Puts back the same icon, tooltip and empty message that the constructor set.
            UpdateBitmap(Resources.SignedOutUser);
            m_toolTip = @"Not signed in";
            m_message = string.Empty;
            RefreshUi();
        }

        private drawing.Bitmap DownloadBitmap(Uri pictureUrl)
        {
            var wc = new WebClient();
            // GDI+ needs the source stream open for the whole life of a Bitmap built from it, so
            // the resize runs inside this using block and only the independent resized copy is
            // returned.
            using (var stream = wc.OpenRead(pictureUrl))
            {
                if (stream != null)
                {
                    var bmp = new drawing.Bitmap(stream);
                    var resized = ResizeImage(bmp, 16, 16);
                    // The full-size picture is disposed right away; only the 16x16 copy is kept.
                    bmp.Dispose();

                    return resized;
                }
            }

            return null;
        }

        /// <summary>
        /// Stretches to exactly width by height without keeping the aspect ratio: a 64x32 picture
        /// becomes 16x16, squashing it horizontally.
        /// </summary>
        private static drawing.Bitmap ResizeImage(drawing.Image image, int width, int height)
        {
            var destRect = new drawing.Rectangle(0, 0, width, height);
            var destImage = new drawing.Bitmap(width, height);

            // Copies the source DPI so the new bitmap keeps the source's resolution metadata.
            destImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            using (var graphics = drawing.Graphics.FromImage(destImage))
            {
                // SourceCopy writes pixels, alpha included, instead of blending them over the
                // blank target.
                graphics.CompositingMode = drawing2D.CompositingMode.SourceCopy;
                graphics.CompositingQuality = drawing2D.CompositingQuality.HighQuality;
                graphics.InterpolationMode = drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = drawing2D.SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = drawing2D.PixelOffsetMode.HighQuality;

                using (var wrapMode = new drawingImaging.ImageAttributes())
                {
                    // TileFlipXY mirrors the image at its edges during sampling, which stops
                    // bicubic interpolation from pulling in transparent pixels and leaving a faint
                    // border.
                    wrapMode.SetWrapMode(drawing2D.WrapMode.TileFlipXY);
                    graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height, drawing.GraphicsUnit.Pixel, wrapMode);
                }   
            }

            return destImage;
        }

        private void RefreshUi()
        {
            /* Grab the button based on its CmdIDString. */
            UID cmdId = new UIDClass();
            // The command is found by the string TypeExtensions.ProgIdForType returns for the
            // runtime type; both Find flags are false.
            cmdId.Value = TypeExtensions.ProgIdForType(GetType());
            var command = _app.Document.CommandBars.Find(cmdId, false, false);

            command.Refresh();
        }

        #endregion Overridden Class Methods
    }
}
