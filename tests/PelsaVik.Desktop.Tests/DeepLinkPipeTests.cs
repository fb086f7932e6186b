/*
 * Tests the named-pipe channel that passes a second launch's startup arguments to the running
 * copy. Running builds a DeepLinkProcessorModule with a new event aggregator, a fake tenant
 * switcher and a fake view whose Initialized task is already complete. It completes a task when
 * the module publishes DeepLinkProcessed. Each test uses a unique pipe name, so tests never meet
 * each other's listeners. The cases cover a direct hand-over, a sender that waits for a listener
 * to appear, a second listener retrying until the first releases the pipe, and the version read
 * from an app folder name.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using PelsaVik.ArcFMSolutionCenter.Contracts;
using PelsaVik.ArcFMSolutionCenter.Modules;
using PelsaVik.ArcFMSolutionCenter.Services;
using PelsaVik.ArcFMSolutionCenter.Tests;
using PelsaVik.ArcFMSolutionCenter.ViewModels.Header;
using PelsaVik.Client.DeepLinking;
using PelsaVik.Desktop.Common.DeepLinking;
using Xunit;

namespace PelsaVik.Desktop.Tests
{
    /// <summary>
    /// A second launch's deep link handed over the named pipe to the running copy's DeepLinkProcessorModule,
    /// which reads it with its DeepLinkProvider and goes to the link's tenant.
    /// </summary>
    public class DeepLinkPipeTests
    {
        private const string Link = "arcfmsolutioncenter://?tenantId=acme&pluginName=Home";

        private sealed class Running : IHandle<DeepLinkProcessed<DeepLinkArgs>>
        {
            /// <summary>
            /// Completed by the first processed message; TrySetResult ignores any later ones.
            /// </summary>
            public readonly TaskCompletionSource<DeepLinkArgs> Processed = new TaskCompletionSource<DeepLinkArgs>();

            public Fake<ITenantSwitcher> Switches { get; }

            public DeepLinkProcessorModule Module { get; }

            public Running()
            {
                var events = new EventAggregator();
                var (switcher, switches) = Fake<ITenantSwitcher>.Create();
                var (view, _) = Fake<ISolutionCenterView>.Create(("Initialized", Task.CompletedTask));
                Switches = switches;
                // The search view model throws if it is created, so a link with no search term
                // must never ask for it.
                Module = new DeepLinkProcessorModule(new DeepLinkProvider<DeepLinkArgs>(), events, new Lazy<ITenantSwitcher>(() => switcher),
                    new Lazy<ISolutionCenterView>(() => view), new Lazy<SearchViewModel>(() => throw new InvalidOperationException("no search term, no search")));
                // Subscribing on the publishing thread makes HandleAsync run on the thread where
                // the module publishes.
                events.SubscribeOnPublishedThread(this);
            }

            public Task HandleAsync(DeepLinkProcessed<DeepLinkArgs> message, CancellationToken cancellationToken)
            {
                Processed.TrySetResult(message.DeepLinkArgs);
                return Task.CompletedTask;
            }

            /// <summary>
            /// Waits at most ten seconds, so a lost message fails the test instead of hanging it.
            /// </summary>
            public async Task<DeepLinkArgs> Handed() => await Processed.Task.WaitAsync(TimeSpan.FromSeconds(10));
        }

        /// <summary>
        /// "N" formats the GUID as 32 hex digits without hyphens, giving a new name on each call.
        /// </summary>
        private static string PipeName() => "PelsaVikTests" + Guid.NewGuid().ToString("N");

        /// <summary>
        /// The first argument takes the place of the program path and the second is the link;
        /// keepWaiting, when given, is passed through to SendStartupArgs.
        /// </summary>
        private static void Send(string pipeName, Func<bool> keepWaiting = null) =>
            DeepLinkNamedPipeFactory.EstablishChannelToNamedPipe(pipeName).SendStartupArgs(new SendStartupArgsParameters
            {
                StartupArgs = { new[] { "SolutionCenter.exe", Link } }
            }, keepWaiting);

        [Fact]
        public async Task A_second_launchs_link_takes_the_running_copy_to_its_tenant()
        {
            var pipeName = PipeName();
            var running = new Running();
            using (DeepLinkNamedPipeFactory.StartNamedPipe(running.Module, pipeName))
            {
                Send(pipeName);

                var handed = await running.Handed();
                Assert.Equal((Link, "Home"), (handed.RawUri.OriginalString, handed.PluginName));
                // The tenant id from the link's query reaches SelectTenant as its only argument.
                Assert.Equal(new object[] { "acme" }, running.Switches.Calls.Single(c => c.Name == nameof(ITenantSwitcher.SelectTenant)).Args);
            }
        }

        [Fact]
        public async Task A_link_sent_before_the_running_copy_listens_is_handed_over_once_it_does_while_that_copy_runs()
        {
            var pipeName = PipeName();
            var running = new Running();
            var waits = 0;
            // The sender starts before any listener exists; keepWaiting counts each time it is
            // asked and always answers true, so the sender keeps waiting.
            var sent = Task.Run(() => Send(pipeName, () => ++waits > 0));
            // The delay gives the sender time to find no listener and begin waiting.
            await Task.Delay(1500);

            using (DeepLinkNamedPipeFactory.StartNamedPipe(running.Module, pipeName))
            {
                await sent.WaitAsync(TimeSpan.FromSeconds(10));
                Assert.Equal("Home", (await running.Handed()).PluginName);
                Assert.True(waits >= 1);
            }

            // A keepWaiting that answers false on a pipe nobody listens to ends in
            // TimeoutException rather than a wait.
            Assert.Throws<TimeoutException>(() => Send(PipeName(), () => false));
        }

        [Fact]
        public async Task A_listener_that_cannot_open_the_pipe_tries_again_at_a_pace_and_takes_over_once_it_is_free()
        {
            var pipeName = PipeName();
            var first = new Running();
            var second = new Running();
            var refused = 0;
            // Counts IOExceptions raised inside NamedPipeServerStream, which is how the second
            // listener's refused attempts show up; first-chance notifications see them even when
            // the listener catches them.
            EventHandler<System.Runtime.ExceptionServices.FirstChanceExceptionEventArgs> count = (sender, e) =>
            {
                if (e.Exception is IOException && e.Exception.StackTrace?.Contains("NamedPipeServerStream") == true)
                    Interlocked.Increment(ref refused);
            };
            var held = DeepLinkNamedPipeFactory.StartNamedPipe(first.Module, pipeName);
            // The pause lets the first listener open the pipe before the handler is attached, so
            // its own setup is not counted.
            await Task.Delay(200);
            AppDomain.CurrentDomain.FirstChanceException += count;
            try
            {
                using (DeepLinkNamedPipeFactory.StartNamedPipe(second.Module, pipeName))
                {
                    await Task.Delay(1500);
                    // One to three refusals in about 1.5 seconds shows the second listener retries
                    // at a pace rather than in a tight loop.
                    Assert.InRange(refused, 1, 3);

                    // Releasing the first listener frees the name; the next pause lets the second
                    // listener take it over before the link is sent.
                    held.Dispose();
                    await Task.Delay(1500);
                    Send(pipeName);
                    Assert.Equal("Home", (await second.Handed()).PluginName);
                    // The first copy, already released, never processed the link.
                    Assert.False(first.Processed.Task.IsCompleted);
                }
            }
            finally
            {
                AppDomain.CurrentDomain.FirstChanceException -= count;
            }
        }

        [Fact]
        public void An_app_folder_whose_prerelease_suffix_has_no_digits_gives_its_version()
        {
            // GetVersion is private and static, so the test reaches it by reflection.
            var getVersion = typeof(UriSchemeRegister).GetMethod("GetVersion", BindingFlags.NonPublic | BindingFlags.Static);

            // The folder "app-1.2.3-beta" must give 1.2.3, since its prerelease suffix has no
            // digits.
            Assert.Equal(new Version(1, 2, 3), getVersion.Invoke(null, new object[] { Path.Combine("root", "app-1.2.3-beta") }));
        }
    }
}
