/*
 * Builds DelegatingHandlers that time each HTTP request passing through and report method, URI,
 * status code or exception type and duration, optionally with bodies, to local callbacks and to
 * Application Insights dependency telemetry. The factory rejects a null configuration and hands
 * that same instance to every handler, so changing its flags affects existing handlers on their
 * next request. SendAsync reads bodies through ReadContent around the inner call, then Log builds
 * one message and sends it down each enabled path.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.ApplicationInsights.DataContracts;

namespace PelsaVik.Metrics.Application
{
    /// <summary>
    /// Makes a new handler for each caller (a handler belongs to one pipeline), all sharing one
    /// configuration.
    /// </summary>
    public class DiagnosticLoggingHandlerFactory
    {
        private readonly DiagnosticLoggingHandlerConfiguration _configuration;

        public DiagnosticLoggingHandlerFactory(DiagnosticLoggingHandlerConfiguration configuration)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        public DelegatingHandler Create()
        {
            // A DelegatingHandler gets its InnerHandler when it joins a pipeline and cannot be
            // reused in another, so each call returns a new one.
            return new DiagnosticLoggingHandler(_configuration);
        }

        /// <summary>
        /// Logs each request with its status and duration: locally, remotely, both or neither, as
        /// configured. A request that throws is logged as an error and the exception passed on.
        /// </summary>
        private sealed class DiagnosticLoggingHandler : DelegatingHandler
        {
            private readonly DiagnosticLoggingHandlerConfiguration _configuration;

            public DiagnosticLoggingHandler(DiagnosticLoggingHandlerConfiguration configuration)
            {
                _configuration = configuration;
            }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // With both paths off, nothing is read or timed and the request passes straight
                // through.
                if (!_configuration.LogLocally && !_configuration.LogRemotely)
                {
                    return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
                }

                // Null when LogContent is off or the request has no body.
                var requestContent = await ReadContent(request.Content).ConfigureAwait(false);
                // Wall-clock start for the telemetry Timestamp; the Stopwatch measures the
                // duration.
                var started = DateTimeOffset.UtcNow;
                var stopwatch = Stopwatch.StartNew();
                try
                {
                    var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
                    stopwatch.Stop();
                    // The stopwatch stops first, so reading the response body is not counted in
                    // the duration.
                    var responseContent = await ReadContent(response.Content).ConfigureAwait(false);
                    // The code is the numeric status as text, e.g. 404 gives "404" with success
                    // false; error stays null, so even a failed status goes to OnDebug.
                    Log(request, started, stopwatch.Elapsed, ((int)response.StatusCode).ToString(), response.IsSuccessStatusCode, requestContent, responseContent, null);
                    return response;
                }
                catch (Exception e)
                {
                    stopwatch.Stop();
                    // E.g. a cancelled request is logged with code "TaskCanceledException" and
                    // success false; throw keeps the original stack trace.
                    Log(request, started, stopwatch.Elapsed, e.GetType().Name, false, requestContent, null, e);
                    throw;
                }
            }

            /// <summary>
            /// The body is buffered first, so it can still be sent or read after it is logged.
            /// </summary>
            private async Task<string> ReadContent(HttpContent content)
            {
                if (!_configuration.LogContent || content == null)
                {
                    return null;
                }
                // The whole body is held in memory, however large.
                await content.LoadIntoBufferAsync().ConfigureAwait(false);
                return await content.ReadAsStringAsync().ConfigureAwait(false);
            }

            private void Log(HttpRequestMessage request, DateTimeOffset started, TimeSpan duration, string resultCode, bool success,
                string requestContent, string responseContent, Exception error)
            {
                // E.g. a GET that took 35.4 ms and got 200 reads "GET <uri> -> 200 in 35 ms
                // (session <id>)".
                var message = $"{request.Method} {request.RequestUri} -> {resultCode} in {duration.TotalMilliseconds:0} ms (session {_configuration.SessionId})";
                if (_configuration.LogContent)
                {
                    // A missing body appears as nothing after its label, since null interpolates
                    // as empty.
                    message += $"{Environment.NewLine}Request: {requestContent}{Environment.NewLine}Response: {responseContent}";
                }

                if (_configuration.LogLocally)
                {
                    // Only thrown exceptions go to OnError; an unset callback is skipped.
                    if (error == null)
                    {
                        _configuration.OnDebug?.Invoke(message);
                    }
                    else
                    {
                        _configuration.OnError?.Invoke(message, error);
                    }
                }

                // Without a TelemetryClient, remote logging is skipped even when LogRemotely is
                // set.
                if (_configuration.LogRemotely && _configuration.TelemetryClient != null)
                {
                    // Name uses only the path, so requests differing only in their query share a
                    // name, while Data keeps the full URI; a null RequestUri leaves these fields
                    // null.
                    var telemetry = new DependencyTelemetry
                    {
                        Type = "Http",
                        Name = $"{request.Method} {request.RequestUri?.AbsolutePath}",
                        Target = request.RequestUri?.Host,
                        Data = request.RequestUri?.ToString(),
                        Timestamp = started,
                        Duration = duration,
                        ResultCode = resultCode,
                        Success = success
                    };
                    telemetry.Properties["SessionId"] = _configuration.SessionId.ToString();
                    if (_configuration.LogContent)
                    {
                        telemetry.Properties["RequestContent"] = requestContent;
                        telemetry.Properties["ResponseContent"] = responseContent;
                    }
                    _configuration.TelemetryClient.TrackDependency(telemetry);
                }
            }
        }
    }
}
