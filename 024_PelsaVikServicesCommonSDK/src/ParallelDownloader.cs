/*
 * Downloads one HTTP resource as several byte-range parts written to numbered files under a folder
 * in the system temp directory, then concatenates them into the target file or stream. A HEAD
 * request supplies the size and ETag, and a stored .etag file decides whether part files left by
 * an earlier run are kept or deleted. Parts run concurrently, each with its own progress callback.
 * An AggregatingProgress sums those callbacks into PartProgress, which turns the total into rate,
 * percentage and remaining-time reports.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace PelsaVik.Services.Common.SDK
{
    using PelsaVik.Services.Common.SDK.Extensions;

    /// <summary>
    /// Downloads a file by splitting the file into chucks and downloads the chucks in parallel
    /// </summary>
    public class ParallelDownloader
    {
        private const string _defaultTempFilePartDirName = "SEParallelDownloads";

        #region CTOR

        /// <summary>
        /// Folder under the system temp path that holds the part and .etag files. Every method
        /// combines it with Path.GetTempPath(), so changing it between calls loses track of earlier
        /// parts.
        /// </summary>
        public string TempFilePartDirName { get; set; } = _defaultTempFilePartDirName;


        private readonly HttpClient _client;
        /// <summary>
        /// Captured on the constructing thread so progress reports can be posted back to it. It is
        /// null when there is no current context, and reports are then made on whichever thread
        /// raises them.
        /// </summary>
        private readonly SynchronizationContext _syncContext;

        public ParallelDownloader(HttpClient client = null)
        {
            // When no client is passed, a new HttpClient is created. The same client serves the
            // HEAD request and every part download.
            _client = client ?? new HttpClient();
            _syncContext = SynchronizationContext.Current;
        }

        #endregion CTOR

        #region download

        /// <summary>
        /// Downloads a file in parts into the temp folder and combines the parts
        /// into the requested file or output stream.
        /// </summary>
        /// <param name="request"></param>

        public async Task DownloadAsync(ParallelDownloadRequest request)
        {
            ValidateRequest(request);

            // Ensure the temporaryFilePath exists.
            if (!Directory.Exists(Path.Combine(Path.GetTempPath(), TempFilePartDirName)))
            {
                // Created before PersistETag and the part writers run, since both write files
                // directly into this folder.
                Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), TempFilePartDirName));
            }

            // The HEAD request yields the ETag and Content-Length without downloading the body.
            var (headers, contentHeaders) = await GetHeadersAsync(request.Uri, _client, request.CancellationToken);
            var etag = headers.ETag ?? new EntityTagHeaderValue($"\"{headers.GetValues("ETag")}\"");
            // PersistETag returns the stored ETag if a .etag file exists, and otherwise writes and
            // returns this one. A mismatch means the parts on disk belong to another version, so
            // every file named Name.* is deleted. That includes the .etag file itself, which is
            // written afresh on the next call.
            if (PersistETag(etag.ToString(), request.FileInfo.Name) != etag.ToString())
            {
                ClearTempFiles($"{request.FileInfo.Name}.*", TempFilePartDirName);
            }

            var totalSize = contentHeaders.ContentLength ?? 0;
            // The part count is the size divided by MaxRecommendedPartSize, rounded to nearest by
            // adding 0.5 before truncating, with a floor of one. A missing Content-Length counts
            // as zero. For example, 10 MiB over 4 MiB gives 2.5 + 0.5 = 3 parts, while 5 MiB gives
            // 1.75, which truncates to 1, so one part can exceed the recommended size.
            var partitions = (int)((double)totalSize / request.MaxRecommendedPartSize + 0.5);
            partitions = partitions <= 0 ? 1 : partitions;
            // Materialised to an array so ranges.Length can appear in error messages and the same
            // ranges can feed both the callbacks and the parallel loop.
            var ranges = GetRanges(totalSize, (partitions)).ToArray();
            // PartProgress converts the aggregated byte total into
            // TransferProgressChangedEventArgs for the caller's Progress, using the shared
            // NullProgress instance when that property is null.
            var progress = new PartProgress(totalSize, request.Progress ?? NullProgress<TransferProgressChangedEventArgs>.Shared.Value, _syncContext);

            var aggregatingProgress = new AggregatingProgress(progress.Progress);
            var progressList = new List<IProgress<long>>();
            // One callback is created per range before any download starts, so callback i serves
            // the part with index i. Its latest value replaces that part's slot, and the sum of
            // all slots flows to PartProgress.
            foreach (var _ in ranges)
            {
                progressList.Add(aggregatingProgress.CreateProgressCallback());
            }

            try
            {

                // Each range is downloaded by this lambda, with request.Parallelism passed to
                // ParallelForEach.
                await ranges.ParallelForEach(async p =>
                {
                    var (start, end, index) = p;
                    // Timing each part lets an IOException be reported as a timeout when the
                    // elapsed time has reached the client's Timeout.
                    var downloadDuration = Stopwatch.StartNew();

                    try
                    {
                        downloadDuration.Start();
                        // Lazy, so the part file is opened only when the downloader first reads
                        // Value. Names end in .part plus a three-digit zero-padded index, such as
                        // .part007, so sorting the paths later restores range order.
                        var outputStreamBuilder = new Lazy<Stream>(() => File.OpenWrite($"{Path.Combine(Path.GetTempPath(), TempFilePartDirName)}{Path.DirectorySeparatorChar}{request.FileInfo.Name}.part{index:000}"));
                        var downloader = new ResumableDownloader(request.Uri, progressList[p.index]);
                        // The Range header is inclusive at both ends, which matches the inclusive
                        // end values produced by GetRanges.
                        await downloader.DownloadAsync(_client, outputStreamBuilder, new RangeHeaderValue(start, end), request.CancellationToken);
                    }
                    catch (Exception ex) when (ex is IOException || ex is WebException)
                    {
                        // Only IO and web failures get a section-specific message; every other
                        // exception, including cancellation, passes through unchanged.
                        var message = "An error occurred while downloading a TPK: ";
                        if (ex is IOException)
                        {
                            if (_client.Timeout <= downloadDuration.Elapsed)
                            {
                                message += $"Connection to the file server timed out during download of section {index} of {ranges.Length}.";
                            }
                            else
                            {
                                message += $"Unable to download section {index} of {ranges.Length}.";
                            }
                        }
                        else
                        {
                            message += $"Section {index} of {ranges.Length} failed because of '{((WebException)ex).Status}'.";
                        }
                        Trace.WriteLine(message);
                        // Rethrows as the same exception type, built through its message and
                        // inner-exception constructor. Callers catching IOException or
                        // WebException therefore still match, while seeing which section failed.
                        throw Activator.CreateInstance(ex.GetType(), message, ex) as Exception ?? ex;
                    }
                    finally
                    {
                        downloadDuration.Stop();    
                    }
                }, request.Parallelism).ConfigureAwait(false);

                // When the obsolete OutputStream is set, it receives the concatenated parts
                // instead of FileInfo. It is flushed but left open for the caller.
                if (request.OutputStream != null)
                { //Backwards compatible Output stream where stream position offset was used in the past
#pragma warning disable 618
                    await CombineMultipleFilesIntoSingleFile(request.FileInfo.Name + ".part*", TempFilePartDirName, request.OutputStream, request.FileBufferSize, request.CancellationToken)
#pragma warning restore 618
                        .ConfigureAwait(false);
                }
                else
                {
                    // Otherwise the parts are concatenated into FileInfo, replacing any existing
                    // file.
                    await CombineMultipleFilesIntoSingleFile(TempFilePartDirName, request).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                // After cancellation is requested, any failure becomes a TaskCanceledException and
                // the partial files are discarded. Other failures leave the part and .etag files
                // in place for a later call whose ETag matches.
                if (request.CancellationToken.IsCancellationRequested)
                {
                    ClearTempFiles($"{request.FileInfo.Name}.*", TempFilePartDirName);
                    throw new TaskCanceledException("Download was cancelled by the user", ex);
                }

                throw;
            }

            // After a successful combine the parts have already been deleted, so this mainly
            // removes the .etag file, and the next download under the same name starts fresh.
            ClearTempFiles($"{request.FileInfo.Name}.*", TempFilePartDirName);
        }

        /// <summary>
        /// Rejects a null request, FileInfo or Uri, and a FileBufferSize that is not positive,
        /// before any file or network work. MaxRecommendedPartSize and Parallelism are not checked
        /// here.
        /// </summary>
        private static void ValidateRequest(ParallelDownloadRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request), "Unable to process empty TPK download request");
            }

            if (request.FileInfo == null)
            {
                throw new ArgumentNullException(nameof(request.FileInfo), "No output FileInfo was given, unable to save output file");
            }

            if (request.Uri == null)
            {
                throw new ArgumentNullException(nameof(request.Uri), "No URI was given - unable to download TPK");
            }

            if (request.FileBufferSize <= 0)
            {
                throw new ArgumentOutOfRangeException($"{nameof(request.FileBufferSize)}", "File buffer has to be a positive integer");
            }
        }

        /// <summary>
        /// Runs the full download, then wraps the outcome in a DownloadStreamResponse. A missing
        /// output file yields a synthesised 400 response with Stream.Null. Otherwise it yields a
        /// 200 response whose content is the file path and whose Stream is the file opened for
        /// reading, which the caller must dispose.
        /// </summary>
        public async Task<DownloadStreamResponse> DownloadWithStreamResponseAsync(ParallelDownloadRequest request)
        {
            await this.DownloadAsync(request);

            // Refresh is needed because FileInfo caches Exists from its first query, which may
            // predate the download.
            request.FileInfo.Refresh();
            if (!request.FileInfo.Exists)
            {
                Trace.WriteLine(request.FileInfo.FullName + " Could not be found ");

                return new DownloadStreamResponse(
                    new HttpResponseMessage(HttpStatusCode.BadRequest) { ReasonPhrase = "File '" + request.FileInfo.Name + ".tpk' could not be saved." },
                    Stream.Null);
            }

            return new DownloadStreamResponse(
                new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(request.FileInfo.FullName) },
                new Lazy<Stream>(() => request.FileInfo.OpenRead()).Value);
        }

        #endregion download
        #region Private methods

        /// <summary>
        /// Deletes files matching a wildcard pattern in the temp subfolder. Directory.GetFiles
        /// throws if that folder is missing, which DownloadAsync prevents by creating it first.
        /// </summary>
        private static void ClearTempFiles(string inputFileNamePattern, string tempDirName)
        {
            var downloadedFiles = Directory.GetFiles(Path.Combine(Path.GetTempPath(), tempDirName), inputFileNamePattern);
            foreach (var file in downloadedFiles)
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Attempt to track or write-out the ETag that was used 
        /// with the series of temp files being downloaded
        /// </summary>
        /// <param name="etag">ETag of the resource being downloaded</param>
        /// <param name="fileName">Name of the file whose ETag is tracked</param>
        /// <returns>The ETag previously used, or the given ETag if none was tracked</returns>
        private string PersistETag(string etag, string fileName)
        {
            var etagFilePath = $"{Path.Combine(Path.GetTempPath(), TempFilePartDirName)}{Path.DirectorySeparatorChar}{fileName}.etag";
            if (File.Exists(etagFilePath))
            {
                // An existing .etag file wins and its content is returned, so the caller can
                // compare the stored value with the current one. The file is never overwritten
                // here, only deleted through ClearTempFiles.
                etag = File.ReadAllText(etagFilePath);
            }
            else
            {
                File.WriteAllText(etagFilePath, etag);
            }

            return etag;
        }

        /// <summary>
        /// Sends a HEAD request and returns both header collections. A non-success status throws
        /// before anything is returned.
        /// </summary>
        private static async Task<(HttpResponseHeaders headers, HttpContentHeaders contentHeaders)> GetHeadersAsync(Uri uri, HttpClient client, CancellationToken cancellationToken)
        {
            HttpRequestMessage req = null;
            HttpResponseMessage res = null;
            try
            {
                req = new HttpRequestMessage(HttpMethod.Head, uri);
                res = await client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                res.EnsureSuccessStatusCode();
                return (res.Headers, res.Content.Headers);
            }

            finally
            {
                req?.Dispose();
                res?.Dispose();
            }
        }

        /// <summary>
        /// This method is called to combine parallel downloaded file segments
        /// After all file segments are downloaded successfully
        /// </summary>
        /// <param name="request">ParallelDownloadRequest</param>
        private static async Task CombineMultipleFilesIntoSingleFile(string tempFileDirName, ParallelDownloadRequest request)
        {
            string inputFileNamePattern = request.FileInfo.Name + ".part*";

            // The existing target is deleted first because OpenWrite does not truncate, so a
            // shorter result would otherwise leave the old file's tail in place.
            if (request.FileInfo.Exists)
            {
                // Remove the existing file
                request.FileInfo.Delete();
            }

            var outputStream = request.FileInfo.OpenWrite();
            try
            {
                await CombineMultipleFilesIntoSingleFile(inputFileNamePattern, tempFileDirName, outputStream, request.FileBufferSize, request.CancellationToken);
            }
            finally
            {
                outputStream?.Dispose();
            }

        }

        /// <summary>
        /// This method is called to combine parallel downloaded file segments into the given output stream
        /// </summary>
        private static async Task CombineMultipleFilesIntoSingleFile(string inputFileNamePattern, string tempFileDirName, Stream outputStream, int fileBufferSize, CancellationToken requestCancellationToken)
        {
            // Checked before any part is read, so an unwritable stream fails without consuming or
            // deleting parts.
            if (!outputStream.CanWrite)
            {
                throw new InvalidOperationException("Output file can not be opened for writing");
            }
            // Parts are found by wildcard and sorted by path. The zero-padded index in each name
            // makes this order match range order, so .part002 comes before .part010.
            var inputFilePaths = Directory.GetFiles(Path.Combine(Path.GetTempPath(), tempFileDirName), inputFileNamePattern).ToList();
            inputFilePaths.Sort();
            foreach (var inputFilePath in inputFilePaths)
            {
                using (var inputStream = File.OpenRead(inputFilePath))
                {
                    // Buffer size can be passed as the second argument.
                    await inputStream.CopyToAsync(outputStream, fileBufferSize, requestCancellationToken).ConfigureAwait(false);
                }

                // Each part is deleted right after it is copied, so a failure midway leaves only
                // the uncopied parts on disk.
                File.Delete(inputFilePath);
            }
            // Flushed but not closed, since each caller handles the stream's lifetime.
            await outputStream.FlushAsync();
        }

        /// <summary>
        /// Splits positions 0 to totalLength - 1 into partitionCount inclusive ranges indexed from
        /// 0. With L = lastIndex / count, the first range spans 0 to L, and each later range
        /// advances L positions. One extra position goes to each of the first lastIndex % count
        /// ranges after the first. For 11 bytes in 3 parts, lastIndex is 10, L is 3 and the
        /// remainder is 1, giving (0,3,0), (4,7,1) and (8,10,2).
        /// </summary>
        private static IEnumerable<(long start, long end, int index)> GetRanges(long totalLength, int partitionCount)
        {
            // Each part needs at least one byte. A zero-length resource, which DownloadAsync maps
            // to one partition, therefore throws here.
            if (partitionCount > totalLength)
            {
                throw new ArgumentOutOfRangeException($"the total length ({totalLength}) has to be larger than the number of partitions requested ({partitionCount})");
            }
            var lastContentIndex = totalLength - 1;
            if (partitionCount <= 0)
                yield break;
            var partitionLength = lastContentIndex / partitionCount;
            var partitionTotalError = lastContentIndex % partitionCount;
            var counter = partitionLength;
            long lastValue = 0;
            var i = 0;
            while (counter < lastContentIndex)
            {
                yield return (lastValue, counter, i);
                lastValue = counter + 1;
                counter += partitionLength + ((partitionTotalError-- > 0) ? 1 : 0);
                i++;
            }
            // The final range is emitted after the loop and ends exactly at lastContentIndex.
            yield return (lastValue, counter, i);
        }

        #endregion Private methods

        /// <summary>
        /// Turns a running byte total into transfer statistics. It samples time and bytes in a
        /// sliding window, derives a rate and a smoothed remaining-time estimate, and forwards the
        /// result to the request's progress, posting it to the captured context when there is one.
        /// </summary>
        private class PartProgress
        {
            public Progress<long> Progress { get; }

            private readonly long _totalLength;
            private readonly IProgress<TransferProgressChangedEventArgs> _requestProgress;
            private readonly SynchronizationContext _syncContext;
            /// <summary>
            /// Concurrent queues are used because, without a captured context, Progress&lt;long&gt;
            /// may run this handler on several thread-pool threads at once.
            /// </summary>
            private readonly System.Collections.Concurrent.ConcurrentQueue<long> _timeQueue = new System.Collections.Concurrent.ConcurrentQueue<long>();
            private readonly System.Collections.Concurrent.ConcurrentQueue<long> _bytesQueue = new System.Collections.Concurrent.ConcurrentQueue<long>();
            private readonly System.Collections.Concurrent.ConcurrentQueue<TimeSpan> _timeRemainingQueue = new System.Collections.Concurrent.ConcurrentQueue<TimeSpan>();

            public PartProgress(long totalLength, IProgress<TransferProgressChangedEventArgs> requestProgress, SynchronizationContext syncContext)
            {
                _totalLength = totalLength;
                _requestProgress = requestProgress;
                _syncContext = syncContext;
                // Created during DownloadAsync, so ProgressChanged is posted to the context
                // current at that point, or to the thread pool if there is none.
                Progress = new Progress<long>();
                Progress.ProgressChanged += Progress_ProgressChanged;
            }

            private void Progress_ProgressChanged(object sender, long e)
            {
                double bitesPerSecond = 0;
                TimeSpan estimatedTimeRemaining = TimeSpan.MinValue;

                // At most 100 time and byte samples are kept, with the oldest dropped before each
                // add once the window is full. Remaining-time estimates keep only the last 30.
                if (_timeQueue.Count >= 100)
                {
                    _timeQueue.TryDequeue(out long _);
                    _bytesQueue.TryDequeue(out long __);
                }

                if (_timeRemainingQueue.Count >= 30)
                {
                    _timeRemainingQueue.TryDequeue(out TimeSpan _);
                }
                _timeQueue.Enqueue(DateTime.Now.Ticks);
                _bytesQueue.Enqueue(e);

                // Needs at least three samples. Until then the rate is 0 and the remaining time
                // stays TimeSpan.MinValue.
                if (_timeQueue.Count > 2)
                {
                    // Byte totals are cumulative, so max minus min is the bytes moved across the
                    // window, and likewise for time. For example, 8,000,000 bytes over 4 seconds
                    // gives 2,000,000 bytes per second.
                    var bytes = _bytesQueue.Max() - _bytesQueue.Min();
                    var time = TimeSpan.FromTicks(_timeQueue.Max() - _timeQueue.Min());

                    bitesPerSecond = bytes / time.TotalSeconds;

                    // Remaining seconds are the remaining bytes divided by the rate, with a zero
                    // rate treated as 1. For example, 20,000,000 bytes left at 2,000,000 per
                    // second gives 10 seconds. The reported value is the mean of up to 30 such
                    // estimates.
                    _timeRemainingQueue.Enqueue(new TimeSpan(0, 0, (int)((_totalLength - e) / (bitesPerSecond == 0 ? 1 : bitesPerSecond))));
                    var estimatedTimeRemainingTicks = Convert.ToInt64(_timeRemainingQueue.Average(timeSpan => timeSpan.Ticks));
                    estimatedTimeRemaining = new TimeSpan(estimatedTimeRemainingTicks);
                }

                // For example, 5,000,000 of 20,000,000 bytes gives 25.
                var percentComplete = (int)(((double)e / _totalLength) * 100);
                var eArgs = new TransferProgressChangedEventArgs(e, _totalLength, percentComplete, bitesPerSecond, estimatedTimeRemaining);

                try
                {
                    // Posting to the downloader's captured context runs the caller's progress
                    // handler on that context's thread; without a context the report is made
                    // inline.
                    if (_syncContext != null)
                    {
                        _syncContext.Post(state => { _requestProgress?.Report(eArgs); }, null);
                    }
                    else
                    {
                        _requestProgress?.Report(eArgs);
                    }
                }
                catch (ObjectDisposedException)
                {
                    // An ObjectDisposedException thrown while reporting inline is logged as a
                    // warning rather than failing the download.
                    Trace.TraceWarning("Error reporting stream position because BaseStream is disposed");
                }
            }
        }
    }
}
