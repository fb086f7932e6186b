// Stand-in for Caliburn.Micro's WPF platform part (not served): the window manager. It locates the
// view for a view model, binds the two, wraps a view that is not a window in one, activates the
// view model, asks it (IGuardClose) before the window closes and deactivates it once closed.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

namespace Caliburn.Micro
{
    /// <summary>
    /// The public interface also has ShowPopupAsync and a settings argument on each call; this stub
    /// has neither.
    /// </summary>
    public interface IWindowManager
    {
        Task<bool?> ShowDialogAsync(object rootModel, object context = null);

        Task ShowWindowAsync(object rootModel, object context = null);
    }

    public class WindowManager : IWindowManager
    {
        internal static readonly DependencyProperty IsDialogProperty = DependencyProperty.RegisterAttached(
            "IsDialog", typeof(bool), typeof(WindowManager), new PropertyMetadata(false));

        public virtual async Task<bool?> ShowDialogAsync(object rootModel, object context = null)
        {
            var window = await CreateWindowAsync(rootModel, true, context);
            return window.ShowDialog();
        }

        public virtual async Task ShowWindowAsync(object rootModel, object context = null)
        {
            var window = await CreateWindowAsync(rootModel, false, context);
            window.Show();
        }

        private static async Task<Window> CreateWindowAsync(object rootModel, bool isDialog, object context)
        {
            var view = ViewLocator.LocateForModel(rootModel, null, context);
            ViewModelBinder.Bind(rootModel, view, context);

            var window = view as Window;
            if (window == null)
            {
                window = new Window
                {
                    Content = view,
                    DataContext = rootModel,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                if (rootModel is IHaveDisplayName)
                    window.SetBinding(Window.TitleProperty, new Binding(nameof(IHaveDisplayName.DisplayName)) { Mode = BindingMode.OneWay });
            }

            window.SetValue(IsDialogProperty, isDialog);
            if (isDialog)
            {
                var owner = Application.Current?.MainWindow;
                if (owner != null && !ReferenceEquals(owner, window) && owner.IsVisible)
                    window.Owner = owner;
            }

            var closeApproved = false;
            window.Closing += async (sender, e) =>
            {
                if (closeApproved || !(rootModel is IGuardClose guard))
                    return;
                e.Cancel = true;
                var dialogResult = isDialog ? window.DialogResult : null;
                if (!await guard.CanCloseAsync())
                    return;
                closeApproved = true;
                // A window can't be closed from inside its Closing event, so it is closed after.
                window.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (dialogResult != null)
                        window.DialogResult = dialogResult;
                    else
                        window.Close();
                }));
            };
            window.Closed += async (sender, e) =>
            {
                if (rootModel is IDeactivate deactivate)
                    await deactivate.DeactivateAsync(true);
            };

            if (rootModel is IActivate activate)
                await activate.ActivateAsync();
            return window;
        }
    }
}
