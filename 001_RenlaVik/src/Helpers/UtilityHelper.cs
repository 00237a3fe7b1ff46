using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using RenlaVik.Models;
using RenlaVik.Services;
using RenlaVik.Settings;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenlaVik.Helpers
{
    /// <summary>
    /// Small helpers shared by the connectors, view models and views: the cipher the app shares
    /// with its server, language, device id, text checks and formats.
    /// </summary>
    public static class UtilityHelper
    {
        #region Fields
        /// <summary>
        /// Size in bytes of the AES block and of the IV written in front of the cipher bytes.
        /// </summary>
        private const int AesBlockSize = 16;

        /// <summary>
        /// The date format the app shows, e.g. 03/07/2024.
        /// </summary>
        private const string DisplayDateFormat = "MM/dd/yyyy";

        private static readonly Regex EmailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.IgnoreCase);

        private static readonly Regex PhoneNumberRegex = new Regex(@"^[0-9]{10}$");
        #endregion

        #region Cipher
        /// <summary>
        /// Encrypts text with AES-256-CBC; the key is the SHA-256 of the key string. The random IV
        /// is written in front of the cipher bytes and the whole is returned as Base64. The server
        /// uses the same scheme. Null in, null out.
        /// </summary>
        public static string EncryptString(string key, string plainText)
        {
            if (plainText == null)
            {
                return null;
            }

            using (var aes = CreateAes(key))
            {
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor())
                {
                    var plainBytes = Encoding.UTF8.GetBytes(plainText);
                    var cipherBytes = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);
                    return Convert.ToBase64String(aes.IV.Concat(cipherBytes).ToArray());
                }
            }
        }

        /// <summary>
        /// Reverses EncryptString. Returns null for null text and for text that is not such a
        /// cipher (not Base64, too short, wrong padding or not UTF-8 inside), so callers keep the
        /// value as the server sent it.
        /// </summary>
        public static string DecryptString(string key, string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return null;
            }

            try
            {
                var allBytes = Convert.FromBase64String(cipherText);
                if (allBytes.Length < 2 * AesBlockSize || allBytes.Length % AesBlockSize != 0)
                {
                    return null;
                }

                using (var aes = CreateAes(key))
                {
                    aes.IV = allBytes.Take(AesBlockSize).ToArray();
                    using (var decryptor = aes.CreateDecryptor())
                    {
                        var plainBytes = decryptor.TransformFinalBlock(allBytes, AesBlockSize, allBytes.Length - AesBlockSize);
                        return new UTF8Encoding(false, true).GetString(plainBytes);
                    }
                }
            }
            catch (FormatException)
            {
                return null;
            }
            catch (CryptographicException)
            {
                return null;
            }
            catch (ArgumentException)
            {
                // Invalid UTF-8 inside: the text was not encrypted with this key.
                return null;
            }
        }

        private static Aes CreateAes(string key)
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            using (var sha256 = SHA256.Create())
            {
                aes.Key = sha256.ComputeHash(Encoding.UTF8.GetBytes(key ?? string.Empty));
            }
            return aes;
        }
        #endregion

        #region Language
        /// <summary>
        /// The language the device is set to (AdminSettings.DeviceLanguage, e.g. "es" or "fr-CA"),
        /// else the stored preferred language; en for any language the app has no texts for.
        /// </summary>
        public static LanguageKey DeviceLanguage()
        {
            var language = AdminSettings.DeviceLanguage;
            if (string.IsNullOrEmpty(language))
            {
                language = PreferencesHelper.PreferredAppLanguage;
            }
            return ToLanguageKey(language);
        }

        /// <summary>
        /// Shows the app in the user's preferred app language (the one kept in preferences, chosen
        /// in the settings or the profile; before there is one, the signed-in user's) and keeps it.
        /// The culture is set only when it differs, since setting it refreshes every text.
        /// </summary>
        public static void SetUserPrefferedAppLanguage()
        {
            try
            {
                var language = Preferences.ContainsKey(nameof(PreferencesHelper.PreferredAppLanguage)) ? null : AdminSettings.User?.PreferedLanguage;
                if (string.IsNullOrEmpty(language))
                {
                    language = PreferencesHelper.PreferredAppLanguage;
                }
                var languageKey = ToLanguageKey(language).ToString();
                PreferencesHelper.PreferredAppLanguage = languageKey;

                var currentCulture = LocalizationResourceManager.Current.CurrentCulture;
                if (currentCulture == null || currentCulture.TwoLetterISOLanguageName != languageKey)
                {
                    LocalizationResourceManager.Current.CurrentCulture = CultureInfo.GetCultureInfo(languageKey);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Reads the language part of a code ("es", "es-MX", "fr_CA"); en when it is none of the
        /// app's languages.
        /// </summary>
        private static LanguageKey ToLanguageKey(string language)
        {
            if (!string.IsNullOrEmpty(language))
            {
                var code = language.Split('-', '_')[0].Trim().ToLowerInvariant();
                if (code == LanguageKey.es.ToString())
                {
                    return LanguageKey.es;
                }
                if (code == LanguageKey.fr.ToString())
                {
                    return LanguageKey.fr;
                }
            }
            return LanguageKey.en;
        }
        #endregion

        #region Device
        /// <summary>
        /// An id for this installation: made once and kept in Preferences, where logout leaves it.
        /// </summary>
        public static string UniqueDeviceID()
        {
            var deviceId = PreferencesHelper.WorkMattersDeviceID;
            if (string.IsNullOrEmpty(deviceId))
            {
                deviceId = Guid.NewGuid().ToString();
                PreferencesHelper.WorkMattersDeviceID = deviceId;
            }
            return deviceId;
        }

        /// <summary>
        /// Reads which biometric sensor the device has into AdminSettings.AuthenticationType.
        /// </summary>
        public static async void IdentifyAuthenticationType()
        {
            try
            {
                var authenticationType = await CrossFingerprint.Current.GetAuthenticationTypeAsync();
                switch (authenticationType)
                {
                    case AuthenticationType.Face:
                        AdminSettings.AuthenticationType = BiomtericType.faceID;
                        break;
                    case AuthenticationType.Fingerprint:
                        AdminSettings.AuthenticationType = BiomtericType.fingerprint;
                        break;
                    default:
                        AdminSettings.AuthenticationType = BiomtericType.none;
                        break;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Shows a short message through the platform's toast service; without one the message
        /// goes to the console.
        /// </summary>
        public static void DisplayToast(string message)
        {
            try
            {
                var toastService = DependencyService.Get<IToastService>();
                if (toastService != null)
                {
                    toastService.ShortAlert(message);
                    return;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            Console.WriteLine("Toast: " + message);
        }
        #endregion

        #region Text
        /// <summary>
        /// Trims every text field of a user as the server sent it; null stays null.
        /// </summary>
        public static UserModel UserDataRemovingBlankSpace(UserModel userModel)
        {
            if (userModel == null)
            {
                return null;
            }

            foreach (var property in typeof(UserModel).GetProperties())
            {
                if (property.PropertyType == typeof(string) && property.CanRead && property.CanWrite)
                {
                    var value = (string)property.GetValue(userModel);
                    if (value != null)
                    {
                        property.SetValue(userModel, value.Trim());
                    }
                }
            }
            return userModel;
        }

        /// <summary>
        /// A date as the app shows it: MM/dd/yyyy, with slashes in every culture.
        /// </summary>
        public static string DateTimeToStringFormatConvert(DateTime dateTime)
        {
            return dateTime.ToString(DisplayDateFormat, CultureInfo.InvariantCulture);
        }

        public static bool IsValidEmail(string email)
        {
            return !string.IsNullOrEmpty(email) && EmailRegex.IsMatch(email);
        }

        /// <summary>
        /// A local phone number: exactly ten digits (the country code is picked apart).
        /// </summary>
        public static bool IsValidPhoneNumber(string phoneNumber)
        {
            return !string.IsNullOrEmpty(phoneNumber) && PhoneNumberRegex.IsMatch(phoneNumber);
        }
        #endregion

        #region Html
        /// <summary>
        /// Wraps consent HTML in a page header: a phone viewport, text and background colours for
        /// the theme, and the base font size in pixels.
        /// </summary>
        public static string FormatHtmlHeader(bool isDarkTheme, string html, int fontSizePercent)
        {
            var textColor = isDarkTheme ? "#FFFFFF" : "#000000";
            var backgroundColor = isDarkTheme ? "#000000" : "#FFFFFF";
            var linkColor = isDarkTheme ? "#8AB4F8" : "#0645AD";
            var header = "<!DOCTYPE html><html><head><meta charset=\"utf-8\">"
                + "<meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\">"
                + "<style>body { color: " + textColor + "; background-color: " + backgroundColor + "; "
                + "font-size: " + fontSizePercent.ToString(CultureInfo.InvariantCulture) + "px; } "
                + "a { color: " + linkColor + "; }</style></head><body>";
            return header + (html ?? string.Empty) + "</body></html>";
        }

        /// <summary>
        /// Opens a link clicked in a web view outside the app: web links in the browser, mail and
        /// phone links with the app that takes them. Returns true when it does, so the web view
        /// cancels its navigation; the web view's own loading of its HTML (data:, about:blank,
        /// file:) is no link and returns false. The answer comes before the other app has opened,
        /// because the web view reads the cancel flag as soon as its Navigating handler returns.
        /// </summary>
        public static Task<bool> LoadLinkFromHTMLAsync(string url)
        {
            Task opening = null;
            try
            {
                if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out var uri))
                {
                    return Task.FromResult(false);
                }

                var scheme = uri.Scheme.ToLowerInvariant();
                if (scheme == Uri.UriSchemeHttp || scheme == Uri.UriSchemeHttps)
                {
                    opening = Browser.OpenAsync(url, BrowserLaunchMode.External);
                }
                else if (scheme == Uri.UriSchemeMailto || scheme == "tel")
                {
                    opening = Launcher.OpenAsync(url);
                }
                opening?.ContinueWith(failed => Crashes.TrackError(failed.Exception), TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            return Task.FromResult(opening != null);
        }
        #endregion
    }
}
