using System;
using System.Collections.Generic;
using RenlaVik.Models;

namespace RenlaVik.Settings
{
    /// <summary>
    /// In-memory state of the current session; it is lost when the app ends. What must outlive
    /// the app is kept by PreferencesHelper.
    /// </summary>
    public static class AdminSettings
    {
        #region Session

        /// <summary>
        /// The signed-in user; null before sign-in and after ClearAllSettings.
        /// </summary>
        public static UserModel User { get; set; }
        public static string UserId { get; set; }
        public static string UserName { get; set; }
        public static string UserEmail { get; set; }
        public static string RoleName { get; set; }
        /// <summary>
        /// Session length in minutes, as the server sends it.
        /// </summary>
        public static int UserSession { get; set; }
        public static SSOInfoModel SSOInfoModel { get; set; }
        public static bool SSOLogout { get; set; }
        public static bool IsAzure { get; set; }
        public static bool AppInForground { get; set; }
        public static bool IsNotification { get; set; }
        public static bool BiometricInfoAlertIsLogin { get; set; }
        /// <summary>
        /// When set, the check for missing contact details after sign-in is skipped.
        /// </summary>
        public static bool PreferredEmailEntryCheck { get; set; }
        public static BiomtericType AuthenticationType { get; set; } = BiomtericType.none;
        public static List<TileItem> MenuItems { get; set; }
        /// <summary>
        /// Time of the last successful reachability check; a check within 5 seconds of it is
        /// skipped.
        /// </summary>
        public static DateTime LastServerSuccessTime { get; set; }
        public static string DeviceLanguage { get; set; }
        /// <summary>
        /// Link of a special alert push message the app was opened with.
        /// </summary>
        public static string SpecialAlertNotification { get; set; }

        /// <summary>
        /// Forgets the signed-in user and the session flags. Settings of the app itself (date
        /// formats, URLs, keys) stay.
        /// </summary>
        public static void ClearAllSettings()
        {
            User = null;
            UserId = null;
            UserName = null;
            UserEmail = null;
            RoleName = null;
            UserSession = 0;
            SSOInfoModel = null;
            SSOLogout = false;
            IsAzure = false;
            IsNotification = false;
            BiometricInfoAlertIsLogin = false;
            MenuItems = null;
            LastServerSuccessTime = DateTime.MinValue;
            SpecialAlertNotification = null;
        }

        #endregion

        #region App settings

        /// <summary>
        /// Key of the cipher the app shares with its server (UtilityHelper.EncryptString and
        /// DecryptString); 32 characters.
        /// </summary>
        public static string SecretKey
        {
            get
            {
                return "Rv7Kq2Lm9Xc4Tz1Wb8Np3Hs6Fd0Jy5Ga";
            }
        }

        /// <summary>
        /// Format of dates the app stores and sends as text; DateTime.Parse reads it back in any
        /// culture.
        /// </summary>
        public static string SendDateFormat
        {
            get
            {
                return "yyyy-MM-dd HH:mm:ss";
            }
        }

        /// <summary>
        /// Format of the UTC survey date sent with a wallet pass request.
        /// </summary>
        public static string WalletDateFormat
        {
            get
            {
                return "yyyy-MM-dd'T'HH:mm:ss'Z'";
            }
        }

        /// <summary>
        /// File name of the local database, under the app's data folder.
        /// </summary>
        public static string DatabaseFileName
        {
            get
            {
                return "RenlaVik.db3";
            }
        }

        /// <summary>
        /// Language code used while the user has chosen none.
        /// </summary>
        public static string LanguageUserPreferredKey
        {
            get
            {
                return LanguageKey.en.ToString();
            }
        }

        #endregion

        #region Push message keys

        /// <summary>
        /// Intent extra keys of a push message.
        /// </summary>
        public const string SpecialAlertMsgKey = "SpecialAlertMsg";
        public const string IsScheduledKey = "IsScheduled";
        public const string ScheduledTimeKey = "ScheduledTime";

        #endregion

        #region Policy and help pages

        /// <summary>
        /// Served by the app's backend. The data privacy policy and the CCPA addendum are PDF
        /// files, which the app downloads on newer Android versions.
        /// </summary>
        public static string AboutUrl
        {
            get
            {
                return APISettings.API_BASE_URL + "/docs/about.html";
            }
        }

        public static string DataPrivacyPolicyUrl
        {
            get
            {
                return APISettings.API_BASE_URL + "/docs/data-privacy-policy.pdf";
            }
        }

        public static string CCPAAddendumUrl
        {
            get
            {
                return APISettings.API_BASE_URL + "/docs/ccpa-addendum.pdf";
            }
        }

        public static string GDPRAddendumUrl
        {
            get
            {
                return APISettings.API_BASE_URL + "/docs/gdpr-addendum.html";
            }
        }

        public static string HIPAAPrivacyPracticesUrl
        {
            get
            {
                return APISettings.API_BASE_URL + "/docs/hipaa-privacy-practices.html";
            }
        }

        public static string PIPEDAUrl
        {
            get
            {
                return APISettings.API_BASE_URL + "/docs/pipeda.html";
            }
        }

        public static string Help
        {
            get
            {
                return APISettings.API_BASE_URL + "/docs/help.html";
            }
        }

        #endregion
    }
}
