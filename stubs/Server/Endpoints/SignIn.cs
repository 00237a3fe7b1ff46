// Stand-in for a company's sign-in provider (OpenID Connect), plain: it signs in the seeded SSO
// user named in login_hint without asking for a password.
using System.IdentityModel.Tokens.Jwt;
using System.Security.Cryptography;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using RenlaVik.Settings;

namespace RenlaVik.Server.Endpoints
{
    /// <summary>
    /// An OpenID Connect provider at /sso: discovery document, signing keys (RS256), authorize
    /// (authorization code with PKCE), token (code and refresh token grants), user info and end
    /// session. Its clients are the client ids and redirect URIs of the seeded SSO users.
    /// </summary>
    public static class SignIn
    {
        private class Grant
        {
            public UserRecord User { get; set; }
            public string ClientId { get; set; }
            public string RedirectUri { get; set; }
            public string CodeChallenge { get; set; }
            public string CodeChallengeMethod { get; set; }
            public string Nonce { get; set; }
            public DateTime Expires { get; set; }
        }

        public static void Map(RouteGroupBuilder sso, ServerState state)
        {
            var issuer = new Uri(APISettings.API_BASE_URL).GetLeftPart(UriPartial.Authority) + "/sso";
            var key = new RsaSecurityKey(RSA.Create(2048)) { KeyId = Guid.NewGuid().ToString("N") };
            var codes = new Dictionary<string, Grant>();
            var accessTokens = new Dictionary<string, Grant>();
            var refreshTokens = new Dictionary<string, Grant>();

            sso.MapGet("/.well-known/openid-configuration", () => Api.Json(new Dictionary<string, object>
            {
                ["issuer"] = issuer,
                ["authorization_endpoint"] = issuer + "/authorize",
                ["token_endpoint"] = issuer + "/token",
                ["userinfo_endpoint"] = issuer + "/userinfo",
                ["jwks_uri"] = issuer + "/jwks",
                ["end_session_endpoint"] = issuer + "/endsession",
                ["response_types_supported"] = new[] { "code" },
                ["grant_types_supported"] = new[] { "authorization_code", "refresh_token" },
                ["subject_types_supported"] = new[] { "public" },
                ["id_token_signing_alg_values_supported"] = new[] { "RS256" },
                ["code_challenge_methods_supported"] = new[] { "S256", "plain" },
                ["scopes_supported"] = new[] { "openid", "profile", "email", "offline_access" }
            }));

            sso.MapGet("/jwks", () =>
            {
                var parameters = key.Rsa.ExportParameters(false);
                return Api.Json(new
                {
                    keys = new[]
                    {
                        new { kty = "RSA", use = "sig", alg = "RS256", kid = key.KeyId, n = Base64UrlEncoder.Encode(parameters.Modulus), e = Base64UrlEncoder.Encode(parameters.Exponent) }
                    }
                });
            });

            // Signs in the SSO user named in login_hint and sends the browser back with a code;
            // an unknown user is sent back with error=access_denied.
            sso.MapGet("/authorize", (HttpRequest request) =>
            {
                var query = request.Query;
                string clientId = query["client_id"], redirectUri = query["redirect_uri"], loginHint = query["login_hint"];
                var clientUsers = state.Users.Where(u => u.SSOFlag && u.SSOMobile_ClientId == clientId).ToList();
                if (string.IsNullOrEmpty(clientId) || clientUsers.All(u => u.SSOMobile_RedirectLoginUri != redirectUri))
                {
                    return Results.BadRequest("Unknown client_id or redirect_uri");
                }
                var user = clientUsers.FirstOrDefault(u => string.Equals(u.UserName, loginHint, StringComparison.OrdinalIgnoreCase));
                // The scope parameter is never read here, so a request without openid still gets a
                // code. An OpenID Connect provider requires the openid scope.
                if (user == null || query["response_type"] != "code")
                {
                    return Results.Redirect(WithQuery(redirectUri, ("error", user == null ? "access_denied" : "unsupported_response_type"), ("state", query["state"])));
                }
                var code = NewSecret();
                codes[code] = new Grant
                {
                    User = user,
                    ClientId = clientId,
                    RedirectUri = redirectUri,
                    CodeChallenge = query["code_challenge"],
                    CodeChallengeMethod = query["code_challenge_method"],
                    Nonce = query["nonce"],
                    Expires = DateTime.UtcNow.AddMinutes(5)
                };
                return Results.Redirect(WithQuery(redirectUri, ("code", code), ("state", query["state"])));
            });

            sso.MapPost("/token", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                Grant grant;
                if (form["grant_type"] == "authorization_code")
                {
                    if (!codes.Remove(form["code"].ToString(), out grant) || grant.Expires < DateTime.UtcNow
                        || grant.ClientId != form["client_id"] || grant.RedirectUri != form["redirect_uri"]
                        || !VerifierMatches(grant, form["code_verifier"]))
                    {
                        return Api.Json(new { error = "invalid_grant" }, 400);
                    }
                }
                else if (form["grant_type"] == "refresh_token")
                {
                    if (!refreshTokens.Remove(form["refresh_token"].ToString(), out grant) || grant.ClientId != form["client_id"])
                    {
                        return Api.Json(new { error = "invalid_grant" }, 400);
                    }
                    grant.Nonce = null;
                }
                else
                {
                    return Api.Json(new { error = "unsupported_grant_type" }, 400);
                }
                var accessToken = NewSecret();
                var refreshToken = NewSecret();
                accessTokens[accessToken] = new Grant { User = grant.User, ClientId = grant.ClientId, Expires = DateTime.UtcNow.AddHours(1) };
                refreshTokens[refreshToken] = grant;
                return Api.Json(new
                {
                    access_token = accessToken,
                    token_type = "Bearer",
                    expires_in = 3600,
                    refresh_token = refreshToken,
                    scope = SSOConstants.Scope,
                    id_token = IdToken(issuer, key, grant, accessToken)
                });
            });

