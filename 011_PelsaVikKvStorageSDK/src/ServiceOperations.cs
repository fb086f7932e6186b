/*
 * Gives KvStorage operation classes shared HTTP helpers over one KvStorageClient. Each helper
 * keeps the same order: ConfigureRequest builds a new T and applies the caller's setup,
 * AppendQueryParameters rewrites the URI with the query and tenant id, a message is built for that
 * URI, the request's headers are copied onto it, and it is sent through the client. JSON helpers
 * return the body as a JToken. Downloads stream the body into a caller-supplied stream. Attachment
 * uploads go to blob storage through the client's TransferManager before the parent is flagged.
 */
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.SDK.Extensions;
using System;

namespace PelsaVik.KvStorage.SDK
{
    using Azure;
    using Azure.Storage.Blobs;
    using Azure.Storage.Blobs.Models;
    using Azure.Storage.DataMovement;
    using Azure.Storage.DataMovement.Blobs;
    using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Net.Http;
	using System.Net.Http.Headers;
	using System.Text;
	using System.Threading;
	using System.Threading.Tasks;
	using BlobManagement;
	using Contracts.Parameters;
	using Contracts.Resources;
	using Extensions;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using Operations;
	using PelsaVik.Services.Common.SDK;
	using PelsaVik.Services.Common.SDK.Exceptions;

	public abstract class ServiceOperations
	{
		/// <summary>
		/// A null client is rejected here, so every helper below can use Client without checking
		/// it.
		/// </summary>
		protected ServiceOperations(KvStorageClient client)
		{
			this.Client = client ?? throw new ArgumentNullException(nameof(client));
		}

		protected KvStorageClient Client { get; }

		/// <summary>
		/// A zero-length body that still carries StringContent's default text/plain; charset=utf-8
		/// content type.
		/// </summary>
		protected HttpContent EmptyContent()
		{
			return new StringContent(string.Empty);
		}

		/// <summary>
		/// AppendQueryParameters must run before the message is built, because it replaces uri
		/// through ref. Even with no cfg, the request picks up the tenant id whenever the client
		/// has tenant info.
		/// </summary>
		protected async Task<JToken> GetAsync<T>(Uri uri, Action<T> cfg = null)
			where T : Request, new()
		{
			var request = this.ConfigureRequest(cfg);
			request.AppendQueryParameters(this.Client, ref uri);
			var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);
			request.SetHeaders(httpRequestMessage);
			return await (await this.Client.SendAsync(httpRequestMessage).ConfigureAwait(false)).ReadContentAsync<JToken>().ConfigureAwait(false);
		}

		/// <summary>
		/// Passes disposeStream as true, so the stream from streamFactory is closed once the body
		/// has been copied into it.
		/// </summary>
		protected Task<DownloadStreamResponse> DownloadAttachmentAsync<T>(Uri uri, Func<Stream> streamFactory, Action<T> cfg = null, CancellationToken? cancellationToken = null, IProgress<long> progress = null) where T : Request, new() =>
			this.DownloadAttachmentAsync(
					uri,
					streamFactory,
					cfg,
					cancellationToken,
					progress,
					disposeStream: true);

