using System;
using System.Linq;
using System.Threading.Tasks;
using IdentityModel.Client;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using Microsoft.AppCenter.Crashes;
using RenlaVik.Models;
using RenlaVik.Settings;
using Xamarin.Forms;

namespace RenlaVik.Helpers
{
    /// <summary>
    /// The company sign-in by OpenID Connect (every provider but Azure, which AzureAuthentication
    /// signs in with): sign-in in the browser the platform registers, the check that the provider
    /// signed in the user who typed the user name, the session check and the sign-out.
    /// </summary>
    public class SSOAuthentication
    {
        #region Fields
        /// <summary>
        /// Claims of the id token that can carry the user name, checked in this order.
        /// </summary>
        private static readonly string[] UserNameClaims = { "preferred_username", "email", "upn", "unique_name", "sub" };

        private OidcClient _oidcClient;
        private UserModel _userModel;
        private IBrowser _browser;
        #endregion

        #region Methods
        /// <summary>
        /// Sets up the client for the user's provider: its login URL is the authority, whose
        /// discovery document gives the endpoints, except for the provider named in SSOConstants,
        /// whose endpoints are fixed paths on its host.
        /// </summary>
        public void InitializeOIDCClient(UserModel userModel)
        {
            try
            {
                _userModel = userModel;
                _browser = DependencyService.Get<IBrowser>();
                var options = new OidcClientOptions
                {
                    Authority = userModel.SSOMobile_LoginUrl,
                    ClientId = userModel.SSOMobile_ClientId,
                    RedirectUri = userModel.SSOMobile_RedirectLoginUri,
                    PostLogoutRedirectUri = userModel.SSOMobile_RedirectLogoutUri,
                    Scope = SSOConstants.Scope,
                    Browser = _browser
                };
                // The id token comes straight from the token endpoint (code flow with PKCE), which
                // OpenID Connect allows to be trusted without checking its signature.
                options.Policy.RequireIdentityTokenSignature = false;

                var discovery = GetFixedDiscovery(userModel.SSOMobile_LoginUrl);
                if (discovery != null)
                {
                    options.ProviderInformation = new ProviderInformation
                    {
                        IssuerName = discovery.IssuerName,
                        AuthorizeEndpoint = discovery.AuthorizationEndPoint,
                        TokenEndpoint = discovery.TokenEndPoint,
                        UserInfoEndpoint = discovery.UserInfoEndPoint
                    };
                }

                _oidcClient = new OidcClient(options);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                _oidcClient = null;
            }
        }

        /// <summary>
        /// Signs in through the browser, naming the user (login_hint) so the provider signs in the
        /// user who typed the user name. Null when the client is not set up or the sign-in throws.
        /// </summary>
        public async Task<LoginResult> LoginAsync()
        {
            try
            {
                if (_oidcClient == null)
                {
                    return null;
                }

                var loginRequest = new LoginRequest
                {
                    FrontChannelExtraParameters = new Parameters { { "login_hint", _userModel?.UserName } }
                };
                return await _oidcClient.LoginAsync(loginRequest);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return null;
            }
        }

        /// <summary>
        /// Successful when the provider signed in without error and one of the id token's user
        /// name claims equals the user's UserName (ignoring case); the tokens are then kept for
        /// the session check. Otherwise ErrorMessage says why, in the user's language.
        /// </summary>
        public SSOError ProcessSSOLoginResult(LoginResult loginResult, UserModel userModel)
        {
            var ssoResult = new SSOError();
            try
            {
                if (loginResult == null || loginResult.IsError || loginResult.User == null)
                {
                    ssoResult.ErrorMessage = SSOError.ErrorUserDetailsNotFound;
                    return ssoResult;
                }

                var identities = UserNameClaims
                    .Select(claimType => loginResult.User.FindFirst(claimType)?.Value)
                    .Where(value => !string.IsNullOrEmpty(value))
                    .ToList();
                if (identities.Count == 0)
                {
                    ssoResult.ErrorMessage = SSOError.ErrorEmailNotFound;
                    return ssoResult;
                }

                var userName = identities.FirstOrDefault(identity => identity.Equals(userModel?.UserName, StringComparison.OrdinalIgnoreCase));
                if (userName == null)
                {
                    ssoResult.ErrorMessage = SSOError.ErrorEmailMismatch;
                    return ssoResult;
                }

                if (AdminSettings.SSOInfoModel == null)
                {
                    AdminSettings.SSOInfoModel = new SSOInfoModel();
                }
                var ssoInfo = AdminSettings.SSOInfoModel;
                ssoInfo.SSOUserName = userName;
                ssoInfo.SSOEmail = loginResult.User.FindFirst("email")?.Value ?? userName;
                ssoInfo.SSOName = loginResult.User.FindFirst("name")?.Value;
                ssoInfo.SSOZoneInfo = loginResult.User.FindFirst("zoneinfo")?.Value;
                ssoInfo.SSOAccessToken = loginResult.AccessToken;
                ssoInfo.SSORefreshToken = loginResult.RefreshToken;
                ssoInfo.SSOAccessTokenExpiration = loginResult.AccessTokenExpiration.LocalDateTime;
                ssoInfo.SSOIdentityToken = loginResult.IdentityToken;
                PreferencesHelper.SetSSOInfoDetails(ssoInfo);
                ssoResult.Successful = true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                ssoResult.Successful = false;
                ssoResult.ErrorMessage = SSOError.ErrorUserDetailsNotFound;
            }
            return ssoResult;
        }

