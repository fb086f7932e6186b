/*
 * Keeps per-user UI settings (icon scaling, theme and background image) in a local Akavache blob
 * cache and a remote key-value store, and publishes changes through observables. Reads answer from
 * the cache first and then compare with the server, in a fire-and-forget task for icon scaling and
 * the background image, or awaited for the theme. Icon scaling and theme writes go through
 * subjects whose constructor subscriptions save to the server. Background images are uploaded as
 * attachments, and their bytes and ETag are cached under tenant-and-user keys so later reads can
 * ask the server for the image only if it changed.
 */
using System.ComponentModel.Composition;
using System.IO;
using System.Net.Http.Headers;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Media.Imaging;
using Caliburn.Micro;
using Common.Logging;
using ILog = Common.Logging.ILog;
using LogManager = Common.Logging.LogManager;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.Client.Common;
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Desktop.Common.Composition;
using PelsaVik.Desktop.Common.Framework;
using PelsaVik.KvStorage.SDK;
using PelsaVik.KvStorage.SDK.BlobManagement;
using PelsaVik.KvStorage.SDK.Operations;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.SDK.Exceptions;
using PelsaVik.WindowsPresentation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using PelsaVik.Metrics.Application;
using Akavache;

namespace PelsaVik.ArcFMSolutionCenter.Services.Implementation
{
    [Export(typeof(ApplicationSettingsManager))]
    [Export(typeof(IModule))]
    [Name("ApplicationSettingsManager")]
    [Order("ServiceClients")]
    public class ApplicationSettingsManager : ModuleBase
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private readonly ArcFmServices _arcFm;
        private readonly IBlobCache _cache;
        private readonly IUserInfoProvider _userInfoProvider;
        private readonly INotificationService _notificationService;
        /// <summary>
        /// Built in the constructor as tenant id, user id and a suffix joined by colons, e.g.
        /// tenant "T1" and user "U7" give "T1:U7:BackgroundImageETag", so users sharing the cache
        /// do not overwrite each other.
        /// </summary>
        private readonly string _backgroundImageEtagCacheKey;
        private readonly string _backgroundImageCacheKey;
        /// <summary>
        /// Set calls push into these subjects. Subscribers to the matching public observables see
        /// every value, while the constructor subscriptions persist them.
        /// </summary>
        private readonly Subject<IconScalingValueArgs> _iconScalingSubject;
        private readonly Subject<ThemeValueArgs> _themeSubject;
        private readonly Subject<BackgroundImageChangedArgs> _backgroundImageSubject;
        public IObservable<IconScalingValueArgs> IconScalingChanged => _iconScalingSubject;

        public IObservable<ThemeValueArgs> ThemeChanged => _themeSubject;
        public IObservable<BackgroundImageChangedArgs> BackgroundImageChanged => _backgroundImageSubject;

        [ImportingConstructor]
        public ApplicationSettingsManager(ArcFmServices arcFm, IBlobCache cache, IUserInfoProvider userInfoProvider, INotificationService notificationService)
        {
            _arcFm = arcFm;
            _cache = cache;
            _userInfoProvider = userInfoProvider;
            _notificationService = notificationService;
            _iconScalingSubject = new Subject<IconScalingValueArgs>();
            _backgroundImageSubject = new Subject<BackgroundImageChangedArgs>();
            _themeSubject = new Subject<ThemeValueArgs>();
            // The user is read once here, so the keys stay fixed for this instance's lifetime.
            _backgroundImageEtagCacheKey = userInfoProvider.User.TenantId + ":" + userInfoProvider.User.UserId + ":BackgroundImageETag";
            _backgroundImageCacheKey = userInfoProvider.User.TenantId + ":" + userInfoProvider.User.UserId + ":BackgroundImage";
            
            // Throttle saves only the last value after two quiet seconds. Values 100, 110 and 120
            // sent within two seconds give one telemetry event and one save of 120. The lambda is
            // async void, so the try/catch is the only place a save failure is observed.
            _iconScalingSubject.Throttle(TimeSpan.FromSeconds(2)).Subscribe(async ar =>
            {
                try
                {
                    Bootstrapper.Client.TrackEvent("IconScaleChanged", metrics: new Dictionary<string, double>() { { "IconScale", ar.IconScaling } });
                    await _arcFm.KvStorageOperations(userInfoProvider.User.TenantId, notificationService).SetIconScaling(ar.IconScaling);
                }
                catch (Exception e)
                {
                    Log.Error("Failed to save IconScaling value", e);
                    var exceptionTelemetry = new Microsoft.ApplicationInsights.DataContracts.ExceptionTelemetry(e)
                    {
                        HandledAt = Microsoft.ApplicationInsights.DataContracts.ExceptionHandledAt.UserCode,
                        SeverityLevel = Microsoft.ApplicationInsights.DataContracts.SeverityLevel.Error,
                    };
                    exceptionTelemetry.Properties["Message"] = "Failed to save IconScaling value";
                    Bootstrapper.Client.TrackException(exceptionTelemetry);
                }
            });

            // Unlike icon scaling, there is no throttle, so every SetTheme call triggers its own
            // save.
            _themeSubject.Subscribe(async ar =>
            {
                try
                {
                    await _arcFm.KvStorageOperations(userInfoProvider.User.TenantId, notificationService).SetTheme(ar.Theme);
                }
                catch (Exception e)
                {
                    Log.Error("Failed to save theme value", e);
                    var exceptionTelemetry = new Microsoft.ApplicationInsights.DataContracts.ExceptionTelemetry(e)
                    {
                        HandledAt = Microsoft.ApplicationInsights.DataContracts.ExceptionHandledAt.UserCode,
                        SeverityLevel = Microsoft.ApplicationInsights.DataContracts.SeverityLevel.Error,
                    };
                    exceptionTelemetry.Properties["Message"] = "Failed to save theme value";
                    Bootstrapper.Client.TrackException(exceptionTelemetry);
                }
            });
        }

