/*
 * Carries the query parameters and headers for one HTTP call. Callers fill Parameters and Headers.
 * Before sending, AppendQueryParameters folds the parameters, plus the client's tenant id, into
 * the URI, and SetHeaders copies the headers onto the outgoing message.
 */
using System.Collections.Generic;
using System.Net.Http;

namespace PelsaVik.KvStorage.SDK
{
	using System;
	using System.Collections.ObjectModel;
	using System.Linq;
	using PelsaVik.Services.Common.SDK;

	public abstract class Request
	{
		internal void AppendQueryParameters(ServiceClientBase client, ref Uri uri)
		{
			if (client.TenantInfo != null)
			{
				// Set is used rather than Add, so appending twice on the same request overwrites
				// tenantId instead of throwing on a duplicate key.
				this.Parameters.Set("tenantId", client.TenantInfo.TenantId);
			}

			var query = this.Parameters.ToQueryString();
			// With an empty query the URI is left exactly as passed in and is not resolved against
			// the service URL here.
			if (!string.IsNullOrEmpty(query))
			{
				var uriVal = uri?.OriginalString ?? string.Empty;
				uriVal += "?" + query;

				if (client.ServiceResource != null)
				{
					uri = new Uri(client.ServiceResource.Url, new Uri(uriVal, UriKind.RelativeOrAbsolute));
				}
				else
				{
					uri = new Uri(uriVal, UriKind.RelativeOrAbsolute);
				}
			}
		}

		/// <summary>
		/// Headers are added to the request headers, not the content headers, so content headers
		/// such as Content-Type are rejected by HttpRequestHeaders and cannot be passed this way.
		/// </summary>
		internal void SetHeaders(HttpRequestMessage httpRequestMessage)
		{
			foreach (var pair in this.Headers)
			{
				httpRequestMessage.Headers.Add(pair.Key, pair.Value);
			}
		}

		internal IReadOnlyDictionary<string, string> GetParameters() => new ReadOnlyDictionary<string, string>(
			this
				.Parameters
				.ToDictionary(k => k.Key, e => e.Value));

		protected HttpHeaderCollection Headers { get; } = new HttpHeaderCollection();

		protected ParameterCollection Parameters { get; } = new ParameterCollection();
	}
}
