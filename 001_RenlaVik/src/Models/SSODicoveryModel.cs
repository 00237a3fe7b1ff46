/*
 * Target for an OpenID Connect discovery document. JsonProperty names map issuer,
 * authorization_endpoint, token_endpoint, userinfo_endpoint and jwks_uri onto the five properties.
 */
using System.IdentityModel.Tokens.Jwt;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;

namespace RenlaVik.Models
{
   public class SSODicoveryModel
    {

        [JsonProperty(PropertyName = "issuer")]
        public string IssuerName { get; set; }
        [JsonProperty(PropertyName = "authorization_endpoint")]
        public string AuthorizationEndPoint { get; set; }
        [JsonProperty(PropertyName = "token_endpoint")]
        public string TokenEndPoint { get; set; }
        [JsonProperty(PropertyName = "userinfo_endpoint")]
        public string UserInfoEndPoint { get; set; }
        [JsonProperty(PropertyName = "jwks_uri")]
        public string JwksUri { get; set; }
    }

}
