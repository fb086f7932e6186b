// Stand-in for Caliburn.Micro's WPF platform part (not served): the platform provider the
// bootstrapper installs. It runs work on the WPF dispatcher, calls a view model's OnViewLoaded
// when its view first loads, and closes a screen by asking its conductor to close it, else by
// closing the window that holds its view (with the dialog result for a dialog).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    internal class XamlPlatformProvider : IPlatformProvider
    {
        private readonly Dispatcher _dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;

        public bool InDesignMode => false;

        public bool PropertyChangeNotificationsOnUIThread => true;

        public void BeginOnUIThread(Action action) => _dispatcher.BeginInvoke(action);

        public Task OnUIThreadAsync(Func<Task> action)
        {
            return _dispatcher.CheckAccess() ? action() : _dispatcher.InvokeAsync(action).Task.Unwrap();
        }

        public void OnUIThread(Action action)
        {
            if (_dispatcher.CheckAccess())
                action();
            else
                _dispatcher.Invoke(action);
        }

        public object GetFirstNonGeneratedView(object view) => view;

        public void ExecuteOnFirstLoad(object view, Action<object> handler)
        {
            if (!(view is FrameworkElement element))
                return;
            if (element.IsLoaded)
            {
                handler(element);
                return;
            }
            RoutedEventHandler loaded = null;
            loaded = (sender, e) =>
            {
                element.Loaded -= loaded;
                handler(element);
            };
            element.Loaded += loaded;
        }

        public void ExecuteOnLayoutUpdated(object view, Action<object> handler)
        {
            if (!(view is FrameworkElement element))
                return;
            EventHandler updated = null;
            updated = (sender, e) =>
            {
                element.LayoutUpdated -= updated;
                handler(element);
            };
            element.LayoutUpdated += updated;
        }

        public Func<CancellationToken, Task> GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult)
        {
            if (viewModel is IChild child && child.Parent is IConductor conductor)
                return token => conductor.DeactivateItemAsync(viewModel, true, token);

            var window = views.OfType<DependencyObject>().Select(v => v as Window ?? Window.GetWindow(v)).FirstOrDefault(w => w != null);
            return token =>
            {
                if (window != null)
                {
                    if (dialogResult != null && (bool)window.GetValue(WindowManager.IsDialogProperty))
                        window.DialogResult = dialogResult;
                    else
                        window.Close();
                }
                return Task.CompletedTask;
            };
        }
    }
}
