using System.Collections.Generic;

namespace PelsaVik.Services.Common.SDK.Authentication
{
    /// <summary>
    /// Signs in as a user with an e-mail and password (password grant).
    /// </summary>
    public class UsernamePasswordAuthenticator : TokenAuthenticator
    {
        private readonly string _email;
        private readonly string _password;
        private readonly string _clientId;

        public UsernamePasswordAuthenticator(string email, string password, string clientId, string domain)
            : base(domain, null)
        {
            _email = email;
            _password = password;
            _clientId = clientId;
        }

        protected override IDictionary<string, string> TokenRequest() => new Dictionary<string, string>
        {
            ["grant_type"] = "password",
            ["username"] = _email,
            ["password"] = _password,
            ["client_id"] = _clientId,
            ["scope"] = "openid"
        };
    }
}
