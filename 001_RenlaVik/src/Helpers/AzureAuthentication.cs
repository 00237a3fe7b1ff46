/*
 * Signs the user in through MSAL against the configured SSO authority and accepts the session only
 * when the signed-in account matches the locally stored user name. OnSignInAuthentication first
 * tries a silent token from the cached account, then falls back to an interactive prompt. It then
 * checks the account name, the ID-token claims and the Microsoft Graph /me profile, in that order.
 * On a match it writes tokens and profile values into AdminSettings.SSOInfoModel and persists
 * them; on any other outcome it logs out and clears AdminSettings.User and SSOInfoModel. Every
 * method goes through the static client PCA, which the constructor builds.
 */
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using RenlaVik.ViewModels;
using Xamarin.Forms;
using RenlaVik.Models;
using Microsoft.AppCenter.Crashes;
using System.Text;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using RenlaVik.Settings;

namespace RenlaVik.Helpers
{
    public class AzureAuthentication : BaseViewModel
    {
        /// <summary>
        /// Passed unchanged to both silent and interactive acquisition; being static, editing it
        /// changes the scope for every instance.
        /// </summary>
        public static string[] Scopes = { "offline_access" };
        /// <summary>
        /// Static and replaced by each constructor call, so the most recently built instance
        /// decides which client every instance uses, including LogoutAzureAsync.
        /// </summary>
        public static IPublicClientApplication PCA = null;
        private bool _isADFS  = false;
        UserModel UserModelValues;

        public AzureAuthentication(UserModel userModel, string specialRedirectUri = null)
        {
            UserModelValues = userModel;
            // Matching is case-insensitive through ToLower, so any login URL containing "ADFS" in
            // any casing takes this branch; a null SSOMobile_LoginUrl throws here, out of the
            // constructor.
            if (userModel.SSOMobile_LoginUrl.ToLower().Contains("adfs"))
            {
                _isADFS = true;
                // A non-null specialRedirectUri overrides the user model's redirect URI; the
                // authority is built with validation switched on.
                PCA = PublicClientApplicationBuilder.Create(UserModelValues.SSOMobile_ClientId)
                        .WithRedirectUri( specialRedirectUri ?? UserModelValues.SSOMobile_RedirectLoginUri )
                        .WithAuthority(UserModelValues.SSOMobile_LoginUrl, true).Build();
            }
            else
            {
                PCA = PublicClientApplicationBuilder.Create(UserModelValues.SSOMobile_ClientId)
                        .WithRedirectUri( specialRedirectUri ?? UserModelValues.SSOMobile_RedirectLoginUri )
                        .WithAuthority(UserModelValues.SSOMobile_LoginUrl, true)
                        .WithIosKeychainSecurityGroup("com.microsoft.adalcache")
                        .Build();
            }
        }
        