            sso.MapMethods("/userinfo", new[] { "GET", "POST" }, (HttpRequest request) =>
            {
                var header = request.Headers.Authorization.ToString();
                if (!header.StartsWith("Bearer ") || !accessTokens.TryGetValue(header.Substring(7).Trim(), out var grant) || grant.Expires < DateTime.UtcNow)
                {
                    return Results.StatusCode(401);
                }
                return Api.Json(new { sub = grant.User.UserId, preferred_username = grant.User.UserName, name = grant.User.FullName, email = grant.User.Email });
            });

            // Ends the sessions of the user named by id_token_hint (its refresh tokens stop
            // working) and sends the browser to post_logout_redirect_uri.
            sso.MapGet("/endsession", (HttpRequest request) =>
            {
                var hint = request.Query["id_token_hint"].ToString();
                if (!string.IsNullOrEmpty(hint))
                {
                    var subject = new JwtSecurityTokenHandler().ReadJwtToken(hint).Subject;
                    foreach (var token in refreshTokens.Where(t => t.Value.User.UserId == subject).Select(t => t.Key).ToList())
                    {
                        refreshTokens.Remove(token);
                    }
                }
                // Any post_logout_redirect_uri is followed here. OpenID Connect providers follow
                // only one registered for the client.
                var redirectUri = request.Query["post_logout_redirect_uri"].ToString();
                return string.IsNullOrEmpty(redirectUri)
                    ? Results.Content("<!DOCTYPE html><html><body><p>You are signed out.</p></body></html>", "text/html")
                    : Results.Redirect(WithQuery(redirectUri, ("state", request.Query["state"])));
            });
        }

        #region Helpers
        private static string NewSecret()
        {
            return Base64UrlEncoder.Encode(RandomNumberGenerator.GetBytes(32));
        }

        private static string WithQuery(string uri, params (string Name, string Value)[] parameters)
        {
            var query = string.Join("&", parameters.Where(p => !string.IsNullOrEmpty(p.Value)).Select(p => p.Name + "=" + Uri.EscapeDataString(p.Value)));
            return query.Length == 0 ? uri : uri + (uri.Contains('?') ? "&" : "?") + query;
        }

        /// <summary>
        /// PKCE: the code_verifier must hash (S256) or equal (plain) the code_challenge of the
        /// authorize request; a request without a challenge needs no verifier.
        /// </summary>
        private static bool VerifierMatches(Grant grant, string verifier)
        {
            if (string.IsNullOrEmpty(grant.CodeChallenge))
            {
                return true;
            }
            if (string.IsNullOrEmpty(verifier))
            {
                return false;
            }
            // A challenge sent without code_challenge_method is checked as S256 here. Under PKCE,
            // an absent method means plain.
            var expected = grant.CodeChallengeMethod == "plain" ? verifier : Base64UrlEncoder.Encode(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)));
            return expected == grant.CodeChallenge;
        }

        /// <summary>
        /// The id_token: issuer, the client as audience, the user's id, name and e-mail, the nonce
        /// of the authorize request and the access token's hash, signed with RS256.
        /// </summary>
        private static string IdToken(string issuer, RsaSecurityKey key, Grant grant, string accessToken)
        {
            // auth_time is set to now on every token call, refresh grants included. In OpenID
            // Connect it stays the time the user first signed in.
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var hash = SHA256.HashData(Encoding.ASCII.GetBytes(accessToken));
            var payload = new JwtPayload
            {
                { "iss", issuer },
                { "aud", grant.ClientId },
                { "sub", grant.User.UserId },
                { "preferred_username", grant.User.UserName },
                { "name", grant.User.FullName },
                { "email", grant.User.Email },
                { "iat", now },
                { "auth_time", now },
                { "exp", now + 3600 },
                { "at_hash", Base64UrlEncoder.Encode(hash.Take(hash.Length / 2).ToArray()) }
            };
            if (!string.IsNullOrEmpty(grant.Nonce))
            {
                payload.Add("nonce", grant.Nonce);
            }
            var header = new JwtHeader(new SigningCredentials(key, SecurityAlgorithms.RsaSha256));
            return new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(header, payload));
        }
        #endregion
    }
}
