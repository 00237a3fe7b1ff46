/*
 * Stores the signed-in user's profile, login, SSO and app-state values on the device, with
 * Xamarin.Essentials Preferences for plain values and SecureStorage for passwords and tokens. Each
 * property reads or writes its key on every access, so nothing is held in memory and every
 * PreferencesHelper instance sees the same data. SetUserDetails and GetUserDetails copy a
 * UserModel into and out of these properties, and SetSSOInfoDetails and GetSSOInfoDetails do the
 * same for an SSOInfoModel. Secret values go through GetSecureValue and SetSecureValue, which also
 * move a value still held in plain Preferences into SecureStorage. ClearAll wipes both stores, but
 * first saves a fixed set of device-level values and writes them back afterwards.
 */
using System;
using RenlaVik.Models;
using RenlaVik.Settings;
using Xamarin.Essentials;

namespace RenlaVik.Helpers
{
    /// <summary>
    /// The class has no fields. Instance and static properties alike go straight to the shared
    /// platform stores, so creating several instances is harmless and a value written through one
    /// instance is seen at once through any other.
    /// </summary>
    public class PreferencesHelper
    {
        /// <summary>
        /// SetUserDetails
        /// </summary>
        /// <param name="userModel"></param>
        public void SetUserDetails(UserModel userModel)
        {
            // Each assignment writes one key to storage straight away, and none of the writes are
            // grouped. If one of them throws partway through, the keys set before it keep their
            // new values and the rest keep their old ones. A null userModel fails on this first
            // line, before anything is written.
            UserId = userModel.UserId;
            firstName = userModel.FirstName;
            lastName = userModel.LastName;
            fullName = userModel.FullName;
            // DOB is a DateTime key. When it is missing, GetUserDetails reads it back as
            // DateTime.MinValue, not null.
            DOB = userModel.DOB;
            Email = userModel.Email;
            phone = userModel.Phone;
            UserName = userModel.UserName;
            validationKey = userModel.ValidationKey;
            siteKey = userModel.SiteKey;
            // password and passwordSalt go to SecureStorage through SetSecureValue. A null here
            // deletes the stored secret instead of writing an empty value.
            password = userModel.Password;
            passwordSalt = userModel.PasswordSalt;
            accountActive = userModel.AccountActive;
            twoFactorAuthEnabled = userModel.TwoFactorAuthEnabled;
            accessFailCount = userModel.AccessFailCount;
            createdDate = userModel.CreatedDate;
            createdBy = userModel.CreatedBy;
            modifiedDate = userModel.ModifiedDate;
            roleName = userModel.RoleName;
            adUser = userModel.ADUser;
            dailyFaild = userModel.DailyFaild;
            pcpRequired = userModel.PCPRequired;
            c19User = userModel.C19User;
            daily = userModel.Daily;
            rtw = userModel.RTW;
            risk = userModel.Risk;
            employer = userModel.Employer;
            employerId = userModel.EmployerId;
            temperature = userModel.Temperature;
            rtwQuarantine = userModel.RTWQuarantine;
            rtwIsolation = userModel.RTWIsolation;
            riskIsolation = userModel.RiskIsolation;
            rtwSheduler = userModel.RTWSheduler;
            rtwRetake = userModel.RTWRetake;
            dailyRetake = userModel.DailyRetake;
            riskRetake = userModel.RiskRetake;
            isSymptomTrackerEnabled = userModel.IsSymptomTrackerEnabled;
            // UserSession, AccessToken, RefreshToken, doNotAsk_Email, countryCode and continent
            // are static properties. They are set here through the instance method, and the values
            // land in the same global store.
            UserSession = userModel.UserSession;
            legal_agreement = userModel.Legal_agreement;
            SSOFlag = userModel.SSOFlag;
            SSOMobileClientId = userModel.SSOMobile_ClientId;
            SSOMobileLoginUrl = userModel.SSOMobile_LoginUrl;
            SSOMobileLogoutUrl = userModel.SSOMobile_LogoutUrl;
            SSOMobileRedirectLoginUri = userModel.SSOMobile_RedirectLoginUri;
            SSOMobileRedirectLogoutUri = userModel.SSOMobile_RedirectLogoutUri;
            // The model's Token and RT go to the secure keys "token" and "rt". Those two literal
            // keys must stay in step with the SecureKeys list further down.
            AccessToken = userModel.Token;
            RefreshToken = userModel.RT;
            timezoneId = userModel.TimezoneId;
            altEmail = userModel.AltEmail;
            altPhone = userModel.AltPhone;
            preferedLanguage = userModel.PreferedLanguage;
            doNotAsk_Email = userModel.DoNotAsk_Email;
            countryCode = userModel.CountryCode;
            continent = userModel.Continent;
        }