        /// <summary>
        /// True while the stored sign-in is still good: an access token not yet expired, or a
        /// refresh token the provider still accepts (the new tokens are then stored).
        /// </summary>
        public async Task<bool> CheckIfUserLogedInAsync()
        {
            try
            {
                var refreshToken = PreferencesHelper.SSORefreshToken;
                if (_oidcClient == null || string.IsNullOrEmpty(refreshToken))
                {
                    return false;
                }

                if (!string.IsNullOrEmpty(PreferencesHelper.SSOAccessToken) && PreferencesHelper.SSOAccessTokenExpiration > DateTime.Now)
                {
                    return true;
                }

                var refreshResult = await _oidcClient.RefreshTokenAsync(refreshToken);
                if (refreshResult.IsError)
                {
                    return false;
                }

                PreferencesHelper.SSOAccessToken = refreshResult.AccessToken;
                PreferencesHelper.SSOAccessTokenExpiration = refreshResult.AccessTokenExpiration.LocalDateTime;
                if (!string.IsNullOrEmpty(refreshResult.RefreshToken))
                {
                    PreferencesHelper.SSORefreshToken = refreshResult.RefreshToken;
                }
                if (!string.IsNullOrEmpty(refreshResult.IdentityToken))
                {
                    PreferencesHelper.SSOIdentityToken = refreshResult.IdentityToken;
                }
                return true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return false;
            }
        }

        /// <summary>
        /// Forgets the stored SSO tokens, ends the provider's session in the browser when the user
        /// has a logout URL, then shows the login page (as AzureAuthentication.LogoutAzureAsync
        /// does).
        /// </summary>
        public async void LogoutSSO()
        {
            try
            {
                var idToken = PreferencesHelper.SSOIdentityToken;
                PreferencesHelper.SetSSOInfoDetails(new SSOInfoModel());
                AdminSettings.SSOInfoModel = null;

                var userModel = _userModel ?? AdminSettings.User;
                // After a restart the client is not set up yet; the platform's browser is asked for.
                var browser = _browser ?? DependencyService.Get<IBrowser>();
                if (browser != null && !string.IsNullOrEmpty(userModel?.SSOMobile_LogoutUrl))
                {
                    var logoutUrl = new RequestUrl(userModel.SSOMobile_LogoutUrl).CreateEndSessionUrl(
                        idTokenHint: string.IsNullOrEmpty(idToken) ? null : idToken,
                        postLogoutRedirectUri: userModel.SSOMobile_RedirectLogoutUri);
                    await browser.InvokeAsync(new BrowserOptions(logoutUrl, userModel.SSOMobile_RedirectLogoutUri));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            await ((App)Application.Current).ShowLoginAfterLogout(null);
        }

        /// <summary>
        /// The endpoints of the provider named in SSOConstants, joined to its host; null for any
        /// other provider, whose discovery document gives them.
        /// </summary>
        private SSODicoveryModel GetFixedDiscovery(string loginUrl)
        {
            if (string.IsNullOrEmpty(loginUrl) || !loginUrl.ToLowerInvariant().Contains(SSOConstants.OptimalCheckKey))
            {
                return null;
            }

            var host = new Uri(loginUrl);
            return new SSODicoveryModel
            {
                IssuerName = loginUrl,
                AuthorizationEndPoint = new Uri(host, SSOConstants.OptimalAuthorizationEndPoint).ToString(),
                TokenEndPoint = new Uri(host, SSOConstants.OptimalTokenEndPoint).ToString(),
                UserInfoEndPoint = new Uri(host, SSOConstants.OptimalUserInfoEndPoint).ToString(),
                JwksUri = new Uri(host, SSOConstants.OptimalJwksUri).ToString()
            };
        }
        #endregion
    }
}
