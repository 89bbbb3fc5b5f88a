namespace Common.Contracts.Models
{
    /// <summary>
    /// The OpenID Connect client settings used to sign in.
    /// </summary>
    public class IdentityServerConfiguration
    {
        public string Authority { get; set; }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public string Scope { get; set; }

        public string RedirectUri { get; set; }

        public string PostLogoutRedirectUri { get; set; }
    }
}
