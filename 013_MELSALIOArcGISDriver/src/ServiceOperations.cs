using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using MELSALIO.ArcGIS.Driver.Authentication;
using MELSALIO.ArcGIS.Driver.Extensions;
using MELSALIO.ArcGIS.Driver.ResourceObjects;

namespace MELSALIO.ArcGIS.Driver
{
	/// <summary>
	/// Provides service operations methods for working with ArcGIS services.
	/// </summary>
	/// <seealso cref="MELSALIO.ArcGIS.Driver.ServiceOperations" />
	public abstract class ServiceOperations
    {
	    /// <summary>
	    /// Initializes a new instance of the <see cref="ServiceOperations"/> class.
	    /// </summary>
	    /// <param name="client">The client.</param>
	    /// <exception cref="System.ArgumentNullException">client</exception>
	    protected ServiceOperations(ArcGisClient client)
	    {
		    if (client == null)
		    {
			    throw new ArgumentNullException(nameof(client));
		    }

		    Client = client;
	    }

	    /// <summary>
	    /// Gets the arc gis client.
	    /// </summary>
	    /// <value>
	    /// The arc gis client.
	    /// </value>
	    protected ArcGisClient Client { get; }

	    /// <summary>
	    /// Creates an empty <see cref="HttpContent"/> instance.
	    /// </summary>
	    /// <returns>An <see cref="HttpContent"/> instance representing an empty string.</returns>
	    protected HttpContent EmptyContent()
	    {
		    return new StringContent(String.Empty);
	    }

		protected async Task<Stream> GetStreamAsync<T>(Uri uri, Action<T> req = null) where T : Request, new()
		{
			// The trailing slash is removed first, so cached tokens and later path joins see one
			// form of the address.
			uri = NormalizeUri(uri);
			var request = ConfigureRequest(req);

			// A cached token is applied before the first attempt, so a fresh token is only fetched
			// when the server rejects this one.
			var auth = request.Authenticator;
			if (auth != null)
			{
				var cachedToken = await auth.GetCachedToken(uri);
				if (cachedToken != null)
				{
					request.Token(cachedToken);
				}
			}

			var resp = await RetryIfTokenRequiredAsync(uri, request,
				async () =>
				{
					// This runs inside the retried delegate, so the retry sends the query again
					// with whatever token was set after the first failure.
					request.AppendQueryParameters(ref uri);
					var response = await Client.Http.GetAsync(uri).ConfigureAwait(false);
					// Only this stream variant turns an HTTP failure status into an exception; the
					// JSON variants read the body and rely on its error object instead.
					response.EnsureSuccessStatusCode();
					var mediaType = response.Content.Headers.ContentType.MediaType.ToLowerInvariant();
					// Only JSON and plain text bodies are parsed, so an image body is kept unread
					// for the caller as a stream.
					if (mediaType == "application/json" || mediaType == "text/plain") // text/plain seems to happen when the message is a bad token
					{
						var jo = await response.ReadContentAsync<JToken>().ConfigureAwait(false);
						return new ResponseWithJsonContent(response, jo);
					}
					// A null JSON body means neither the retry check nor the error check can
					// trigger.
					return new ResponseWithJsonContent(response, null);
				});

			// Runs after the retry, so only the final attempt's error object is thrown.
			ThrowIfAgsErrorResponse(resp.JsonContent, uri);

			// The stream belongs to the response, which stays open; the caller must dispose the
			// stream.
			return await resp.Response.Content.ReadAsStreamAsync();
		}

		/// <summary>
		/// Sends a HTTP Get request, processes the response, and returns a <see cref="JToken"/>.
		/// </summary>
		/// <typeparam name="T">The <see cref="Request"/></typeparam>
		/// <param name="uri">The uri.</param>
		/// <param name="req">The req.</param>
		/// <returns></returns>
		protected async Task<JToken> GetAsync<T>(Uri uri, Action<T> req = null) where T : Request, new()
		{
			uri = NormalizeUri(uri);
			var request = ConfigureRequest(req);

			var auth = request.Authenticator;
			if (auth != null)
			{
				var cachedToken = await auth.GetCachedToken(uri);
				if (cachedToken != null)
				{
					request.Token(cachedToken);
				}
			}

			var resp = await RetryIfTokenRequiredAsync(uri, request,
				async () =>
				{
					request.AppendQueryParameters(ref uri);
					var response = await Client.Http.GetAsync(uri).ConfigureAwait(false);
					var jo = await response.ReadContentAsync<JToken>().ConfigureAwait(false);
					return new ResponseWithJsonContent(response, jo);
				});

			ThrowIfAgsErrorResponse(resp.JsonContent, uri);

			return resp.JsonContent;
		}

