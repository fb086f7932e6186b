// Stand-in for Azure.Storage.DataMovement.Blobs (not served): a blob destination written with
// Azure.Storage.Blobs' BlobClient.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;

namespace Azure.Storage.DataMovement.Blobs
{
    public class BlobsStorageResourceProvider
    {
        private readonly AzureSasCredential _credential;

        public BlobsStorageResourceProvider(AzureSasCredential credential)
        {
            _credential = credential ?? throw new ArgumentNullException(nameof(credential));
        }

        public StorageResource FromBlob(Uri blobUri) => new BlobStorageResource(new BlobClient(blobUri, _credential));
    }

    internal class BlobStorageResource : StorageResource
    {
        private readonly BlobClient _blob;

        public BlobStorageResource(BlobClient blob)
        {
            _blob = blob;
        }

        public override Uri Uri => _blob.Uri;

        public async Task UploadAsync(string path, DataTransferOptions options, CancellationToken cancellationToken)
        {
            var progress = options.ProgressHandlerOptions;
            var uploadOptions = new BlobUploadOptions();
            if (options.CreationPreference != StorageResourceCreationPreference.OverwriteIfExists)
            {
                uploadOptions.Conditions = new BlobRequestConditions { IfNoneMatch = ETag.All };
            }
            if (progress?.ProgressHandler != null && progress.TrackBytesTransferred)
            {
                uploadOptions.ProgressHandler = new Progress<long>(bytes => progress.ProgressHandler.Report(new DataTransferProgress { BytesTransferred = bytes }));
            }
            try
            {
                using (var stream = File.OpenRead(path))
                {
                    await _blob.UploadAsync(stream, uploadOptions, cancellationToken).ConfigureAwait(false);
                }
            }
            catch (RequestFailedException e) when (e.Status == 409 && options.CreationPreference == StorageResourceCreationPreference.SkipIfExists)
            {
            }
            // This final report gives the file's whole length whether or not TrackBytesTransferred
            // is set; the public library fills BytesTransferred only when it is.
            progress?.ProgressHandler?.Report(new DataTransferProgress { BytesTransferred = new FileInfo(path).Length });
        }
    }
}
