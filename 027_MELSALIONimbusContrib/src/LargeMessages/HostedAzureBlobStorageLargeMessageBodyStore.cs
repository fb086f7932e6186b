/*
 * Large message body store backed by Azure blob storage, with one container per tenant. Store
 * uploads the bytes under a date-based key and returns the blob URI with a read and delete shared
 * access signature appended. Retrieve and Delete take that URI and work on the blob directly.
 * Account, client and container are created lazily in a chain, so the connection string is parsed
 * and the container is created only on the first Store.
 */
using Nimbus;
using Nimbus.Interceptors.Inbound;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Common.Logging;
using System.Diagnostics.CodeAnalysis;
using Nimbus.PropertyInjection;
using MELSALIO.Nimbus.Contrib.Sanitizers;
using Nimbus.ConcurrentCollections;

namespace MELSALIO.Nimbus.Contrib.LargeMessages
{
	public class HostedAzureBlobStorageLargeMessageBodyStore : ILargeMessageBodyStore
	{
		private readonly ILog _log;
		private readonly AzureBlobStorageSanitizer _sanitizer;

		private readonly ThreadSafeLazy<CloudStorageAccount> _storageAccount;
		private readonly ThreadSafeLazy<CloudBlobClient> _blobClient;
		/// <summary>
		/// Each lazy depends on the one above it: the container factory reads the client, and the
		/// client factory reads the account.
		/// </summary>
		private readonly ThreadSafeLazy<CloudBlobContainer> _blobContainer;

		/// <remarks>
		/// We do not wish to be a singleton because we need to support queries of the large body store into other (arbitrary) tenants.
		/// </remarks>
		[SuppressMessage("ReSharper", "PassStringConcatenationToMemberCheck")]
		public HostedAzureBlobStorageLargeMessageBodyStore(ILog log, string storageConnectionString, string tenantId)
		{
			_log = log;
			_sanitizer = new AzureBlobStorageSanitizer();

			_storageAccount = new ThreadSafeLazy<CloudStorageAccount>(() => CloudStorageAccountFactory(storageConnectionString));
			_blobClient = new ThreadSafeLazy<CloudBlobClient>(CloudBlobClientFactory);
			// The lambdas capture the connection string and tenant id, and nothing is validated
			// until a Value is first read.
			_blobContainer = new ThreadSafeLazy<CloudBlobContainer>(() => CloudBlobContainerFactory(tenantId));
		}

		public async Task<string> Store(string messageId, byte[] messageBodyBytes, DateTimeOffset expiresAfter)
		{
			// Year 1 is the default DateTimeOffset, so a missing expiry is replaced with 24 hours
			// from now.
			if (expiresAfter.Year == 1)
			{
				expiresAfter = DateTimeOffset.UtcNow.AddHours(24);
			}

			var key = GenerateStorageKey(messageId, expiresAfter);
			var blob = _blobContainer.Value.GetBlockBlobReference(key);

			_log.DebugFormat("Writing large message blob {0}", blob.Uri);

			await blob.UploadFromByteArrayAsync(messageBodyBytes, 0, messageBodyBytes.Length);

			// Blob is a private container; what are the chances of sending messages to an unintended recipient?
			var sharedAccessSignature = blob.GetSharedAccessSignature(new SharedAccessBlobPolicy
			{
				SharedAccessStartTime = DateTimeOffset.UtcNow.AddMinutes(-5),
				SharedAccessExpiryTime = expiresAfter > DateTimeOffset.UtcNow.AddHours(24) ? expiresAfter : DateTimeOffset.UtcNow.AddHours(24),
				Permissions = SharedAccessBlobPermissions.Read | SharedAccessBlobPermissions.Delete
			});

			// The query string appended here carries the credentials, so the returned string is
			// all a receiver needs.
			return blob.Uri + sharedAccessSignature;
		}

		private string GenerateStorageKey(string messageId, DateTimeOffset expiresAfter)
		{
			var expiryDate = expiresAfter.ToUniversalTime();
			// Keys are grouped by UTC expiry: a year folder, then a four-digit month and day
			// folder, then the message id.
			return $"MessageBodies/{expiryDate:yyyy/MMdd}/{messageId}";
		}

		public async Task<byte[]> Retrieve(string blobId)
		{
			// Only the URI is used here; the tenant container and the account are not touched, so
			// a URI pointing at another tenant's blob also works.
			var blob = new CloudBlockBlob(new Uri(blobId));

			_log.DebugFormat("Reading large message blob {0}", blob.Uri);

			using (var ms = new MemoryStream())
			{
				await blob.DownloadToStreamAsync(ms);
				// GetBuffer may return an array longer than the data, so only the first Length
				// bytes are copied out.
				return ms.GetBuffer().Take((int)ms.Length).ToArray();
			}
		}

		public async Task Delete(string blobId)
		{
			var blob = new CloudBlockBlob(new Uri(blobId));

			_log.DebugFormat("Deleting large message blob {0}", blob.Uri);

			await blob.DeleteAsync();
		}

		private CloudStorageAccount CloudStorageAccountFactory(string connectionString)
		{
			return CloudStorageAccount.Parse(connectionString);
		}

		private CloudBlobClient CloudBlobClientFactory()
		{
			return _storageAccount.Value.CreateCloudBlobClient();
		}

		private CloudBlobContainer CloudBlobContainerFactory(string tenantId)
		{
			var containerName = tenantId;
			// The raw tenant id is sanitized so it forms a valid container name.
			containerName = _sanitizer.SanitizeContainerName(containerName);

			var container = _blobClient.Value.GetContainerReference(containerName);

			try
			{
				// This blocks synchronously because it runs inside the lazy factory, which cannot
				// await.
				container.CreateIfNotExistsAsync().GetAwaiter().GetResult();
			}
			catch (Exception e)
			{
				// The error is wrapped with the container name, and the original exception is kept
				// as the inner exception.
				throw new Exception($"Error creating Azure BLOB storage container {containerName}", e);
			}
			return container;
		}

	}
}