        /// <summary>
        /// Builds a new UserModel on each call by reading every key again. The secure values block
        /// the calling thread while SecureStorage.GetAsync completes, so calling this often on the
        /// UI thread costs one platform secure-storage read for each secret.
        /// </summary>
        public UserModel GetUserDetails()
        {
            var userModel = new UserModel();
            userModel.UserId = UserId;
            userModel.FirstName = firstName;
            userModel.LastName = lastName;
            userModel.FullName = fullName;
            userModel.Email = Email;
            userModel.DOB = DOB;
            userModel.UserName = UserName;
            userModel.Phone = phone;
            userModel.ValidationKey = validationKey;
            userModel.SiteKey = siteKey;
            // When no secret is stored, Password and PasswordSalt come back as string.Empty,
            // because GetSecureValue never returns null.
            userModel.Password = password;
            userModel.PasswordSalt = passwordSalt;
            userModel.AccountActive = accountActive;
            userModel.TwoFactorAuthEnabled = twoFactorAuthEnabled;
            userModel.AccessFailCount = accessFailCount;
            userModel.CreatedDate = createdDate;
            userModel.CreatedBy = createdBy;
            userModel.ModifiedDate = modifiedDate;
            // SetUserDetails does not write modifiedBy, so this value comes from whatever was last
            // stored under that key by other code. On a fresh store it is string.Empty.
            userModel.ModifiedBy = modifiedBy;
            userModel.RoleName = roleName;
            userModel.ADUser = adUser;
            userModel.DailyFaild = dailyFaild;
            userModel.PCPRequired = pcpRequired;
            userModel.C19User = c19User;
            userModel.Daily = daily;
            userModel.RTW = rtw;
            userModel.Risk = risk;
            userModel.Employer = employer;
            userModel.EmployerId = employerId;
            userModel.Temperature = temperature;
            userModel.RTWQuarantine = rtwQuarantine;
            userModel.RTWIsolation = rtwIsolation;
            userModel.RiskIsolation = riskIsolation;
            userModel.RTWSheduler = rtwSheduler;
            userModel.RTWRetake = rtwRetake;
            userModel.DailyRetake = dailyRetake;
            userModel.RiskRetake = riskRetake;
            userModel.IsSymptomTrackerEnabled = isSymptomTrackerEnabled;
            // DeviceToken is filled from the static "deviceToken" key, which SetUserDetails never
            // writes. ClearAll keeps this key across a clear, so it can survive a change of user.
            userModel.DeviceToken = DeviceToken;
            userModel.UserSession = UserSession;
            userModel.Legal_agreement = legal_agreement;
            // Like modifiedBy, gender is read here but not set by SetUserDetails. A round trip
            // through SetUserDetails and then GetUserDetails does not carry the model's Gender.
            userModel.Gender = gender;
            userModel.SSOFlag = SSOFlag;
            userModel.SSOMobile_ClientId = SSOMobileClientId;
            userModel.SSOMobile_LoginUrl = SSOMobileLoginUrl;
            userModel.SSOMobile_LogoutUrl = SSOMobileLogoutUrl;
            userModel.SSOMobile_RedirectLoginUri = SSOMobileRedirectLoginUri;
            userModel.SSOMobile_RedirectLogoutUri = SSOMobileRedirectLogoutUri;
            userModel.Token = AccessToken;
            userModel.RT = RefreshToken;
            userModel.AltEmail = altEmail;
            userModel.AltPhone = altPhone;
            userModel.PreferedLanguage = preferedLanguage;
            userModel.TimezoneId = timezoneId;
            userModel.DoNotAsk_Email = doNotAsk_Email;
            userModel.CountryCode = countryCode;
            userModel.Continent = continent;
            return userModel;
        }
        #region User Details
        /// <summary>
        /// UserId
        /// </summary>
        public string UserId
        {
            // The key is the literal "userId", not nameof, so renaming the property leaves stored
            // data reachable. Unlike most string properties, a missing value comes back as null
            // rather than string.Empty, so callers can tell "never set" apart from an empty id.
            get => Preferences.Get("userId", null);
            set => Preferences.Set("userId", value);
        }

