using System;
using System.Threading;
using System.Windows.Threading;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.SystemUI;
using PelsaVik.Redlining.ArcGisDesktop.AppExtensions;
using PelsaVik.Redlining.ArcGisDesktop.Commands;

namespace PelsaVik.ArcMap.Example
{
    /// <summary>
    /// ArcMap's part, played by the ArcObjects stand-in's application: on its UI thread's dispatcher
    /// loop it starts the redlining extension, creates the add-in's three commands, hooks them to
    /// itself and clicks them, running the loop between clicks as ArcMap's UI thread does.
    /// </summary>
    public static class Program
    {
        private static Exception _failure;

        [STAThread]
        public static void Main()
        {
            var dispatcher = Dispatcher.CurrentDispatcher;
            // An exception that reaches the loop (a failed sign-in the command rethrows) is reported
            // and the loop goes on, as ArcMap's does.
            dispatcher.UnhandledException += (sender, e) =>
            {
                _failure = e.Exception;
                Console.WriteLine($"Unhandled on the UI thread: {e.Exception.Message}");
                e.Handled = true;
            };
            dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    Run();
                }
                finally
                {
                    dispatcher.InvokeShutdown();
                }
            }));
            Dispatcher.Run();
        }

        private static void Run()
        {
            var application = new ApplicationClass();
            IExtension extension = new RedliningExtension();
            object initializationData = application;
            extension.Startup(ref initializationData);

            var signin = new ArcFmSigninCommand();
            var signout = new ArcFmSignoutCommand();
            var showRedlines = new ShowRedlinesCommand();
            foreach (var command in new ICommand[] { signin, signout, showRedlines })
            {
                command.OnCreate(application);
                Console.WriteLine($"{command.Caption}: enabled {command.Enabled}, checked {command.Checked}");
            }

            // The sign-in has ended once the status bar changes (signed in, cancelled) or its
            // failure reaches the loop.
            var before = application.StatusBar.Message[0];
            signin.OnClick();
            RunLoopUntil(() => _failure != null || application.StatusBar.Message[0] != before);
            Print(application, signin);

            // One pass of the loop after a click runs what the click queued for the UI thread.
            showRedlines.OnClick();
            RunLoopUntil(() => true);
            Print(application, showRedlines);

            // The console is read off the UI thread, so the loop runs on until Enter.
            Console.WriteLine("Press Enter to sign out.");
            var dispatcher = Dispatcher.CurrentDispatcher;
            var entered = false;
            new Thread(() =>
            {
                Console.ReadLine();
                dispatcher.BeginInvoke(new Action(() => entered = true));
            }) { IsBackground = true }.Start();
            RunLoopUntil(() => entered);

            signout.OnClick();
            RunLoopUntil(() => true);
            Print(application, signout);

            extension.Shutdown();
            Console.WriteLine($"Extension shut down; status bar: {application.StatusBar.Message[0]}");
        }

        /// <summary>
        /// Runs the UI thread's loop, asking done() ten times a second.
        /// </summary>
        private static void RunLoopUntil(Func<bool> done)
        {
            var frame = new DispatcherFrame();
            var timer = new DispatcherTimer(TimeSpan.FromMilliseconds(100), DispatcherPriority.Background,
                (sender, e) => frame.Continue = !done(), Dispatcher.CurrentDispatcher);
            Dispatcher.PushFrame(frame);
            timer.Stop();
        }

        private static void Print(IApplication application, ICommand command)
        {
            Console.WriteLine($"{command.Caption} clicked: checked {command.Checked}; status bar: {application.StatusBar.Message[0]}");
        }
    }
}
