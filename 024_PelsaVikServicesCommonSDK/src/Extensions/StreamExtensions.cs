/*
 * Copies one stream into another through a ProgressReportingStreamWrapper around the destination,
 * which is handed the progress and cancellation; leaveOpen keeps the destination usable
 * afterwards.
 */
using System;
using System.IO;
using System.Threading;

namespace PelsaVik.Services.Common.SDK.Extensions
{
    public static class StreamExtensions
    {
        public static void CopyToWithProgress(this Stream stream, Stream destination, int bufferSize, CancellationToken cancellationToken, IProgress<long> progress)
        {
            var reportingStream = new ProgressReportingStreamWrapper(destination, progress, cancellationToken,leaveOpen:true);
            stream.CopyTo(reportingStream,bufferSize);
        }
    }
}