        /// <summary>
        /// firstName
        /// </summary>
        public string firstName
        {
            // Keys built with nameof follow the property name exactly. Renaming firstName to
            // FirstName would change the key to "FirstName", and values already on devices would
            // then read as string.Empty.
            get => Preferences.Get(nameof(firstName), string.Empty);
            set => Preferences.Set(nameof(firstName), value);
        }
        /// <summary>
        /// lastName
        /// </summary>
        public string lastName
        {
            get => Preferences.Get(nameof(lastName), string.Empty);
            set => Preferences.Set(nameof(lastName), value);
        }
        /// <summary>
        /// fullName
        /// </summary>
        public string fullName
        {
            get => Preferences.Get(nameof(fullName), string.Empty);
            set => Preferences.Set(nameof(fullName), value);
        }
        /// <summary>
        /// Email
        /// </summary>
        public string Email
        {
            // The stored key is the lowercase literal "email" and does not follow the property
            // name. Changing the literal would orphan existing values.
            get => Preferences.Get("email", string.Empty);
            set => Preferences.Set("email", value);
        }
        /// <summary>
        /// DOB
        /// </summary>
        public DateTime DOB
        {
            // DateTime.MinValue stands for "no date stored". Callers that compare or format DOB
            // need to handle it.
            get => Preferences.Get(nameof(DOB), DateTime.MinValue);
            set => Preferences.Set(nameof(DOB), value);
        }
        /// <summary>
        /// phone
        /// </summary>
        public string phone
        {
            get => Preferences.Get(nameof(phone), string.Empty);
            set => Preferences.Set(nameof(phone), value);
        }
        /// <summary>
        /// UserName
        /// </summary>
        public string UserName
        {
            get => Preferences.Get("userName", string.Empty);
            set => Preferences.Set("userName", value);
        }
        /// <summary>
        /// validationKey
        /// </summary>
        public string validationKey
        {
            get => Preferences.Get(nameof(validationKey), string.Empty);
            set => Preferences.Set(nameof(validationKey), value);
        }
        /// <summary>
        /// siteKey
        /// </summary>
        public string siteKey
        {
            get => Preferences.Get(nameof(siteKey), string.Empty);
            set => Preferences.Set(nameof(siteKey), value);
        }
        /// <summary>
        /// password
        /// </summary>
        public string password
        {
            // Read through GetSecureValue. A password still held in plain Preferences under
            // "password" is moved into SecureStorage the first time it is read.
            get => GetSecureValue(nameof(password));
            set => SetSecureValue(nameof(password), value);
        }
        /// <summary>
        /// passwordSalt
        /// </summary>
        public string passwordSalt
        {
            get => GetSecureValue(nameof(passwordSalt));
            set => SetSecureValue(nameof(passwordSalt), value);
        }
        /// <summary>
        /// accountActive
        /// </summary>
        public bool accountActive
        {
            // Bool keys default to false when absent. A never-written account therefore reads as
            // inactive, not as unknown.
            get => Preferences.Get(nameof(accountActive), false);
            set => Preferences.Set(nameof(accountActive), value);
        }
        /// <summary>
        /// legal_agreement
        /// </summary>
        public bool legal_agreement
        {
            get => Preferences.Get(nameof(legal_agreement), false);
            set => Preferences.Set(nameof(legal_agreement), value);
        }
        /// <summary>
        /// twoFactorAuthEnabled
        /// </summary>
        public bool twoFactorAuthEnabled
        {
            get => Preferences.Get(nameof(twoFactorAuthEnabled), false);
            set => Preferences.Set(nameof(twoFactorAuthEnabled), value);
        }
        /// <summary>
        /// accessFailCount
        /// </summary>
        public string accessFailCount
        {
            // Stored as a string even though it holds a count, so arithmetic on it needs parsing
            // and an empty string means absent.
            get => Preferences.Get(nameof(accessFailCount), string.Empty);
            set => Preferences.Set(nameof(accessFailCount), value);
        }
        /// <summary>
        /// createdDate
        /// </summary>
        public string createdDate
        {
            // The created and modified dates are kept as plain strings, not DateTime keys. Their
            // format is whatever the model supplied.
            get => Preferences.Get(nameof(createdDate), string.Empty);
            set => Preferences.Set(nameof(createdDate), value);
        }
        /// <summary>
        /// createdBy
        /// </summary>
        public string createdBy
        {
            get => Preferences.Get(nameof(createdBy), string.Empty);
            set => Preferences.Set(nameof(createdBy), value);
        }
        /// <summary>
        /// modifiedDate
        /// </summary>
        public string modifiedDate
        {
            get => Preferences.Get(nameof(modifiedDate), string.Empty);
            set => Preferences.Set(nameof(modifiedDate), value);
        }
        /// <summary>
        /// modifiedBy
        /// </summary>
        public string modifiedBy
        {
            get => Preferences.Get(nameof(modifiedBy), string.Empty);
            set => Preferences.Set(nameof(modifiedBy), value);
        }
        /// <summary>
        /// roleName
        /// </summary>
        public string roleName
        {
            get => Preferences.Get(nameof(roleName), string.Empty);
            set => Preferences.Set(nameof(roleName), value);
        }
        /// <summary>
        /// gender
        /// </summary>
        public string gender
        {
            get => Preferences.Get(nameof(gender), string.Empty);
            set => Preferences.Set(nameof(gender), value);
        }
        /// <summary>
        /// adUser
        /// </summary>
        public bool adUser
        {
            get => Preferences.Get(nameof(adUser), false);
            set => Preferences.Set(nameof(adUser), value);
        }
        /// <summary>
        /// dailyFaild
        /// </summary>
        public bool dailyFaild
        {
            // dailyFaild is used as the key, with its spelling as it stands. Correcting the
            // property name would change the stored key as well.
            get => Preferences.Get(nameof(dailyFaild), false);
            set => Preferences.Set(nameof(dailyFaild), value);
        }
        /// <summary>
        /// pcpRequired
        /// </summary>
        public bool pcpRequired
        {
            get => Preferences.Get(nameof(pcpRequired), false);
            set => Preferences.Set(nameof(pcpRequired), value);
        }
        /// <summary>
        /// c19User
        /// </summary>
        public bool c19User
        {
            get => Preferences.Get(nameof(c19User), false);
            set => Preferences.Set(nameof(c19User), value);
        }
        /// <summary>
        /// daily
        /// </summary>
        public bool daily
        {
            get => Preferences.Get(nameof(daily), false);
            set => Preferences.Set(nameof(daily), value);
        }
        /// <summary>
        /// rtw
        /// </summary>
        public bool rtw
        {
            get => Preferences.Get(nameof(rtw), false);
            set => Preferences.Set(nameof(rtw), value);
        }
        /// <summary>
        /// risk
        /// </summary>
        public bool risk
        {
            get => Preferences.Get(nameof(risk), false);
            set => Preferences.Set(nameof(risk), value);
        }
        /// <summary>
        /// employer
        /// </summary>
        public string employer
        {
            get => Preferences.Get(nameof(employer), string.Empty);
            set => Preferences.Set(nameof(employer), value);
        }
        /// <summary>
        /// temperature
        /// </summary>
        public string temperature
        {
            get => Preferences.Get(nameof(temperature), string.Empty);
            set => Preferences.Set(nameof(temperature), value);
        }
        /// <summary>
        /// rtwQuarantine
        /// </summary>
        public string rtwQuarantine
        {
            get => Preferences.Get(nameof(rtwQuarantine), string.Empty);
            set => Preferences.Set(nameof(rtwQuarantine), value);
        }
        /// <summary>
        /// rtwIsolation
        /// </summary>
        public string rtwIsolation
        {
            get => Preferences.Get(nameof(rtwIsolation), string.Empty);
            set => Preferences.Set(nameof(rtwIsolation), value);
        }
        /// <summary>
        /// riskIsolation
        /// </summary>
        public string riskIsolation
        {
            get => Preferences.Get(nameof(riskIsolation), string.Empty);
            set => Preferences.Set(nameof(riskIsolation), value);
        }
        /// <summary>
        /// rtwSheduler
        /// </summary>
        public string rtwSheduler
        {
            // rtwSheduler keeps this spelling in its key too, because the key comes from nameof.
            get => Preferences.Get(nameof(rtwSheduler), string.Empty);
            set => Preferences.Set(nameof(rtwSheduler), value);
        }
        /// <summary>
        /// rtwRetake
        /// </summary>
        public bool rtwRetake
        {
            get => Preferences.Get(nameof(rtwRetake), false);
            set => Preferences.Set(nameof(rtwRetake), value);
        }
        /// <summary>
        /// dailyRetake
        /// </summary>
        public bool dailyRetake
        {
            get => Preferences.Get(nameof(dailyRetake), false);
            set => Preferences.Set(nameof(dailyRetake), value);
        }
        /// <summary>
        /// riskRetake
        /// </summary>
        public bool riskRetake
        {
            get => Preferences.Get(nameof(riskRetake), false);
            set => Preferences.Set(nameof(riskRetake), value);
        }
        /// <summary>
        /// isSymptomTrackerEnabled
        /// </summary>
        public bool isSymptomTrackerEnabled
        {
            get => Preferences.Get(nameof(isSymptomTrackerEnabled), false);
            set => Preferences.Set(nameof(isSymptomTrackerEnabled), value);
        }
        /// <summary>
        /// DeviceToken
        /// </summary>
        public static string DeviceToken
        {
            // This key is static and is saved and restored by ClearAll. A device token written
            // here outlives a clear of user data.
            get => Preferences.Get("deviceToken", string.Empty);
            set => Preferences.Set("deviceToken", value);
        }
        /// <summary>
        /// UserSession
        /// </summary>
        public static int UserSession
        {
            // UserSession is an int key defaulting to 0. ClearAll does not restore it, so it reads
            // 0 again after a clear.
            get => Preferences.Get(nameof(UserSession), 0);
            set => Preferences.Set(nameof(UserSession), value);
        }


