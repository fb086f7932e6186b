using Microsoft.WindowsAzure.Storage.Blob;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Common.Logging;
using Nimbus;

namespace MELSALIO.Nimbus.Contrib.LargeMessages
{
	/// <summary>
	/// A read and delete store only; it works with signed blob URLs produced elsewhere and cannot
	/// store bodies itself.
	/// </summary>
	public class OnSiteAzureBlobStorageLargeMessageBodyStore : ILargeMessageBodyStore
	{
		private readonly ILog _log;

		/// <remarks>
		/// We do not wish to be a singleton because we need to support queries of the large body store into other (arbitrary) tenants.
		/// </remarks>
		public OnSiteAzureBlobStorageLargeMessageBodyStore(ILog log)
		{
			_log = log;
		}

		public Task<string> Store(string messageId, byte[] messageBodyBytes, DateTimeOffset expiresAfter)
		{
			// Sending large messages through this store always fails.
			throw new NotSupportedException();
		}

		public async Task<byte[]> Retrieve(string blobId)
		{
			var blob = new CloudBlockBlob(new Uri(blobId));

			_log.DebugFormat("Reading large message blob {0}", blob.Uri);

			using (var ms = new MemoryStream())
			{
				await blob.DownloadToStreamAsync(ms);
				return ms.GetBuffer().Take((int)ms.Length).ToArray();
			}
		}

		public async Task Delete(string blobId)
		{
			var blob = new CloudBlockBlob(new Uri(blobId));

			_log.DebugFormat("Deleting large message blob {0}", blob.Uri);

			await blob.DeleteAsync();
		}

	}
}
