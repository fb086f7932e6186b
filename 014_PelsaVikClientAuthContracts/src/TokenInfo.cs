/*
 * Tokens held for one API, together with the access token's expiry and the authentication time;
 * any token may be null.
 */
using System;

namespace PelsaVik.Client.Auth.Contracts
{
  public class TokenInfo
  {
    public string? AccessToken { get; set; }

    public string? RefreshToken { get; set; }

    public string? IdentityToken { get; set; }

    public DateTime AccessTokenExpiration { get; set; }

    public DateTime AuthenticationTime { get; set; }
  }
}