		/// <summary>
		/// Sends a HTTP Post request, processes the response, and returns a <see cref="JToken"/>.
		/// </summary>
		/// <typeparam name="T">The <see cref="Request"/></typeparam>
		/// <param name="uri">The uri.</param>
		/// <param name="req">The req.</param>
		/// <returns></returns>
		protected async Task<JToken> PostAsync<T>(Uri uri, Action<T> req = null) where T : Request, new()
		{
			uri = NormalizeUri(uri);
			var request = ConfigureRequest(req);

			var auth = request.Authenticator;
			if (auth != null)
			{
				var cachedToken = await auth.GetCachedToken(uri);
				if (cachedToken != null)
				{
					request.Token(cachedToken);
				}
			}

			var resp = await RetryIfTokenRequiredAsync(uri, request,
				async () =>
				{
					// The form body is rebuilt on every attempt so a token set before the retry is
					// included.
					var content = request.AsFormUrlEncodedContent();
					var response = await Client.Http.PostAsync(uri, content).ConfigureAwait(false);
					var jo = await response.ReadContentAsync<JToken>().ConfigureAwait(false);
					return new ResponseWithJsonContent(response, jo);
				});

			ThrowIfAgsErrorResponse(resp.JsonContent, uri);

			return resp.JsonContent;
		}

	    /// <summary>
	    /// Creates the URI.
	    /// </summary>
	    /// <param name="uri">The URI.</param>
	    /// <param name="pathSegments">The path segments.</param>
	    /// <returns></returns>
	    protected Uri CreateUri(Uri uri, params object[] pathSegments)
		{
			var normalized = NormalizeUri(uri);
			var segments = (new[] {normalized}).Concat(pathSegments).Select(x => x.ToString());
		    // The whole joined string is escaped once, so segments must not already be escaped or
		    // their percent signs are escaped again.
		    return new Uri(Uri.EscapeUriString(String.Join("/", segments)));
		}

		private async Task<ResponseWithJsonContent> RetryIfTokenRequiredAsync<T>(Uri uri, T request,
			Func<Task<ResponseWithJsonContent>> execute) where T : Request, new()
		{
			// The request runs at most twice: once here and once more after an invalid-token
			// error.
			var resp = await execute().ConfigureAwait(false);
			var jo = resp.JsonContent;
			if (jo != null && jo.Type == JTokenType.Object)
			{
				var error = jo["error"];
				if (error != null)
				{
					// The error must carry a numeric code; this cast throws if the code is missing
					// or not a number.
					var code = (int) error["code"];
					// Codes 498 and 499 mark an invalid or missing token; any other error is left
					// for the caller to throw.
					if (code == 499 || code == 498)
					{
						// cached token must not have been valid.
						if (request.Authenticator != null)
						{
							// A fresh token is fetched here even though the cached one was already
							// applied; if none comes back, the retry reuses the old token.
							var token = await request.Authenticator.AuthenticateAsync(uri);
							if (token != null)
							{
								request.Token(token);
							}
						}

						// The retry happens even without an authenticator, so it sends an
						// identical request.
						resp = await execute().ConfigureAwait(false);
					}
				}
			}
			return resp;
		}

		protected static void ThrowIfAgsErrorResponse(JToken jo, Uri uri)
		{
			if (jo != null && jo.Type == JTokenType.Object)
			{
				var error = jo["error"];
				if (error != null)
				{
					// this request did not result in an HTTP error (i.e. no 404 or 500) but the body of the response
					// contains the {"error":{...}} property; it means that while the request may have been properly
					// formatted, the server was unable to process it.

					var errorResponse = error.ToObject<global::MELSALIO.ArcGIS.Driver.ResourceObjects.Error>();

					// The whole JSON body goes with the exception so callers can inspect fields
					// beyond the parsed error.
					throw new ArcGisException(errorResponse, uri, jo);
				}
			}
		}

		protected static Uri NormalizeUri(Uri uri)
		{
			// A null or empty address reaches the Uri constructor as an empty string, which
			// throws.
			string url = (uri == null) ? String.Empty : uri.OriginalString;
			if (!String.IsNullOrEmpty(url))
			{
				if (url.EndsWith("/"))
				{
					// Removes only one trailing slash, so "a//" becomes "a/".
					url = url.Remove(url.Length - 1, 1);
				}
			}
			return new Uri(url);
		}

		/// <summary>
		/// Configures a <see cref="Request"/> using the SDKs defaults, then the user's.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="fn">The user function.</param>
		/// <returns></returns>
		protected T ConfigureRequest<T>(Action<T> fn) where T : Request, new()
	    {
		    // Order matters: the client authenticator, then client defaults, then the caller's
		    // action, so callers can override both.
		    var req = new T();
		    req.UseAuthenticator(Client.Authenticator);
		    req.InitializeWithDefaults(Client.Defaults);
		    if (fn != null)
		    {
			    fn(req);
		    }
		    return req;
	    }

		internal class ResponseWithJsonContent
		{
			public ResponseWithJsonContent(HttpResponseMessage response, JToken jsonContent)
			{
				if (response == null)
				{
					throw new ArgumentNullException(nameof(response));
				}
				Response = response;
				JsonContent = jsonContent;
			}

			public HttpResponseMessage Response { get; }
			public JToken JsonContent { get; }
		}
    }
}