        #endregion User Details
        #region Login
        /// <summary>
        /// IsFingerEnabled
        /// </summary>
        public static bool IsFingerEnabled
        {
            // The stored key is the literal "figerprint", spelled as it stands. It is not among
            // the values ClearAll restores, so a clear turns this flag back to false.
            get => Preferences.Get("figerprint", false);
            set => Preferences.Set("figerprint", value);
        }
        /// <summary>
        /// NotiFetchDateTime
        /// </summary>
        public static string NotiFetchDateTime
        {
            // A missing value reads as null, not string.Empty, so callers must handle null before
            // parsing it.
            get => Preferences.Get("NotificationFetchDateTime", null);
            set => Preferences.Set("NotificationFetchDateTime", value);
        }
        /// <summary>
        /// IsNotiBadgeVisible
        /// </summary>
        public static bool IsNotiBadgeVisible
        {
            get => Preferences.Get("NotificationBadgeVisible", false);
            set => Preferences.Set("NotificationBadgeVisible", value);
        }
        /// <summary>
        /// LoginStartDateTime
        /// </summary>
        public static DateTime LoginStartDateTime
        {
            // The default is DateTime.Now, taken afresh on every read. While the key is unset,
            // each get returns the current moment, and an elapsed time measured against it comes
            // out close to zero instead of failing.
            get => Preferences.Get(nameof(LoginStartDateTime), DateTime.Now);
            set => Preferences.Set(nameof(LoginStartDateTime), value);
        }

        /// <summary>
        /// SessionStartDateTime
        /// </summary>
        public static string SessionTimeOutStartDateTime
        {
            // The key is "SessionStartDateTime", and it differs from the property name. When
            // unset, each read returns the current time formatted with
            // AdminSettings.SendDateFormat, so parsing it back needs that same format.
            get => Preferences.Get("SessionStartDateTime", DateTime.Now.ToString(AdminSettings.SendDateFormat));
            set => Preferences.Set("SessionStartDateTime", value);
        }

