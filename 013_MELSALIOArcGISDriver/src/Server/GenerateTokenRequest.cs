using System;
using MELSALIO.ArcGIS.Driver.ResourceObjects;

namespace MELSALIO.ArcGIS.Driver.Server
{
	/// <summary>
	/// Represents the request parameters for generating tokens.
	/// </summary>
	public class GenerateTokenRequest : Request
	{
		/// <summary>
		/// Sets the username parameter.
		/// The username of a user in the portal.
		/// </summary>
		/// <param name="username">The username.</param>
		public void Username(string username)
		{
			Parameters.Set("username", username);
		}

		/// <summary>
		/// Sets the password parameter.
		/// The password of a user in the portal.
		/// </summary>
		/// <param name="password">The password.</param>
		public void Password(string password)
		{
			Parameters.Set("password", password);
		}

		/// <summary>
		/// Sets the client parameter.
		/// The client that is performing operation.
		/// Used during token generation so that the token may only be utilized by the client that originally requested it.
		/// </summary>
		/// <param name="client">The client id.</param>
		public void Client(ClientIdType client)
		{
			Parameters.Set("client", client);
		}

		/// <summary>
		/// Sets the referer parameter.
		/// The referer applies to generated tokens.
		/// A token can only be used to access a resource serving the specified referer.
		/// </summary>
		/// <param name="referer">The referer.</param>
		public void Referer(Uri referer)
		{
			Parameters.Set("referer", referer?.OriginalString);
		}

		/// <summary>
		/// Sets the expiration parameter (in minutes).
		/// Specifies how long the generated token is valid for and defaults to 60 minutes.
		/// </summary>
		/// <param name="expiration">The expiration.</param>
		public void Expiration(int expiration)
		{
			Parameters.Set("expiration", expiration);
		}

		/// <summary>
		/// Sets the expiration parameter (in minutes), converted from a timespan.
		/// Specifies how long the generated token is valid for and defaults to 60 minutes.
		/// </summary>
		/// <param name="expiration">The expiration.</param>
		public void Expiration(TimeSpan expiration)
		{
			// Whole minutes only: 90 seconds becomes 1 and anything under a minute becomes 0.
			Parameters.Set("expiration", (int)expiration.TotalMinutes);
		}

		/// <summary>
		/// Sets the server URL parameter.
		/// A URL that represents an ArcGIS Server endpoint the token is being requested for.
		/// </summary>
		/// <param name="serverUrl">The server URL.</param>
		public void ServerUrl(Uri serverUrl)
		{
			Parameters.Set("serverURL", serverUrl?.OriginalString);
		}

		/// <summary>
		/// Sets the token parameter for token refresh capability.
		/// This token is used to generate a new token with a new expiration time.You will be able to use the
		/// same options as the previous token and lengthen its life by specifying a new expiration.
		/// Specify a token whose expiration has not passed using this request parameter.
		/// Note: The expiration parameter may also be used in conjunction with the token parameter.
		/// </summary>
		/// <param name="token">The authentication token.</param>
		public void Token(AuthenticationToken token)
		{
			// Throws if token is null; only the token text is sent.
			Parameters.Set("token", token.Token);
		}
	}
}
