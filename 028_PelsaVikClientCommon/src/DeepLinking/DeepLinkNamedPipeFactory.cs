using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace PelsaVik.Client.DeepLinking
{
    /// <summary>
    /// The startup arguments a second instance hands to the running one.
    /// </summary>
    public class SendStartupArgsParameters
    {
        public List<string[]> StartupArgs { get; } = new List<string[]>();
    }

    /// <summary>
    /// Hands deep links from a second instance of the application to the running one over a
    /// named pipe: the running instance listens, the second connects and sends its startup
    /// arguments as one line of JSON.
    /// </summary>
    public static class DeepLinkNamedPipeFactory
    {
        /// <summary>
        /// Listens on the pipe until the returned handle is disposed. Each set of startup
        /// arguments received is parsed by the processor's provider and then processed.
        /// </summary>
        public static IDisposable StartNamedPipe<TDeepLinkArgs>(IDeepLinkProcessor<TDeepLinkArgs> processor, string pipeName)
            where TDeepLinkArgs : IDeepLinkArgs
        {
            var cancellation = new CancellationTokenSource();
            Task.Run(() => ListenAsync(processor, pipeName, cancellation.Token));
            return cancellation;
        }

        /// <summary>
        /// A client of the pipe a running instance listens on.
        /// </summary>
        public static DeepLinkNamedPipeClient EstablishChannelToNamedPipe(string pipeName)
        {
            return new DeepLinkNamedPipeClient(pipeName);
        }

        private static async Task ListenAsync<TDeepLinkArgs>(IDeepLinkProcessor<TDeepLinkArgs> processor, string pipeName, CancellationToken cancellationToken)
            where TDeepLinkArgs : IDeepLinkArgs
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    using (var server = new NamedPipeServerStream(pipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                    {
                        await server.WaitForConnectionAsync(cancellationToken).ConfigureAwait(false);
                        string line;
                        using (var reader = new StreamReader(server, Encoding.UTF8))
                            line = await reader.ReadLineAsync().ConfigureAwait(false);
                        var parameters = line == null ? null : JsonConvert.DeserializeObject<SendStartupArgsParameters>(line);
                        foreach (var startupArgs in parameters?.StartupArgs ?? new List<string[]>())
                        {
                            processor.DeepLinkProvider.ProcessDeepLinkArgs(startupArgs);
                            await processor.ProcessDeepLink().ConfigureAwait(false);
                        }
                    }
                }
                catch (Exception)
                {
                    // Stopped, or a broken or malformed hand-off, which is dropped while the pipe
                    // keeps listening.
                    if (cancellationToken.IsCancellationRequested)
                        return;
                }
            }
        }
    }

    public class DeepLinkNamedPipeClient
    {
        private const int ConnectTimeoutMilliseconds = 5000;
        private readonly string _pipeName;

        internal DeepLinkNamedPipeClient(string pipeName)
        {
            _pipeName = pipeName;
        }

        /// <summary>
        /// Connects to the running instance and sends the arguments; throws
        /// <see cref="TimeoutException"/> when nothing listens on the pipe.
        /// </summary>
        public void SendStartupArgs(SendStartupArgsParameters parameters)
        {
            using (var client = new NamedPipeClientStream(".", _pipeName, PipeDirection.Out))
            {
                client.Connect(ConnectTimeoutMilliseconds);
                using (var writer = new StreamWriter(client, new UTF8Encoding(false)))
                    writer.WriteLine(JsonConvert.SerializeObject(parameters));
            }
        }
    }
}