        /// <summary>
        /// LocalNotificationId
        /// </summary>
        public static int LocalNotificationId
        {
            // Stored as an int that starts at 0 when absent. It is not kept across ClearAll, so it
            // starts from 0 again after a clear.
            get => Preferences.Get(nameof(LocalNotificationId), 0);
            set => Preferences.Set(nameof(LocalNotificationId), value);
        }
        /// <summary>
        /// SSOMobileLoginUrl
        /// </summary>
        public string SSOMobileLoginUrl
        {
            // The SSO endpoints and client id are instance properties filled by SetUserDetails
            // from the model's SSOMobile_ fields. They are plain Preferences, not secure storage.
            get => Preferences.Get(nameof(SSOMobileLoginUrl), string.Empty);
            set => Preferences.Set(nameof(SSOMobileLoginUrl), value);
        }
        /// <summary>
        /// SSOMobileLogoutUrl
        /// </summary>
        public string SSOMobileLogoutUrl
        {
            get => Preferences.Get(nameof(SSOMobileLogoutUrl), string.Empty);
            set => Preferences.Set(nameof(SSOMobileLogoutUrl), value);
        }
        /// <summary>
        /// SSOMobileClientId
        /// </summary>
        public string SSOMobileClientId
        {
            get => Preferences.Get(nameof(SSOMobileClientId), string.Empty);
            set => Preferences.Set(nameof(SSOMobileClientId), value);
        }
        /// <summary>
        /// SSOMobileRedirectLoginUri
        /// </summary>
        public string SSOMobileRedirectLoginUri
        {
            get => Preferences.Get(nameof(SSOMobileRedirectLoginUri), string.Empty);
            set => Preferences.Set(nameof(SSOMobileRedirectLoginUri), value);
        }
        /// <summary>
        /// SSOMobileRedirectLogoutUri
        /// </summary>
        public string SSOMobileRedirectLogoutUri
        {
            get => Preferences.Get(nameof(SSOMobileRedirectLogoutUri), string.Empty);
            set => Preferences.Set(nameof(SSOMobileRedirectLogoutUri), value);
        }
        /// <summary>
        /// SSOFlag
        /// </summary>
        public bool SSOFlag
        {
            // The key is the literal "ssoFlag", which differs from the property name by case.
            get => Preferences.Get("ssoFlag", false);
            set => Preferences.Set("ssoFlag", value);
        }

        /// <summary>
        /// AzureFlag
        /// </summary>
        public static bool AzureFlag
        {
            get => Preferences.Get(nameof(AzureFlag), false);
            set => Preferences.Set(nameof(AzureFlag), value);
        }
        
        /// <summary>
        /// SSOUserName
        /// </summary>
        public static string SSOUserName
        {
            get => Preferences.Get(nameof(SSOUserName), string.Empty);
            set => Preferences.Set(nameof(SSOUserName), value);
        }
        /// <summary>
        /// SSOZoneInfo
        /// </summary>
        public static string SSOZoneInfo
        {
            get => Preferences.Get(nameof(SSOZoneInfo), string.Empty);
            set => Preferences.Set(nameof(SSOZoneInfo), value);
        }
        /// <summary>
        /// SSOAccessToken
        /// </summary>
        public static string SSOAccessToken
        {
            // The SSO access, refresh and identity tokens go through SecureStorage. Their key
            // names come from nameof and are repeated in SecureKeys, so renaming a property means
            // updating both places.
            get => GetSecureValue(nameof(SSOAccessToken));
            set => SetSecureValue(nameof(SSOAccessToken), value);
        }
        /// <summary>
        /// SSORefreshToken
        /// </summary>
        public static string SSORefreshToken
        {
            get => GetSecureValue(nameof(SSORefreshToken));
            set => SetSecureValue(nameof(SSORefreshToken), value);
        }
        /// <summary>
        /// SSOAccessTokenExpiration
        /// </summary>
        public static DateTime SSOAccessTokenExpiration
        {
            // DateTime.MinValue means "no expiration stored". Comparing it with the current time
            // makes the token look expired.
            get => Preferences.Get(nameof(SSOAccessTokenExpiration), DateTime.MinValue);
            set => Preferences.Set(nameof(SSOAccessTokenExpiration), value);
        }
        /// <summary>
        /// SSOEmail
        /// </summary>
        public static string SSOEmail
        {
            get => Preferences.Get(nameof(SSOEmail), string.Empty);
            set => Preferences.Set(nameof(SSOEmail), value);
        }
        /// <summary>
        /// SSOIdentityToken
        /// </summary>
        public static string SSOIdentityToken
        {
            get => GetSecureValue(nameof(SSOIdentityToken));
            set => SetSecureValue(nameof(SSOIdentityToken), value);
        }
        /// <summary>
        /// PreviousLogedInUserId
        /// </summary>
        public static string PreviousLogedInUserId
        {
            // This is one of the values ClearAll keeps. The id of the last signed-in user is still
            // available after a clear.
            get => Preferences.Get(nameof(PreviousLogedInUserId), string.Empty);
            set => Preferences.Set(nameof(PreviousLogedInUserId), value);
        }

        /// <summary>
        /// SSO
        /// </summary>
        public static void SetSSOInfoDetails(SSOInfoModel ssoInfoModel)
        {
            // The writes follow the same pattern as SetUserDetails, one key at a time. Null token
            // fields delete their secure entries, and a null ssoInfoModel throws before any write.
            SSOUserName = ssoInfoModel.SSOUserName;
            SSOZoneInfo = ssoInfoModel.SSOZoneInfo;
            SSOAccessToken = ssoInfoModel.SSOAccessToken;
            SSORefreshToken = ssoInfoModel.SSORefreshToken;
            SSOAccessTokenExpiration = ssoInfoModel.SSOAccessTokenExpiration;
            SSOEmail = ssoInfoModel.SSOEmail;
            SSOIdentityToken = ssoInfoModel.SSOIdentityToken;
        }

