/*
 * Groups the single sign-on constants: the OAuth scope, two check keys and relative endpoint
 * paths, all compile-time strings.
 */
namespace RenlaVik.Settings
{
    public class SSOConstants
    {
        /// <summary>
        /// Space-separated OpenID Connect scopes; offline_access requests a refresh token.
        /// </summary>
        public const string Scope = "openid profile email offline_access";
        public const string OptimalCheckKey = "theoptimalcloud";
        public const string AzureCheckKey = "login.microsoftonline.";
        public const string OptimalAuthorizationEndPoint = "/ofis/";
        public const string OptimalTokenEndPoint = "/ofisid/api/access";
        public const string OptimalUserInfoEndPoint = "/ofisid/api/userprofile";
        public const string OptimalJwksUri = "/ofisid/api/jwks";
    }
}
