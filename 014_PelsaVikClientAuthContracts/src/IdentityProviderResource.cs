/*
 * Identity-provider details for a user, mapped by Newtonsoft.Json to the snake_case names given in
 * each attribute. The exception is isSocial, which is camel case; if that field is missing, it
 * deserializes to false.
 */
using Newtonsoft.Json;

namespace PelsaVik.Client.Auth.Contracts
{
  public class IdentityProviderResource
  {
    [JsonProperty("provider")]
    public string? Provider { get; set; }

    [JsonProperty("access_token")]
    public string? AccessToken { get; set; }

    [JsonProperty("refresh_token")]
    public string? RefreshToken { get; set; }

    [JsonProperty("user_id")]
    public string? UserId { get; set; }

    [JsonProperty("connection")]
    public string? Connection { get; set; }

    [JsonProperty("isSocial")]
    public bool IsSocial { get; set; }
  }
}