        /// <summary>
        /// Builds a new model from storage on each call. Absent tokens come back as string.Empty
        /// and an absent expiration as DateTime.MinValue.
        /// </summary>
        public static SSOInfoModel GetSSOInfoDetails()
        {
            var ssoInfoModel = new SSOInfoModel();
            ssoInfoModel.SSOUserName = SSOUserName;
            ssoInfoModel.SSOZoneInfo = SSOZoneInfo;
            ssoInfoModel.SSOAccessToken = SSOAccessToken;
            ssoInfoModel.SSORefreshToken = SSORefreshToken;
            ssoInfoModel.SSOAccessTokenExpiration = SSOAccessTokenExpiration;
            ssoInfoModel.SSOEmail = SSOEmail;
            ssoInfoModel.SSOIdentityToken = SSOIdentityToken;
            return ssoInfoModel;
        }


        /// <summary>
        /// AltEmail
        /// </summary>
        public string altEmail
        {
            // The key is the literal "ALTEmail", not the property name.
            get => Preferences.Get("ALTEmail", string.Empty);
            set => Preferences.Set("ALTEmail", value);
        }
        /// <summary>
        /// AltPhone
        /// </summary>
        public string altPhone
        {
            get => Preferences.Get("ALTPhone", string.Empty);
            set => Preferences.Set("ALTPhone", value);
        }
        /// <summary>
        /// EmployerId
        /// </summary>
        public string employerId
        {
            get => Preferences.Get("EmployerId", string.Empty);
            set => Preferences.Set("EmployerId", value);
        }
        /// <summary>
        /// EmployerName
        /// </summary>
        public string employerName
        {
            // employerName has its own key, "EmployerName", but neither SetUserDetails nor
            // GetUserDetails touches it. Only code that sets it directly fills it.
            get => Preferences.Get("EmployerName", string.Empty);
            set => Preferences.Set("EmployerName", value);
        }
        /// <summary>
        /// PreferedLanguage
        /// </summary>
        public string preferedLanguage
        {
            get => Preferences.Get("PreferedLanguage", string.Empty);
            set => Preferences.Set("PreferedLanguage", value);
        }

        /// <summary>
        /// PreviousApplicationVersion
        /// </summary>
        public static string PreviousApplicationVersion
        {
            // The key is "WMApplicationVersion", which differs from the property name. Both this
            // value and the build number are kept across ClearAll.
            get => Preferences.Get("WMApplicationVersion", string.Empty);
            set => Preferences.Set("WMApplicationVersion", value);
        }

        /// <summary>
        /// PreviousApplicationBuildNumber
        /// </summary>
        public static string PreviousApplicationBuildNumber
        {
            get => Preferences.Get("WMApplicationBuildNumber", string.Empty);
            set => Preferences.Set("WMApplicationBuildNumber", value);
        }

        /// <summary>
        /// PreviousOSVersion
        /// </summary>
        public static string PreviousOSVersion
        {
            get => Preferences.Get(nameof(PreviousOSVersion), string.Empty);
            set => Preferences.Set(nameof(PreviousOSVersion), value);
        }
        /// <summary>
        /// BiometricInfoAlertDisplayLater
        /// </summary>
        public static bool BiometricInfoAlertDisplayLater
        {
            // The default is true, not false. A missing key reads as true, and ClearAll writes the
            // captured value back explicitly, so after a clear the key exists even if it was
            // absent before.
            get => Preferences.Get(nameof(BiometricInfoAlertDisplayLater), true);
            set => Preferences.Set(nameof(BiometricInfoAlertDisplayLater), value);
        }
        /// <summary>
        /// IsAddDevicePendingForVersionUpdate
        /// </summary>
        public static bool IsAddDevicePendingForVersionUpdate
        {
            // The default is true, so a fresh install, or one where the key was never written,
            // reads as pending. This key is not restored by ClearAll, so a clear makes it read
            // true again.
            get => Preferences.Get(nameof(IsAddDevicePendingForVersionUpdate), true);
            set => Preferences.Set(nameof(IsAddDevicePendingForVersionUpdate), value);
        }

        /// <summary>
        /// AccessToken
        /// </summary>
        public static string AccessToken
        {
            // The secure key is the literal "token", kept in step with SecureKeys so that ClearAll
            // removes it.
            get => GetSecureValue("token");
            set => SetSecureValue("token", value);
        }

        /// <summary>
        /// RefreshToken
        /// </summary>
        public static string RefreshToken
        {
            get => GetSecureValue("rt");
            set => SetSecureValue("rt", value);
        }

        /// <summary>
        /// This must list every key that is ever passed to SetSecureValue. ClearAll only removes
        /// these from SecureStorage, so a new secure property whose key is not added here keeps its
        /// secret after a clear.
        /// </summary>
        private static readonly string[] SecureKeys =
        {
            nameof(password), nameof(passwordSalt), nameof(SSOAccessToken), nameof(SSORefreshToken),
            nameof(SSOIdentityToken), "token", "rt"
        };

        /// <summary>
        /// The secret is read synchronously by blocking on SecureStorage.GetAsync. If nothing is
        /// there but plain Preferences still holds the key, that value is copied into
        /// SecureStorage, and the SetSecureValue call removes the plain copy. For example, with
        /// "token" = "abc" in Preferences only, the first read returns "abc" and moves it, and
        /// later reads find it in SecureStorage directly.
        /// </summary>
        private static string GetSecureValue(string key)
        {
            var value = SecureStorage.GetAsync(key).GetAwaiter().GetResult();
            if (value == null && Preferences.ContainsKey(key))
            {
                value = Preferences.Get(key, string.Empty);
                SetSecureValue(key, value);
            }
            // A missing secret returns string.Empty rather than null. Callers cannot tell "never
            // stored" apart from "stored empty".
            return value ?? string.Empty;
        }