        public async Task<int> GetIconScalingAsync()
        {
            // Falls back to 100 and stores it when the cache has no "IconScaling" entry.
            var scaling = await _cache.GetOrCreateObject("IconScaling", () => 100);

            // The caller gets the cached value without waiting. If the server value differs, the
            // cache is updated and SetIconScaling emits it on IconScalingChanged, which after the
            // throttle also writes the same value back to the server. Failures in this task are
            // not caught.
            _ = Task.Run(async () =>
            {
                var actualValue = await _arcFm.KvStorageOperations(_userInfoProvider.User.TenantId, _notificationService).GetIconScalingAsync();
                if (actualValue != scaling)
                {
                    await _cache.InsertObject("IconScaling", actualValue);
                    SetIconScaling(actualValue);
                }
            });

            return scaling;
        }
        public async Task<Theme> GetThemeAsync()
        {
            // Falls back to ThemingManager.Light when nothing is cached.
            var theme = await _cache.GetOrCreateObject("Theme", () => ThemingManager.Light);

            var actualTheme = await _arcFm.KvStorageOperations(_userInfoProvider.User.TenantId, _notificationService).GetThemeAsync();
            // Only the cache is refreshed. The method still returns the earlier cached theme, so a
            // server change takes effect on the next call, and ThemeChanged is not raised.
            if (actualTheme != theme)
            {
                await _cache.InsertObject("Theme", actualTheme);
            }

            return theme;
        }

        public void SetIconScaling(int iconScaling)
        {
            _iconScalingSubject.OnNext(new IconScalingValueArgs(iconScaling));
        }

        public void SetTheme(Theme theme)
        {
            _themeSubject.OnNext(new ThemeValueArgs(theme));
        }

        public async Task RemoveBackgroundAsync()
        {
            // The remote key is deleted before the cache entries are invalidated. A null image is
            // then emitted so subscribers can clear the background.
            await _arcFm.KvStorage(_userInfoProvider.User.TenantId).My.DeleteKeyAsync("SolutionCenter/BackgroundImage");
            await _cache.Invalidate(_backgroundImageEtagCacheKey);
            await _cache.Invalidate(_backgroundImageCacheKey);

            _backgroundImageSubject.OnNext(new BackgroundImageChangedArgs(null));
        }

