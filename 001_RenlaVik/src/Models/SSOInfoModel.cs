/*
 * Holds an SSO session's user name, display name, zone info, email, the access, refresh and
 * identity tokens, and the access token's expiry as a DateTime.
 */
using System;

namespace RenlaVik.Models
{
    public class SSOInfoModel
    {
        public string SSOUserName { get; set; }
        public string SSOName { get; set; }
        public string SSOZoneInfo { get; set; }
        public string SSOAccessToken { get; set; }
        public string SSORefreshToken { get; set; }
        public DateTime SSOAccessTokenExpiration { get; set; }
        public string SSOIdentityToken { get; set; }
        public string SSOEmail { get; set; }
    }
}
