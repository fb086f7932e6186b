using System;
using System.Threading.Tasks;
using PelsaVik.Client.DeepLinking;
using Xunit;

namespace PelsaVik.Desktop.Tests
{
    public class DeepLinkPipeTests
    {
        private class Args : IDeepLinkArgs
        {
            public string[] RawArgs { get; set; }
            public Uri RawUri { get; set; }
        }

        private class Provider : IDeepLinkProvider<Args>
        {
            public void ProcessDeepLinkArgs(string[] startupArgs)
            {
                DeepLinkArgs = new Args { RawArgs = startupArgs, RawUri = new Uri(startupArgs[1]) };
            }

            public bool DeepLinkRequested => DeepLinkArgs != null;

            public Args DeepLinkArgs { get; private set; }
        }

        private class Processor : IDeepLinkProcessor<Args>
        {
            public readonly TaskCompletionSource<Uri> Processed = new TaskCompletionSource<Uri>();

            public IDeepLinkProvider<Args> DeepLinkProvider { get; } = new Provider();

            public Task ProcessDeepLink()
            {
                Processed.TrySetResult(DeepLinkProvider.DeepLinkArgs.RawUri);
                return Task.CompletedTask;
            }
        }

        [Fact]
        public async Task ASecondInstancesArgsReachTheFirstInstancesProcessor()
        {
            var pipeName = "PelsaVikTests" + Guid.NewGuid().ToString("N");
            var processor = new Processor();
            using (DeepLinkNamedPipeFactory.StartNamedPipe(processor, pipeName))
            {
                DeepLinkNamedPipeFactory.EstablishChannelToNamedPipe(pipeName).SendStartupArgs(new SendStartupArgsParameters
                {
                    StartupArgs = { new[] { "app.exe", "pelsavik://open?tab=about" } }
                });

                var processed = await processor.Processed.Task.WaitAsync(TimeSpan.FromSeconds(10));
                Assert.Equal("pelsavik://open?tab=about", processed.OriginalString);
            }
        }
    }
}
