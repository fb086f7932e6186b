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
        private static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Listens on the pipe until the returned handle is disposed. Each set of startup
        /// arguments received is parsed by the processor's provider and then processed. While
        /// another listener holds the pipe, it tries again every second.
        /// </summary>
        public static IDisposable StartNamedPipe<TDeepLinkArgs>(IDeepLinkProcessor<TDeepLinkArgs> processor, string pipeName)
            where TDeepLinkArgs : IDeepLinkArgs
        {
            var cancellation = new CancellationTokenSource();
            Task.Run(() => ListenAsync(processor, pipeName, cancellation.Token));
            return new Listening(cancellation);
        }

        /// <summary>
        /// Stops the listener when disposed (disposing its cancellation source would not).
        /// </summary>
        private sealed class Listening : IDisposable
        {
            private readonly CancellationTokenSource _cancellation;

            public Listening(CancellationTokenSource cancellation)
            {
                _cancellation = cancellation;
            }

            public void Dispose() => _cancellation.Cancel();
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
                    // Stopped; or the pipe is held by another listener, or a hand-off broke or was
                    // malformed (it is dropped): the pipe is opened again after a pause.
                    if (cancellationToken.IsCancellationRequested)
                        return;
                    await Task.WhenAny(Task.Delay(RetryDelay, cancellationToken)).ConfigureAwait(false);
                }
            }
        }
    }

    public class DeepLinkNamedPipeClient
    {
        private const int ConnectTimeoutMilliseconds = 1000;
        private readonly string _pipeName;

        internal DeepLinkNamedPipeClient(string pipeName)
        {
            _pipeName = pipeName;
        }

        /// <summary>
        /// Connects to the running instance and sends the arguments. While nothing listens on the
        /// pipe it waits, for a second at a time as long as <paramref name="keepWaiting"/> says the
        /// running instance is still there (it may not listen yet); then it throws
        /// <see cref="TimeoutException"/>.
        /// </summary>
        public void SendStartupArgs(SendStartupArgsParameters parameters, Func<bool> keepWaiting = null)
        {
            using (var client = new NamedPipeClientStream(".", _pipeName, PipeDirection.Out))
            {
                while (true)
                {
                    try
                    {
                        client.Connect(ConnectTimeoutMilliseconds);
                        break;
                    }
                    catch (TimeoutException) when (keepWaiting?.Invoke() == true)
                    {
                    }
                }
                using (var writer = new StreamWriter(client, new UTF8Encoding(false)))
                    writer.WriteLine(JsonConvert.SerializeObject(parameters));
            }
        }
    }
}