        /// <summary>
        /// A null value deletes the secure entry. Any other value, including an empty string, is
        /// stored.
        /// </summary>
        private static void SetSecureValue(string key, string value)
        {
            if (value == null)
                SecureStorage.Remove(key);
            else
                SecureStorage.SetAsync(key, value).GetAwaiter().GetResult();
            // The plain preference under the same key is removed in every case, so after any write
            // the secret exists in at most one place, SecureStorage. This is also how
            // GetSecureValue retires a migrated copy.
            Preferences.Remove(key);
        }
        /// <summary>
        /// An int defaulting to 0 when absent. SetUserDetails and GetUserDetails carry it to and
        /// from the model's TimezoneId.
        /// </summary>
        public int timezoneId
        {
            get => Preferences.Get(nameof(timezoneId), 0);
            set => Preferences.Set(nameof(timezoneId), value);
        }
        /// <summary>
        /// A missing value reads as null. ClearAll does not keep it, so it is cleared along with
        /// the user data.
        /// </summary>
        public static string AuthenticationData
        {
            get => Preferences.Get(nameof(AuthenticationData), null);
            set => Preferences.Set(nameof(AuthenticationData), value);
        }

        /// <summary>
        /// doNotAsk_Email
        /// </summary>
        public static bool doNotAsk_Email
        {
            get => Preferences.Get(nameof(doNotAsk_Email), false);
            set => Preferences.Set(nameof(doNotAsk_Email), value);
        }

        /// <summary>
        /// IsNewDeviceTokenFound
        /// </summary>
        public static bool IsNewDeviceTokenFound
        {
            get => Preferences.Get(nameof(IsNewDeviceTokenFound), false);
            set => Preferences.Set(nameof(IsNewDeviceTokenFound), value);
        }

        /// <summary>
        /// PreviousDeviceToken
        /// </summary>
        public static string PreviousDeviceToken
        {
            get => Preferences.Get(nameof(PreviousDeviceToken), null);
            set => Preferences.Set(nameof(PreviousDeviceToken), value);
        }

        /// <summary>
        /// NotificationOffInfoAlertDisplayLater
        /// </summary>
        public static bool NotificationOffInfoAlertDisplayLater
        {
            get => Preferences.Get(nameof(NotificationOffInfoAlertDisplayLater), true);
            set => Preferences.Set(nameof(NotificationOffInfoAlertDisplayLater), value);
        }

        /// <summary>
        /// PreferredAppLanguage
        /// </summary>
        public static string PreferredAppLanguage
        {
            // When absent, this falls back to AdminSettings.LanguageUserPreferredKey. ClearAll
            // captures the effective value, which may be that default, and writes it back, so
            // after a clear the key is present.
            get => Preferences.Get(nameof(PreferredAppLanguage), AdminSettings.LanguageUserPreferredKey);
            set => Preferences.Set(nameof(PreferredAppLanguage), value);
        }

        /// <summary>
        /// Static, with a null default. It is written by SetUserDetails, not kept by ClearAll, and
        /// so reads null again after a clear.
        /// </summary>
        public static string countryCode
        {
            get => Preferences.Get(nameof(countryCode), null);
            set => Preferences.Set(nameof(countryCode), value);
        }

        public static string continent
        {
            get => Preferences.Get(nameof(continent), null);
            set => Preferences.Set(nameof(continent), value);
        }

        /// <summary>
        /// IsMFA
        /// </summary>
        public static bool IsMFA
        {
            // A bool defaulting to false. It is not in ClearAll's preserved set.
            get => Preferences.Get(nameof(IsMFA), false);
            set => Preferences.Set(nameof(IsMFA), value);
        }

        /// <summary>
        /// RateReviewShowingStatus
        /// </summary>
        public static string RateReviewShowingStatus
        {
            get => Preferences.Get(nameof(RateReviewShowingStatus), null);
            set => Preferences.Set(nameof(RateReviewShowingStatus), value);
        }

        /// <summary>
        /// CalculatedAlertDisplayDate
        /// </summary>
        public static DateTime CalculatedAlertDisplayDate
        {
            get => Preferences.Get(nameof(CalculatedAlertDisplayDate), DateTime.MinValue);
            set => Preferences.Set(nameof(CalculatedAlertDisplayDate), value);
        }

        /// <summary>
        /// UserNameSaved
        /// </summary>
        public static string UserNameSaved
        {
            // A missing value reads as null. This one is preserved by ClearAll, so a remembered
            // user name survives a clear, while IsUserPasswordSaved does not and returns to false.
            get => Preferences.Get(nameof(UserNameSaved), null);
            set => Preferences.Set(nameof(UserNameSaved), value);
        }

        /// <summary>
        /// IsUserPasswordSaved
        /// </summary>
        public static bool IsUserPasswordSaved
        {
            get => Preferences.Get(nameof(IsUserPasswordSaved), false);
            set => Preferences.Set(nameof(IsUserPasswordSaved), value);
        }

