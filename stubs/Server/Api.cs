// Stand-in for the app's backend: how it reads requests, answers, and checks credentials. Bodies
// are read and written with Newtonsoft.Json, as the app writes and reads them.
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using RenlaVik.Helpers;
using RenlaVik.Settings;

namespace RenlaVik.Server
{
    /// <summary>
    /// Request and reply helpers shared by the endpoints.
    /// </summary>
    public static class Api
    {
        #region Bodies
        /// <summary>
        /// The JSON body as T; a new T when the body is empty.
        /// </summary>
        public static async Task<T> Body<T>(HttpRequest request) where T : new()
        {
            using var reader = new StreamReader(request.Body, Encoding.UTF8);
            var text = await reader.ReadToEndAsync();
            return string.IsNullOrWhiteSpace(text) ? new T() : JsonConvert.DeserializeObject<T>(text) ?? new T();
        }

        /// <summary>
        /// A body that is a bare JSON string; null when empty.
        /// </summary>
        public static async Task<string> JsonString(HttpRequest request)
        {
            using var reader = new StreamReader(request.Body, Encoding.UTF8);
            var text = await reader.ReadToEndAsync();
            return string.IsNullOrWhiteSpace(text) ? null : JsonConvert.DeserializeObject<string>(text);
        }

        /// <summary>
        /// The value as JSON: an object, a list, a bare true/false, or a quoted string.
        /// </summary>
        public static IResult Json(object value, int statusCode = 200)
        {
            return Results.Text(JsonConvert.SerializeObject(value), "application/json", Encoding.UTF8, statusCode);
        }

        /// <summary>
        /// The reply of the calls the app reads as {"Response": "success"}.
        /// </summary>
        public static IResult Response(string text)
        {
            return Json(new { Response = text });
        }

        /// <summary>
        /// The signed-in user of a bearer call (set by the bearer check).
        /// </summary>
        public static UserRecord CurrentUser(HttpContext context)
        {
            return context.Items["User"] as UserRecord;
        }
        #endregion

        #region Credentials
        /// <summary>
        /// The header value the app's basic calls (and the maintenance call) carry.
        /// </summary>
        public static string BasicHeader
        {
            get
            {
                return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(APISettings.BASIC_AUTH_CREDENTIALS));
            }
        }

        /// <summary>
        /// The header value of the Sonde API's token call.
        /// </summary>
        public static string SondeBasicHeader
        {
            get
            {
                return "Basic " + SondeAPISettings.BASIC_TOKEN;
            }
        }

        /// <summary>
        /// A signed access token (HS256) naming the user, valid for AccessTokenMinutes.
        /// </summary>
        public static string IssueAccessToken(ServerState state, UserRecord user)
        {
            var handler = new JwtSecurityTokenHandler();
            var token = handler.CreateJwtSecurityToken(
                issuer: "renlavik-stand-in",
                audience: "renlavik-app",
                subject: new ClaimsIdentity(new[]
                {
                    new Claim("sub", user.UserId),
                    new Claim("unique_name", user.UserName)
                }),
                notBefore: DateTime.UtcNow.AddSeconds(-5),
                expires: DateTime.UtcNow.AddMinutes(state.Settings.AccessTokenMinutes),
                issuedAt: DateTime.UtcNow,
                signingCredentials: new SigningCredentials(new SymmetricSecurityKey(state.TokenKey), SecurityAlgorithms.HmacSha256));
            return handler.WriteToken(token);
        }

        /// <summary>
        /// A new refresh token for the user.
        /// </summary>
        public static string IssueRefreshToken(ServerState state, UserRecord user)
        {
            var token = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32));
            state.RefreshTokens[token] = user.UserId;
            return token;
        }

        /// <summary>
        /// The user named by a valid, unexpired access token in "Bearer ..."; null otherwise.
        /// </summary>
        public static UserRecord BearerUser(ServerState state, string header)
        {
            if (header == null || !header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            try
            {
                var parameters = new TokenValidationParameters
                {
                    ValidIssuer = "renlavik-stand-in",
                    ValidAudience = "renlavik-app",
                    IssuerSigningKey = new SymmetricSecurityKey(state.TokenKey),
                    ClockSkew = TimeSpan.Zero
                };
                var handler = new JwtSecurityTokenHandler { MapInboundClaims = false };
                var principal = handler.ValidateToken(header.Substring(7).Trim(), parameters, out _);
                return state.FindUserById(principal.FindFirst("sub")?.Value);
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion

        #region Route groups
        /// <summary>
        /// Calls of this group need the app's Basic credentials, else 401.
        /// </summary>
        public static RouteGroupBuilder RequireBasic(this RouteGroupBuilder group)
        {
            return group.AddEndpointFilter(async (context, next) =>
            {
                if (context.HttpContext.Request.Headers.Authorization.ToString() != BasicHeader)
                {
                    return Results.StatusCode(401);
                }
                return await next(context);
            });
        }

        /// <summary>
        /// Calls of this group need a valid access token, else the given status (401; the Lambda
        /// API answers 403).
        /// </summary>
        public static RouteGroupBuilder RequireBearer(this RouteGroupBuilder group, ServerState state, int failStatus = 401)
        {
            return group.AddEndpointFilter(async (context, next) =>
            {
                var user = BearerUser(state, context.HttpContext.Request.Headers.Authorization.ToString());
                if (user == null)
                {
                    return Results.StatusCode(failStatus);
                }
                context.HttpContext.Items["User"] = user;
                return await next(context);
            });
        }

        /// <summary>
        /// A POST whose body is {UserId}, answered with what answer gives for that user (the
        /// signed-in user when the body names none).
        /// </summary>
        public static void MapForUser(this RouteGroupBuilder group, ServerState state, string path, Func<UserRecord, object> answer)
        {
            group.MapPost(path, async (HttpContext context) =>
            {
                var body = await Body<RenlaVik.Models.UserIdOnlyParams>(context.Request);
                return Json(answer(state.FindUserById(body.UserId) ?? CurrentUser(context)));
            });
        }
        #endregion
    }

    /// <summary>
    /// The cipher the app shares with its server (UtilityHelper with AdminSettings.SecretKey).
    /// </summary>
    public static class Cipher
    {
        public static string Encrypt(string plain)
        {
            return string.IsNullOrEmpty(plain) ? plain : UtilityHelper.EncryptString(AdminSettings.SecretKey, plain);
        }

        /// <summary>
        /// The plain text, or null when the value is not a cipher text.
        /// </summary>
        public static string Decrypt(string cipher)
        {
            return string.IsNullOrEmpty(cipher) ? null : UtilityHelper.DecryptString(AdminSettings.SecretKey, cipher);
        }

        /// <summary>
        /// The plain text of a value the app may send encrypted or plain.
        /// </summary>
        public static string Plain(string value)
        {
            return Decrypt(value) ?? value;
        }
    }
}