        public async Task<bool> OnSignInAuthentication()
        {
            try
            {
                AuthenticationResult authResult = null;
                // If the account lookup fails this is null, and FirstOrDefault below then throws
                // an exception that is not MsalUiRequiredException; it reaches the outer catch and
                // ends in logout and false.
                var accounts = await GetAllAccountAsync();

                try
                {
                    var firstAccount = accounts.FirstOrDefault();

                    // With an empty cache firstAccount is null; when MSAL needs user interaction
                    // it raises MsalUiRequiredException, which the catch below turns into the
                    // interactive prompt.
                    authResult = await PCA.AcquireTokenSilent(Scopes,
                                    firstAccount).ExecuteAsync();
                }
                catch (MsalUiRequiredException uiRequiredException)
                {
                    try
                    {
                        Console.WriteLine("AzureAuthentication MsalUiRequiredException: " + uiRequiredException.ToString());

                        // If the prompt fails or is cancelled, the exception is only logged and
                        // authResult stays null, which sends the flow to logout below.
                        authResult = await PCA.AcquireTokenInteractive(Scopes)
                            .WithParentActivityOrWindow(App.ParentWindow)
                            .ExecuteAsync();
                    }
                    catch (Exception ex2)
                    {
                        Console.WriteLine("AzureAuthentication  Exception2" + ex2);
                        Crashes.TrackError(ex2);
                    }
                }
                
                // A stored local user name is required, because every match test compares against
                // AdminSettings.User.UserName.
                if (authResult != null && AdminSettings.User != null && !string.IsNullOrEmpty(AdminSettings.User.UserName) &&
                    !string.IsNullOrEmpty(authResult.AccessToken))
                {
                    var accountMatch = true;
                    string userName = authResult.Account?.Username;
                    if (string.IsNullOrEmpty(userName) || !userName.Equals(AdminSettings.User.UserName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        accountMatch = false;
                    }

                    // The ID-token claims can turn a mismatch into a match but never the reverse;
                    // as a side effect, a matching claim is written into SSOEmail and SSOUserName.
                    if (!string.IsNullOrEmpty(authResult.IdToken) && ParsedIdTokenInfoMatched(authResult.IdToken, AdminSettings.User.UserName))
                    {
                        accountMatch = true;
                    }

                    try
                    {
                        // The Graph profile is a third chance to match and also supplies the
                        // display name.
                        var userIdentity = await GetHttpContentWithTokenAsync(authResult.AccessToken);
                        if (userIdentity != null)
                        {
                            JObject identityDetail = JObject.Parse(userIdentity);

                            if (identityDetail.ContainsKey("userPrincipalName"))
                            {
                                var testEmail = identityDetail["userPrincipalName"].ToString();

                                if (!accountMatch && !String.IsNullOrEmpty(testEmail) && testEmail.Equals(AdminSettings.User.UserName, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    accountMatch = true;
                                }

                                // After any earlier match, the Graph userPrincipalName overwrites
                                // SSOEmail and SSOUserName, even when it differs from the local
                                // user name.
                                if (accountMatch == true)
                                {
                                    AdminSettings.SSOInfoModel.SSOEmail = testEmail;
                                    AdminSettings.SSOInfoModel.SSOUserName = testEmail;
                                    if (identityDetail.ContainsKey("displayName"))
                                    {
                                        AdminSettings.SSOInfoModel.SSOName = identityDetail["displayName"].ToString();
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("AzureAuthentication JObject.Parse - Exception" + ex);
                        Crashes.TrackError(ex);
                    }

                    if (accountMatch)
                    {
                        AdminSettings.SSOInfoModel.SSOAccessToken = authResult.AccessToken;
                        // DateTimeOffset.DateTime drops the offset and keeps only the clock time.
                        AdminSettings.SSOInfoModel.SSOAccessTokenExpiration = authResult.ExpiresOn.DateTime;

                        if (authResult.IdToken != null)
                        {
                            // Setting accountMatch again has no further effect. The call still
                            // writes the matching claim into SSOEmail and SSOUserName, so a
                            // matching token claim wins over the Graph value.
                            if (ParsedIdTokenInfoMatched(authResult.IdToken, AdminSettings.User.UserName))
                            {
                                accountMatch = true;
                            }
                            AdminSettings.SSOInfoModel.SSOIdentityToken = authResult.IdToken;
                        }

                        // The SSO info and the current user are persisted only on this success
                        // path.
                        PreferencesHelper.SetSSOInfoDetails(AdminSettings.SSOInfoModel);
                        Helpers.PreferencesHelper settings = new Helpers.PreferencesHelper();
                        settings.SetUserDetails(AdminSettings.User);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("AzureAuthentication  Exception" + ex);
                Crashes.TrackError(ex);
            }

            // Every unsuccessful path ends here: the cached account is removed, the login page is
            // shown, and both static settings are cleared.
            await LogoutAzureAsync();
            AdminSettings.User = null;
            AdminSettings.SSOInfoModel = null;

            return false;
        }

        /// <summary>
        /// Fetches the signed-in user's profile from Microsoft Graph /me with the access token as a
        /// bearer token; returns null only when sending or reading throws.
        /// </summary>
        public async Task<string> GetHttpContentWithTokenAsync(string token)
        {
            try
            {
                var httpClient = new HttpClient();
                var request = new HttpRequestMessage(HttpMethod.Get, "https://graph.microsoft.com/v1.0/me");
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var response = await httpClient.SendAsync(request);
                // The body is returned whatever the status code, so an error response reaches the
                // caller as JSON without userPrincipalName.
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return null;
            }
        }

        /// <summary>
        /// Decodes the JWT payload and checks unique_name, then upn, then preferred_username. The
        /// first claim equal to userName, ignoring case, is written into SSOEmail and SSOUserName
        /// and yields true.
        /// </summary>
        private bool ParsedIdTokenInfoMatched(string idToken, string userName)
        {
            try
            {

                var tokenParts = idToken.Split('.');
                // Index 1 is the payload segment of header.payload.signature; a token with fewer
                // than two segments throws, which the catch turns into false.
                var bodyJSON = tokenParts[1];
                bodyJSON = Base64UrlDecode(bodyJSON);
                JObject bodyDetail = JObject.Parse(bodyJSON);
                if (bodyDetail.TryGetValue("unique_name", out var validUniqueName))
                {
                    if (validUniqueName != null)
                    {
                        var testEmail = validUniqueName.ToString();
                        if (testEmail.Equals(userName, StringComparison.CurrentCultureIgnoreCase))
                        {
                            AdminSettings.SSOInfoModel.SSOEmail = testEmail;
                            AdminSettings.SSOInfoModel.SSOUserName = testEmail;
                            return true;
                        }
                    }
                }
                if (bodyDetail.TryGetValue("upn", out var validUpn))
                {
                    if (validUpn != null)
                    {
                        var testEmail = validUpn.ToString();
                        if (testEmail.Equals(userName, StringComparison.CurrentCultureIgnoreCase))
                        {
                            AdminSettings.SSOInfoModel.SSOEmail = testEmail;
                            AdminSettings.SSOInfoModel.SSOUserName = testEmail;
                            return true;
                        }
                    }
                }
                if (bodyDetail.TryGetValue("preferred_username", out var validPreferredUser))
                {
                    if (validPreferredUser != null)
                    {
                        var testEmail = validPreferredUser.ToString();
                        if (testEmail.Equals(userName, StringComparison.CurrentCultureIgnoreCase))
                        {
                            AdminSettings.SSOInfoModel.SSOEmail = testEmail;
                            AdminSettings.SSOInfoModel.SSOUserName = testEmail;
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            return false;
            
        }


        /// <summary>
        /// Converts base64url text to standard base64 and returns the decoded bytes as a UTF-8
        /// string.
        /// </summary>
        private string Base64UrlDecode(string s)
        {
            s = s.Replace('-', '+').Replace('_', '/');
            // Pads to a multiple of four: a length of 10 gives (4 - 2) % 4 = 2 and becomes 12
            // characters, while a length of 8 gives 0 and gets no padding.
            s = s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=');
            var byteArray = Convert.FromBase64String(s);
            var decoded = Encoding.UTF8.GetString(byteArray, 0, byteArray.Count());
            return decoded;
        }

        /// <summary>
        /// Returns the client's cached accounts, or null when the lookup throws.
        /// </summary>
        public async Task<System.Collections.Generic.IEnumerable<IAccount>> GetAllAccountAsync()
        {
            try
            {
                return await PCA.GetAccountsAsync();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return null;
            }
        }

        public async Task LogoutAzureAsync()
        {
            try
            {
                var accounts = await GetAllAccountAsync();
                // Only the first cached account is removed; a null account list throws here and
                // goes to the catch.
                await PCA.RemoveAsync(accounts.FirstOrDefault());
                accounts = await PCA.GetAccountsAsync();
                Console.WriteLine("AzureAuthentication LogoutAzureAsync()");
                // The login page is shown whether or not removal succeeded, because the catch
                // makes the same call.
                await ((App)Xamarin.Forms.Application.Current).ShowLoginAfterLogout(null);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await ((App)Xamarin.Forms.Application.Current).ShowLoginAfterLogout(null);
            }
        }
    }
}