        /// <summary>
        /// WorkMattersDeviceID
        /// </summary>
        public static string WorkMattersDeviceID
        {
            // The key is "WorkMattersDeviceIDKey", which differs from the property name. It is
            // kept across ClearAll, so the device id stays stable through clears.
            get => Preferences.Get("WorkMattersDeviceIDKey", null);
            set => Preferences.Set("WorkMattersDeviceIDKey", value);
        }

        /// <summary>
        /// APITimeOutMilliSeconds
        /// </summary>
        public static int APITimeOutMilliSeconds
        {
            // Writing any value, including 0, stores it, and the default is then no longer used
            // until the key is removed, for example by ClearAll.
            get => Preferences.Get(nameof(APITimeOutMilliSeconds), 10000);//default 10000 milliseconds
            set => Preferences.Set(nameof(APITimeOutMilliSeconds), value);
        }
        /// <summary>
        /// Site maintenance message
        /// </summary>
        public static string MaintenanceAssistanceMessageEN
        {
            // The EN, ES and FR messages each have their own nullable key. All three are preserved
            // by ClearAll.
            get => Preferences.Get(nameof(MaintenanceAssistanceMessageEN), null);
            set => Preferences.Set(nameof(MaintenanceAssistanceMessageEN), value);
        }
        public static string MaintenanceAssistanceMessageES
        {
            get => Preferences.Get(nameof(MaintenanceAssistanceMessageES), null);
            set => Preferences.Set(nameof(MaintenanceAssistanceMessageES), value);
        }
        public static string MaintenanceAssistanceMessageFR
        {
            get => Preferences.Get(nameof(MaintenanceAssistanceMessageFR), null);
            set => Preferences.Set(nameof(MaintenanceAssistanceMessageFR), value);
        }

        /// <summary>
        /// ServerStatusURL
        /// </summary>
        public static string ServerStatusURL
        {
            // The key is "MaintenanceServerStatusURL", not the property name. It is null when it
            // has never been set.
            get => Preferences.Get("MaintenanceServerStatusURL", null);
            set => Preferences.Set("MaintenanceServerStatusURL", value);
        }

        /// <summary>
        /// The values to keep are read into locals first. Reading them after Preferences.Clear
        /// would return their defaults, and the previous values would be lost.
        /// </summary>
        public static void ClearAll()
        {
            // Each capture goes through the getter, so an absent key yields that getter's default.
            // For example, a missing BiometricInfoAlertDisplayLater is captured as true, and that
            // true is then written back.
            string tempDeviceToken = DeviceToken;
            string tempPreviousLogedInUserId = PreviousLogedInUserId;
            bool tempBiometricInfoAlertDisplayLater = BiometricInfoAlertDisplayLater;
            string tempPreviousDeviceToken = PreviousDeviceToken;
            bool tempNotificationOffInfoAlertDisplayLater = NotificationOffInfoAlertDisplayLater;
            string prevAppVersion = PreviousApplicationVersion;
            string prevAppBuildNumber = PreviousApplicationBuildNumber;
            string preApplanguage = PreferredAppLanguage;
            string tempReviewShowingStatus = RateReviewShowingStatus;
            DateTime tempCalculatedAlertDisplayDate = CalculatedAlertDisplayDate;
            string tempMaintenanceAssistanceMessageEN = MaintenanceAssistanceMessageEN;
            string tempMaintenanceAssistanceMessageES = MaintenanceAssistanceMessageES;
            string tempMaintenanceAssistanceMessageFR = MaintenanceAssistanceMessageFR;
            string tempServerStatusURL = ServerStatusURL;
            string tempUserNameSaved = UserNameSaved;
            string tempWorkMatterDevId = WorkMattersDeviceID;

            // Every plain preference is removed here. That includes the user profile, login flags
            // and SSO settings not captured above, so only the sixteen captured values return.
            Preferences.Clear();
            // Preferences.Clear does not touch SecureStorage, so the secret keys are removed one
            // by one from the SecureKeys list.
            foreach (var key in SecureKeys)
                SecureStorage.Remove(key);

            // Added temporary logics to resolve - Unwanted clear of properties that should not be done  
            DeviceToken = tempDeviceToken;
            // The restores run through the same setters, after both stores have been wiped. Adding
            // a new value to keep needs both a capture before the clear and a restore here.
            PreviousLogedInUserId = tempPreviousLogedInUserId;
            PreviousDeviceToken = tempPreviousDeviceToken;
            BiometricInfoAlertDisplayLater = tempBiometricInfoAlertDisplayLater;
            NotificationOffInfoAlertDisplayLater = tempNotificationOffInfoAlertDisplayLater;
            PreviousApplicationVersion = prevAppVersion;
            PreviousApplicationBuildNumber = prevAppBuildNumber;
            PreferredAppLanguage = preApplanguage;
            RateReviewShowingStatus = tempReviewShowingStatus;
            CalculatedAlertDisplayDate = tempCalculatedAlertDisplayDate;
            MaintenanceAssistanceMessageEN = tempMaintenanceAssistanceMessageEN;
            MaintenanceAssistanceMessageES = tempMaintenanceAssistanceMessageES;
            MaintenanceAssistanceMessageFR = tempMaintenanceAssistanceMessageFR;
            ServerStatusURL = tempServerStatusURL;
            UserNameSaved = tempUserNameSaved;
            // This is the last restore. Once the method returns, the preserved device-level values
            // and their defaults are back in Preferences, and every secret listed in SecureKeys is
            // gone.
            WorkMattersDeviceID = tempWorkMatterDevId;
        }
        #endregion Login
    }
}