		/// <summary>
		/// Prepares the GET the same way GetAsync does, but hands the message to DownloadStream
		/// instead of reading JSON. A null token becomes CancellationToken.None.
		/// </summary>
		protected Task<DownloadStreamResponse> DownloadAttachmentAsync<T>(Uri uri, Func<Stream> streamFactory, Action<T> cfg, CancellationToken? cancellationToken, IProgress<long> progress, bool disposeStream) where T : Request, new()
		{
			var request = this.ConfigureRequest(cfg);
			request.AppendQueryParameters(this.Client, ref uri);
			var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);
			request.SetHeaders(httpRequestMessage);
			return this.DownloadStream(
				streamFactory,
				httpRequestMessage,
				progress,
				cancellationToken ?? CancellationToken.None,
				disposeStream);
		}

		/// <summary>
		/// The body is value serialized to JSON, sent as UTF-8 with content type application/json.
		/// The response body is read back as a JToken.
		/// </summary>
		protected async Task<JToken> PutAsync<T>(Uri uri, JToken value, Action<T> cfg = null)
			where T : Request, new()
		{
			var request = this.ConfigureRequest(cfg);
			request.AppendQueryParameters(this.Client, ref uri);
			var httpContent = new StringContent(JsonConvert.SerializeObject(value), Encoding.UTF8, "application/json");
			var httpRequestMessage = new HttpRequestMessage(HttpMethod.Put, uri)
			{
				Content = httpContent,
			};
			request.SetHeaders(httpRequestMessage);
			return await (await this.Client.SendAsync(httpRequestMessage).ConfigureAwait(false)).ReadContentAsync<JToken>().ConfigureAwait(false);
		}

		/// <summary>
		/// Builds a multipart/form-data body with two parts: the JSON-serialized value under the
		/// field name Value, and the stream from AttachmentStreamFactory under Attachment, typed
		/// with the attachment's ContentType.
		/// </summary>
		protected async Task<JToken> PutWithAttachmentAsync<T>(Uri uri, JToken value, AttachmentResource attachment, Action<T> cfg = null)
			where T : Request, new()
		{
			var request = this.ConfigureRequest(cfg);
			request.AppendQueryParameters(this.Client, ref uri);
			var multipartFormDataContent = new MultipartFormDataContent();
			multipartFormDataContent.Add(new StringContent(JsonConvert.SerializeObject(value), Encoding.UTF8, "application/json"), "Value");
			var streamContent = new StreamContent(attachment.AttachmentStreamFactory());
			streamContent.Headers.ContentType = attachment.ContentType;
			var fileName = attachment.AttachmentName;
			if (string.IsNullOrWhiteSpace(fileName))
			{
				// this is a kv requirement, so use it when no filename is supplied
				fileName = "NeedsAFileName";
			}
			multipartFormDataContent.Add(streamContent, "Attachment", fileName);

			var httpRequestMessage = new HttpRequestMessage(HttpMethod.Put, uri)
			{
				Content = multipartFormDataContent,
			};
			request.SetHeaders(httpRequestMessage);
			return await (await this.Client.SendAsync(httpRequestMessage).ConfigureAwait(false)).ReadContentAsync<JToken>().ConfigureAwait(false);
		}

		/// <summary>
		/// Uploads in order. First it gets a blob URI and SAS token from accessKeyUri. Then it
		/// pushes the file to that blob through TransferManager, overwriting any existing blob.
		/// Next it tags the blob with OriginalFileName and its content type. Finally it PUTs
		/// HasAttachment = true to uri, using a fresh request built from the same cfg. Progress is
		/// measured against the local file's length, and any leading '?' is trimmed from the token,
		/// so "?abc" and "abc" give the same blob URI.
		/// </summary>
		protected async Task<PutAttachmentResponse<JToken>> PutAttachmentAsync<T>(Uri uri, Uri accessKeyUri, AttachmentResource attachmentResource, Action<T> cfg = null, CancellationToken? cancellationToken = null,
			IProgress<BlobTransferProgressChangedEventArgs> progress = null)
			where T : Request, new()
		{
			// Get the Access Key
			var cancellation = cancellationToken ?? CancellationToken.None;
			var request = this.ConfigureRequest(cfg);
			request.AppendQueryParameters(this.Client, ref accessKeyUri);
			var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, accessKeyUri);
			request.SetHeaders(httpRequestMessage);
			var accessKeyResponse = await (await this.Client.SendAsync(httpRequestMessage, cancellation).ConfigureAwait(false)).ReadContentAsync<BlobAccessTokenResource>().ConfigureAwait(false);

			// based on https://github.com/Azure/azure-sdk-for-net/blob/Azure.Storage.DataMovement.Blobs_12.12.0-preview.1/sdk/storage/Azure.Storage.DataMovement.Blobs/tests/Samples/DataMovementBlobsSamples.cs
			// Copy the file to temp file storage if we have no path specified, using the stream provided.
			var file = attachmentResource.AttachmentFilePath;
			var isTempFile = false;
			if (string.IsNullOrWhiteSpace(file))
			{
				// Each temp copy gets a GUID name with a .TMP extension in the system temp folder,
				// so concurrent uploads don't share a file.
				file = Path.Combine(Path.GetTempPath(), Path.ChangeExtension(Guid.NewGuid().ToString(), ".TMP"));
				isTempFile = true;
				// These using declarations end at the close of the if block, so the temp file is
				// flushed and closed before FileInfo measures it and the transfer reads it.
				using var fs = File.OpenWrite(file);
				using var sourceStream = attachmentResource.AttachmentStreamFactory();
				await sourceStream.CopyToAsync(fs);
			}

			var sourceProvider = new LocalFilesStorageResourceProvider();
			var destinationProvider = new BlobsStorageResourceProvider(new AzureSasCredential(accessKeyResponse.BlobAccessToken));
			var blob = new BlobClient(new Uri($"{accessKeyResponse.BlobUri}?{accessKeyResponse.BlobAccessToken.TrimStart('?')}"));
			var transferManager = this.Client.TransferManager;

			var transfer = await transferManager.StartTransferAsync(
				sourceProvider.FromFile(file),
				destinationProvider.FromBlob(accessKeyResponse.BlobUri),
				new DataTransferOptions
				{
					// Set the options to overwite when the blob already exists in case there is a a conflict with the byte counting and the API throws an error
					CreationPreference = StorageResourceCreationPreference.OverwriteIfExists,
					// Setup a status update progress reporter
					ProgressHandlerOptions = new ProgressHandlerOptions(
						new UploadProgressAdapter(progress, new FileInfo(file).Length),
						false)
					{
						// make sure to get the bytes changing events as well, not just the status change events
						TrackBytesTransferred = true,
					}
				},
				cancellationToken ?? CancellationToken.None);
			await transfer.WaitForCompletionAsync(cancellationToken ?? CancellationToken.None);

			// Asynchronously add the original filename to a meta-data tag so we can retrieve it later on
			await blob.SetMetadataAsync(new Dictionary<string, string>
			{
				{ "OriginalFileName", attachmentResource.AttachmentName },
			}, cancellationToken: cancellationToken ?? CancellationToken.None);

			// Asynchronously set the content type
			await blob.SetHttpHeadersAsync(
				new BlobHttpHeaders { ContentType = attachmentResource.ContentType?.ToString() },
				cancellationToken: cancellationToken ?? CancellationToken.None);

			// Clean-up our temp file in case we used one
			if (isTempFile)
			{
				// Reached only after the transfer, metadata and content-type steps complete. A
				// file named by AttachmentFilePath is never deleted.
				try
				{
					File.Delete(file);
				}
				catch
				{
					// each erro on the delete or anything else should not matter
				}
			}

			// The attachment has been uploaded, now we must update the parent asset to let it know an attachment exists
			request = this.ConfigureRequest(cfg);
			request.AppendQueryParameters(this.Client, ref uri);
			var httpContent = new StringContent(JsonConvert.SerializeObject(new UpdateAttachmentFlagParameters { HasAttachment = true }), Encoding.UTF8, "application/json");
			httpRequestMessage = new HttpRequestMessage(HttpMethod.Put, uri)
			{
				Content = httpContent,
			};
			request.SetHeaders(httpRequestMessage);
			var updateResponse = await this.Client.SendAsync(httpRequestMessage, cancellation).ConfigureAwait(false);
			var updateResult = await updateResponse.ReadContentAsync<JToken>().ConfigureAwait(false);
			return new PutAttachmentResponse<JToken>(updateResponse, updateResult);
		}

		/// <summary>
		/// A 404 counts as already gone: the method returns true on a success status, false on
		/// NotFound, and throws DetailedHttpRequestException for any other status.
		/// </summary>
		protected async Task<bool> DeleteAsync<T>(Uri uri, Action<T> cfg = null)
			where T : Request, new()
		{
			var request = this.ConfigureRequest(cfg);
			request.AppendQueryParameters(this.Client, ref uri);
			var httpRequestMessage = new HttpRequestMessage(HttpMethod.Delete, uri);
			request.SetHeaders(httpRequestMessage);
			var response = await this.Client.SendAsync(httpRequestMessage).ConfigureAwait(false);
			if (!response.IsSuccessStatusCode && response.StatusCode != HttpStatusCode.NotFound)
			{
				throw new DetailedHttpRequestException(response);
			}
			return response.IsSuccessStatusCode;
		}

		/// <summary>
		/// Drops one trailing slash from uri, joins it with each segment's ToString using '/', and
		/// escapes the result. For example, base items/ with segments 5 and "a b" gives
		/// items/5/a%20b. EscapeUriString leaves '/' and '?' alone, so a segment containing them
		/// adds path levels or starts a query. A null segment throws on ToString.
		/// </summary>
		protected Uri CreateUri(Uri uri, params object[] pathSegments)
		{
			var baseUri = ServiceOperations.RemoveTrailingWhack(uri);
			var absoluteUri = string.Join("/", new[] { baseUri }.Concat(pathSegments)
				.Select(x => x.ToString()));
			return new Uri(Uri.EscapeUriString(absoluteUri), UriKind.RelativeOrAbsolute);
		}

		/// <summary>
		/// Removes at most one slash, so a// becomes a/. Null or empty input yields an empty
		/// relative Uri.
		/// </summary>
		protected static Uri RemoveTrailingWhack(Uri uri)
		{
			var uriAbsolutePath = uri?.OriginalString ?? string.Empty;
			if (!string.IsNullOrEmpty(uriAbsolutePath) && uriAbsolutePath.EndsWith("/"))
			{
				uriAbsolutePath = uriAbsolutePath.Remove(uriAbsolutePath.Length - 1, 1);
			}

			return new Uri(uriAbsolutePath, UriKind.RelativeOrAbsolute);
		}

		/// <summary>
		/// A base ending in '/' keeps its last segment when a relative reference is resolved
		/// against it: api/ plus x gives api/x, while api plus x gives x. Empty input stays empty.
		/// </summary>
		protected static Uri AppendTrailingWhack(Uri uri)
		{
			var uriAbsolutePath = uri?.OriginalString ?? string.Empty;
			if (!string.IsNullOrEmpty(uriAbsolutePath) && !uriAbsolutePath.EndsWith("/"))
			{
				uriAbsolutePath += "/";
			}

			return new Uri(uriAbsolutePath, UriKind.RelativeOrAbsolute);
		}

		/// <summary>
		/// Each call builds a new T, so parameters and headers set for one HTTP call do not carry
		/// into the next. A null fn returns the request as T's constructor left it.
		/// </summary>
		protected T ConfigureRequest<T>(Action<T> fn)
			where T : Request, new()
		{
			var request = new T();

			if (fn != null)
			{
				fn(request);
			}

			return request;
		}

		/// <summary>
		/// ResponseHeadersRead lets the body be streamed into the caller's stream instead of being
		/// buffered first. The 81920 default matches Stream.CopyTo's default buffer size.
		/// </summary>
		private async Task<DownloadStreamResponse> DownloadStream(Func<Stream> streamFactory, HttpRequestMessage httpRequest, IProgress<long> progress, CancellationToken cancellationToken, bool disposeStream, int bufferSize = 81920)
		{
			using var responseMessage = await this.Client.SendAsync(httpRequest, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
			// streamFactory is not called on this path, so no output stream is created.
			if (responseMessage.StatusCode == HttpStatusCode.NotModified)
			{
				// The caller's copy is current (If-None-Match): nothing is written.
				return new DownloadStreamResponse(responseMessage, null);
			}
			// Any other non-success status throws before streamFactory is called.
			if (!responseMessage.IsSuccessStatusCode)
			{
				throw new DetailedHttpRequestException(responseMessage);
			}

			var inStream = await responseMessage.Content.ReadAsStreamAsync().ConfigureAwait(false);
			var outStream = WriteToStream(inStream, streamFactory, progress, cancellationToken, disposeStream, bufferSize);
			return new DownloadStreamResponse(responseMessage, outStream);
		}

		/// <summary>
		/// Calls the factory once and copies the whole body into its stream. A factory returning
		/// null skips the copy and null is returned. A null reporter is replaced by a
		/// Progress&lt;long&gt; with no handler.
		/// </summary>
		private static Stream WriteToStream(Stream inStream, Func<Stream> outStreamFactory, IProgress<long> progress, CancellationToken cancellationToken, bool disposeStream, int bufferSize)
		{
			if (disposeStream)
			{
				// The output stream is disposed as soon as this block exits, so the returned
				// reference cannot be used for further reads or writes.
				using var outStream = outStreamFactory();
				if (outStream != null)
				{
					inStream.CopyToWithProgress(outStream, bufferSize, cancellationToken, progress ?? new Progress<long>());
				}

				return outStream;
			}
			else
			{
				// Here the stream stays open and the caller becomes responsible for disposing it.
				var outStream = outStreamFactory();
				if (outStream != null)
				{
					inStream.CopyToWithProgress(outStream, bufferSize, cancellationToken, progress ?? new Progress<long>());
				}

				return outStream;
			}
		}
	}
}
