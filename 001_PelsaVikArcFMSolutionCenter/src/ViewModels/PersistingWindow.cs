/*
 * Saves a screen's window size, position and state in an Akavache blob cache on close, along with
 * the monitor layout at that time, and restores them when the view loads. ReadWindowStateFromCache
 * must finish before the view loads, because OnViewLoaded reads the display list it fills. On
 * load, the saved geometry is used only if the monitor layout still matches; otherwise the window
 * opens maximized. The layout seen at load is what CanCloseAsync writes back with the window
 * geometry.
 */
using Akavache;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels
{
    public abstract class PersistingWindow : Screen
    {
        private readonly IBlobCache _blobCache;
        private readonly string _windowLocationKey;
        private readonly string _displayInfoKey;
        private WindowLocation _windowLocation;
        private ICollection<DisplayInfo> _displayInfos;

        /// <summary>
        /// Both keys belong to the derived window, so each window type can keep its own cached
        /// entries.
        /// </summary>
        protected PersistingWindow(IBlobCache blobCache, string windowLocationKey, string displayInfoKey)
        {
            _blobCache = blobCache;
            _windowLocationKey = windowLocationKey;
            _displayInfoKey = displayInfoKey;
        }

        public async Task ReadWindowStateFromCache()
        {
            // The null factory makes a missing key come back as null, which counts as having no
            // saved state.
            var windowLocation = await _blobCache.GetOrCreateObject<WindowLocation>(_windowLocationKey, () => null);
            var displayInfos = await _blobCache.GetOrCreateObject<ICollection<DisplayInfo>>(_displayInfoKey, () => null);
            if (windowLocation != null)
            {
                _windowLocation = windowLocation;
            }

            if (displayInfos != null)
            {
                _displayInfos = displayInfos;
            }
            else
            {
                // With no saved layout the list is empty, so the count check in OnViewLoaded fails
                // and the window opens maximized.
                _displayInfos = new List<DisplayInfo>();
            }
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            var currScreens = System.Windows.Forms.Screen.AllScreens;
            var currPrimScreens = currScreens.FirstOrDefault(d => d.Primary == true);
            var prevPrimScreen = _displayInfos.FirstOrDefault(d => d.Primary == true);
            var window = view as Window;
            // The layout must match exactly: same primary device name, same primary width and
            // height, same monitor count. For example, if the window was saved with two monitors
            // and only one is connected now, 1 != 2 and the window is maximized.
            if (_windowLocation != null && window != null && currPrimScreens.DeviceName == prevPrimScreen?.Name
                && currPrimScreens.Bounds.Size.Height == prevPrimScreen?.Height && currPrimScreens.Bounds.Size.Width == prevPrimScreen?.Width
                && currScreens.Length == _displayInfos?.Count)
            {
                // The local WindowState value is cleared before the geometry is set, and the saved
                // state is applied last.
                window.ClearValue(Window.WindowStateProperty);
                window.Height = _windowLocation.Height;
                window.Width = _windowLocation.Width;
                window.Top = _windowLocation.Top;
                window.Left = _windowLocation.Left;
                window.WindowState = _windowLocation.WindowState;
            }
            else
            {
                window.WindowState = WindowState.Maximized;
            }

            // Snapshots the current monitors; this list, not the one read from the cache, is what
            // gets saved on close.
            _displayInfos = currScreens.Select(d => new DisplayInfo() { Height = d.Bounds.Size.Height, Width = d.Bounds.Size.Width, Name = d.DeviceName, Primary = d.Primary }).ToList();
        }

        public override Task<bool> CanCloseAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            // The state is written before the base close check runs, whatever that check returns.
            WriteWindowStateToCache();
            return base.CanCloseAsync(cancellationToken);
        }

        private void WriteWindowStateToCache()
        {
            var window = GetView() as Window;
            // Takes the window's current Height, Width, Top, Left and WindowState at close time.
            _blobCache.InsertObject(_windowLocationKey, new WindowLocation() { Height = window.Height, Width = window.Width, Top = window.Top, Left = window.Left, WindowState = window.WindowState });
            _blobCache.InsertObject(_displayInfoKey, _displayInfos);
        }
    }

    /// <summary>
    /// The saved window geometry that OnViewLoaded applies to the window's Height, Width, Top, Left
    /// and WindowState.
    /// </summary>
    public class WindowLocation
    {
        public double Height { get; set; }

        public double Width { get; set; }

        public double Top { get; set; }

        public double Left { get; set; }

        public WindowState WindowState { get; set; }
    }

    /// <summary>
    /// One monitor's device name, pixel bounds and primary flag, compared against
    /// System.Windows.Forms screens to decide whether the saved geometry still applies.
    /// </summary>
    public class DisplayInfo
    {
        public string Name { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
        public bool Primary { get; set; }
    }
}
