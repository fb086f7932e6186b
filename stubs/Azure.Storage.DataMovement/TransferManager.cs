// Stand-in for Azure.Storage.DataMovement (TransferManager and its options), which is not served:
// each transfer is handed on to Azure.Storage.Blobs, one upload call per transfer.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Azure.Storage.DataMovement
{
    public class TransferManagerOptions
    {
        public int? MaximumConcurrency { get; set; }

        /// <summary>
        /// The manager in this stub never reads this setting, while the public manager keeps
        /// resumable transfer state unless the checkpointer is disabled.
        /// </summary>
        public TransferCheckpointStoreOptions CheckpointerOptions { get; set; }
    }

    /// <summary>Only the disabled form is stood in for: no transfer state is kept.</summary>
    public class TransferCheckpointStoreOptions
    {
        private TransferCheckpointStoreOptions()
        {
        }

        public static TransferCheckpointStoreOptions Disabled() => new TransferCheckpointStoreOptions();
    }

    public enum StorageResourceCreationPreference
    {
        Default,
        FailIfExists,
        OverwriteIfExists,
        SkipIfExists,
    }

    /// <summary>
    /// The public class also counts completed, skipped, failed, in-progress and queued items; this
    /// stub carries only BytesTransferred.
    /// </summary>
    public class DataTransferProgress
    {
        public long? BytesTransferred { get; internal set; }
    }

    public class ProgressHandlerOptions
    {
        public ProgressHandlerOptions(IProgress<DataTransferProgress> progressHandler, bool trackBytesTransferred = false)
        {
            ProgressHandler = progressHandler;
            TrackBytesTransferred = trackBytesTransferred;
        }

        public IProgress<DataTransferProgress> ProgressHandler { get; set; }

        public bool TrackBytesTransferred { get; set; }
    }

    public class DataTransferOptions
    {
        public StorageResourceCreationPreference CreationPreference { get; set; }

        public ProgressHandlerOptions ProgressHandlerOptions { get; set; }
    }

    /// <summary>One side of a transfer.</summary>
    public abstract class StorageResource
    {
        internal StorageResource()
        {
        }

        public abstract Uri Uri { get; }
    }

    /// <summary>A running transfer.</summary>
    public class DataTransfer
    {
        /// <summary>
        /// The public class also gives a transfer id, status and pausing; this stub holds only the
        /// upload task.
        /// </summary>
        private readonly Task _completion;

        internal DataTransfer(Task completion)
        {
            _completion = completion;
        }

        public async Task WaitForCompletionAsync(CancellationToken cancellationToken = default)
        {
            var cancelled = new TaskCompletionSource<bool>();
            using (cancellationToken.Register(() => cancelled.TrySetCanceled()))
            {
                await (await Task.WhenAny(_completion, cancelled.Task).ConfigureAwait(false)).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Runs transfers from a local file to a blob, at most MaximumConcurrency at a time.
    /// </summary>
    public class TransferManager
    {
        private readonly SemaphoreSlim _slots;

        public TransferManager(TransferManagerOptions options = null)
        {
            var concurrency = options?.MaximumConcurrency ?? Environment.ProcessorCount;
            _slots = new SemaphoreSlim(Math.Max(1, concurrency));
        }

        /// <summary>
        /// Unlike the public manager, which also moves blobs to files and between blobs, this stub
        /// accepts only a local file to a blob and throws NotSupportedException for anything else.
        /// </summary>
        public Task<DataTransfer> StartTransferAsync(StorageResource sourceResource, StorageResource destinationResource, DataTransferOptions transferOptions = null, CancellationToken cancellationToken = default)
        {
            if (!(sourceResource is LocalFileStorageResource source))
                throw new NotSupportedException("Only a local file is supported as the source.");
            if (!(destinationResource is Blobs.BlobStorageResource destination))
                throw new NotSupportedException("Only a blob is supported as the destination.");
            return Task.FromResult(new DataTransfer(RunAsync(source, destination, transferOptions ?? new DataTransferOptions(), cancellationToken)));
        }

        private async Task RunAsync(LocalFileStorageResource source, Blobs.BlobStorageResource destination, DataTransferOptions options, CancellationToken cancellationToken)
        {
            await _slots.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                await destination.UploadAsync(source.Path, options, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                _slots.Release();
            }
        }
    }
}
