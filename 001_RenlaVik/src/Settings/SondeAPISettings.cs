/*
 * Keeps process-wide static settings for a remote API: the client-credentials grant and scopes, an
 * environment-driven base URL, relative endpoint paths and writable token fields.
 */
using System;

namespace RenlaVik.Settings
{
    public class SondeAPISettings
    {
        public static string Grand_Type
        {
            get
            {
                return "client_credentials";
           }
        }
        public static string Scope
        {
            get
            {
                return "sonde-platform/subjects.write sonde-platform/scores.write sonde-platform/storage.write sonde-platform/users.write";
            }
        }


        public static string API_BASE_URL
        {
            get
            {
                // Evaluated on each access, so SONDE_API_BASE_URL changes are picked up; unset
                // falls back to the default host.
                return Environment.GetEnvironmentVariable("SONDE_API_BASE_URL") ?? "https://api.sondeservices.com";
            }
        }


        public static string BASIC_TOKEN = "<SONDE_BASIC_TOKEN>";



        /// <summary>
        /// Static and writable; null until assigned.
        /// </summary>
        public static string BEARER_TOKEN;

        /// <summary>
        /// DateTime.MinValue until assigned.
        /// </summary>
        public static DateTime TokenExpireTime;

        public static string TokenAPI = "/platform/v1/oauth2/token";

        public static string UsersAPI = "/platform/v1/users";

        public static string FilesAPI = "/platform/v1/storage/files";

        public static string ScoresAPI = "/platform/v1/inference/scores";
    }
}
