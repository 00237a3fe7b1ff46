/*
 * Decides whether the signed-in user's stored JWT is still unexpired by reading the token and
 * comparing its ValidTo with the current UTC time. It gives false when there is no user or token,
 * when reading fails (reported to crash tracking), or when the expiry has passed.
 */
using IdentityModel.OidcClient;
using Microsoft.AppCenter.Crashes;
using System;
using System.IdentityModel.Tokens.Jwt;
using RenlaVik.Settings;

namespace RenlaVik.Helpers
{
    public class JWTHandler
    {
        public static bool IsValidToken()
        {
            if (AdminSettings.User != null && !string.IsNullOrEmpty(AdminSettings.User.Token))
            {
                try
                {
                    string token = AdminSettings.User.Token;
                    var tokenHandler = new JwtSecurityTokenHandler();
                    var jwtToken = tokenHandler.ReadJwtToken(token);

                    DateTime currentDate = DateTime.Now.ToUniversalTime();
                    if (jwtToken.ValidTo > currentDate)
                    {
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }                
            }
            return false;
        }

    }
}