        public async Task ChangeBackgroundAsync(string uploadFilePath, IProgress<BlobTransferProgressChangedEventArgs> progress)
        {
            var fileInfo = new FileInfo(uploadFilePath);
            Bootstrapper.Client.TrackEvent("BackgroundChanged", metrics: new Dictionary<string, double>() { { "FileSize", fileInfo.Length } });

            // The bytes are read once and reused for the immediate preview and for the cache after
            // upload. The preview is emitted before the upload starts.
            var imageBytes = File.ReadAllBytes(uploadFilePath);
            _backgroundImageSubject.OnNext(new BackgroundImageChangedArgs(GetBitmapImage(imageBytes)));

            // The content type comes from the extension, e.g. "photo.png" gives "image/png". The
            // stream factory reopens the file for the upload rather than reusing imageBytes.
            var attachment = new AttachmentResource
            {
                AttachmentName = Path.GetFileNameWithoutExtension(uploadFilePath),
                AttachmentStreamFactory = () => File.OpenRead(uploadFilePath),
                ContentType = new MediaTypeHeaderValue("image/" + Path.GetExtension(uploadFilePath).TrimStart('.'))
            };
            var response = await _arcFm.KvStorage(_userInfoProvider.User.TenantId).My.PutAttachmentAsync("SolutionCenter/BackgroundImage", attachment, null, null, progress);

            // The ETag from the upload response is what GetBackgroundImageAsync later sends as
            // If-None-Match. The cache is written only after the upload succeeds.
            await _cache.InsertObject(_backgroundImageEtagCacheKey, response.Headers.ETag.ToString());
            await _cache.Insert(_backgroundImageCacheKey, imageBytes);
        }

        public async Task<BitmapImage> GetBackgroundImageAsync()
        {
            byte[] imageBytes;
            try
            {
                // Akavache throws KeyNotFoundException when either entry is missing, which routes
                // control to the catch block below for a full download.
                var etag = await _cache.GetObject<string>(_backgroundImageEtagCacheKey);
                imageBytes = await _cache.Get(_backgroundImageCacheKey);

                _ = Task.Run(async () =>
                {
                    DownloadStreamResponse response;
                    try
                    {
                        // A conditional download against the cached ETag. A 304 means the cached
                        // image is current, and a 404 means the server has none. Both end the task
                        // quietly, leaving the cache as it was.
                        response = await _arcFm.KvStorage(_userInfoProvider.User.TenantId).My.DownloadAttachmentAsync("SolutionCenter/BackgroundImage", () => new MemoryStream(), cfg => cfg.IfNoneMatch(etag), null, null);
                    }
                    catch (DetailedHttpRequestException e) when (e.StatusCode == HttpStatusCode.NotModified || e.StatusCode == HttpStatusCode.NotFound)
                    {
                        return;
                    }

                    await _cache.InsertObject(_backgroundImageEtagCacheKey, response.Headers.ETag.ToString());
                    // The factory above supplies a MemoryStream, which is what makes this cast and
                    // ToArray valid.
                    var updatedBytes = (response.Stream as MemoryStream).ToArray();
                    await _cache.Insert(_backgroundImageCacheKey, updatedBytes);
                    _backgroundImageSubject.OnNext(new BackgroundImageChangedArgs(GetBitmapImage(updatedBytes)));
                }).ContinueWith(t =>
                {
                    Log.Error("Failed to update background image in the background", t.Exception);
                    var exceptionTelemetry = new Microsoft.ApplicationInsights.DataContracts.ExceptionTelemetry(t.Exception)
                    {
                        HandledAt = Microsoft.ApplicationInsights.DataContracts.ExceptionHandledAt.UserCode,
                        SeverityLevel = Microsoft.ApplicationInsights.DataContracts.SeverityLevel.Error,
                    };
                    exceptionTelemetry.Properties["Message"] = "Failed to update background image in the background";
                    Bootstrapper.Client.TrackException(exceptionTelemetry);
                }, TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (KeyNotFoundException)
            {
                // With no cached copy, the download is awaited without a condition, so any failure
                // here, including no image on the server, propagates to the caller.
                var response = await _arcFm.KvStorage(_userInfoProvider.User.TenantId).My.DownloadAttachmentAsync("SolutionCenter/BackgroundImage", () => new MemoryStream(), null, null, null);
                await _cache.InsertObject(_backgroundImageEtagCacheKey, response.Headers.ETag.ToString());
                imageBytes = (response.Stream as MemoryStream).ToArray();
                await _cache.Insert(_backgroundImageCacheKey, imageBytes);
            }

            return GetBitmapImage(imageBytes);
        }

        private static BitmapImage GetBitmapImage(byte[] imageBytes)
        {

            BitmapImage img = null;
            // The bitmap is built on the UI thread. The returned value relies on OnUIThread having
            // run the lambda before it returns. With OnLoad, EndInit reads the whole stream, and
            // Freeze makes the image usable from other threads.
            Execute.OnUIThread(() =>
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = new MemoryStream(imageBytes);
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                image.Freeze();
                img = image;
            });

            return img;
        }
    }
}
