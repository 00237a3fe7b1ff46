namespace RenlaVik.Settings
{
    /// <summary>
    /// Addresses of the app's own backend. Endpoint paths start with a slash and are appended to
    /// the base URL of the connector that calls them.
    /// </summary>
    public class APISettings
    {
        #region Base URLs

        /// <summary>
        /// Host name alone (no scheme); the reachability check connects to port 443 of it.
        /// </summary>
        public static string BASE_URL
        {
            get
            {
                return "localhost";
            }
        }

        /// <summary>
        /// Base for most endpoint paths below. It ends without a slash and each path starts with
        /// one, so plain concatenation gives exactly one slash. MaintenanceDetailsInfo and
        /// SondeDetail name their own bases.
        /// </summary>
        public static string API_BASE_URL
        {
            get
            {
                return "http://localhost:443/api";
            }
        }

        /// <summary>
        /// The maintenance call goes here using the app's Basic credentials, not a user token.
        /// </summary>
        public static string MAINTENANCE_LAMBDA_BASE_URL
        {
            get
            {
                return "http://localhost:443/maintenance";
            }
        }

        /// <summary>
        /// The base that SondeDetail is joined to.
        /// </summary>
        public static string SONDE_LAMBDA_BASE_URL
        {
            get
            {
                return "http://localhost:443/lambda";
            }
        }

        /// <summary>
        /// Sent in place of the password when a user signed in through the company sign-in.
        /// </summary>
        public static string SSOKey
        {
            get
            {
                return "RenlaVik-SSO-5d2e8a41c7f3";
            }
        }

        /// <summary>
        /// The app's own API credentials ("user:secret"), which its server checks: sent as Basic
        /// authorization on the calls made before sign-in (ObraVoBasic) and on the maintenance
        /// call (MaintenanceBasic).
        /// </summary>
        public static string BASIC_AUTH_CREDENTIALS = "renlavik-mobile:vRA3n6RKFwoCZWaN5ZrZNKlT";

        #endregion

        #region Sign-in and account

        /// <summary>
        /// Version suffixes such as V2 are part of the route, so each version is a different server
        /// endpoint.
        /// </summary>
        public static string LoginDetailsV2 = "/LoginDetailsV2";
        public static string VerifyPasswordV2 = "/VerifyPasswordV2";
        public static string RefreshToken = "/RefreshToken";
        public static string UserInfo = "/UserInfo";
        public static string ChangePassword = "/ChangePassword";
        public static string VerifyEmail = "/VerifyEmail";
        public static string SendUsername = "/SendUsername";
        public static string GetSecurityQuestions = "/GetSecurityQuestions";
        public static string GetUserSecurityQuestion = "/GetUserSecurityQuestion";
        public static string VerifyUserSecurityQuestion = "/VerifyUserSecurityQuestion";
        public static string ResetPasswordWithSecurityQuestionV2 = "/ResetPasswordWithSecurityQuestionV2";
        public static string ValidateKey = "/ValidateKey";
        public static string AddSigInDetailsV2 = "/AddSigInDetailsV2";
        public static string CheckObraVoUserByIdV2 = "/CheckObraVoUserByIdV2";
        public static string GetAppVersionAndUpdateStatus = "/GetAppVersionAndUpdateStatus";
        /// <summary>
        /// The BasicAuth suffix marks routes called with the app's Basic credentials before
        /// sign-in. BearerAuth and BearerToken mark routes that take the signed-in user's token.
        /// </summary>
        public static string MobileAppRatingStatusBasicAuth = "/MobileAppRatingStatusBasicAuth";

        #endregion

        #region Menu, devices and notifications

        public static string GetMenuItems = "/GetMenuItems";
        public static string UpdateSurveyButtons = "/UpdateSurveyButtons";
        public static string AddDevice = "/AddDevice";
        public static string DeleteDevice = "/DeleteDevice";
        public static string GetNotifications = "/GetNotifications";
        public static string ReadStatusUpdate = "/ReadStatusUpdate";
        public static string GetHelpConfigurationByEmployer = "/GetHelpConfigurationByEmployer";

        #endregion

        #region Consents

        public static string ConsentDetailsBasicAuth = "/ConsentDetailsBasicAuth";
        public static string SignConsentBearerToken = "/SignConsentBearerToken";
        public static string ConsentDataAuthorisation = "/ConsentDataAuthorisation";
        /// <summary>
        /// V1 and V2 are separate routes, and both are kept.
        /// </summary>
        public static string SendConsentEmailV1 = "/SendConsentEmailV1";
        public static string SendConsentEmailV2 = "/SendConsentEmailV2";
        public static string GetConsentBasicAuth = "/GetConsentBasicAuth";
        public static string SaveSignedConsentBasicAuth = "/SaveSignedConsentBasicAuth";
        /// <summary>
        /// The same route name without BasicAuth, for use once the user is signed in.
        /// </summary>
        public static string SaveSignedConsentAuth = "/SaveSignedConsentAuth";
        public static string GetConsentList = "/GetConsentList";
        public static string GetFormatClientSettings = "/GetFormatClientSettings";
        public static string GetUserConsentDetails = "/GetUserConsentDetails";
        public static string SaveAllConsentsBasicAuth = "/SaveAllConsentsBasicAuth";
        public static string SaveAllConsentsBearerAuth = "/SaveAllConsentsBearerAuth";

        #endregion

        #region Profile and look-up lists

        public static string SavePhone = "/SavePhone";
        public static string GetUserProfile = "/GetUserProfile";
        public static string SaveUserProfile = "/SaveUserProfile";
        public static string GetErSms = "/GetErSms";
        public static string GetPhoneCodesBasicAuth = "/GetPhoneCodesBasicAuth";
        public static string GetCountriesBasicAuth = "/GetCountriesBasicAuth";
        public static string GetStates = "/GetStates";
        /// <summary>
        /// GetStates and GetStatesBasicAuth both exist, one for each side of sign-in.
        /// </summary>
        public static string GetStatesBasicAuth = "/GetStatesBasicAuth";
        public static string GetCitiesBasicAuth = "/GetCitiesBasicAuth";
        public static string GetCountiesBasicAuth = "/GetCountiesBasicAuth";
        public static string GetGenderBasicAuth = "/GetGenderBasicAuth";
        public static string GetRaceBasicAuth = "/GetRaceBasicAuth";
        public static string GetEthnicityBasicAuth = "/GetEthnicityBasicAuth";
        public static string GetTimezonesBearerAuth = "/GetTimezonesBearerAuth";
        public static string GetEmployersBearerAuth = "/GetEmployersBearerAuth";

        #endregion

        #region Wallet passes

        public static string SurveyPassBook = "/SurveyPassBook";
        public static string TestResultPassBook = "/TestResultPassBook";
        public static string AttestationWalletPass = "/AttestationWalletPass";

        #endregion

        #region Testing

        public static string EmployeesTestingPackageBasicAuth = "/EmployeesTestingPackageBasicAuth";
        /// <summary>
        /// Paired with the BasicAuth route above, split by the credentials each expects.
        /// </summary>
        public static string EmployeesTestingPackageBearerAuth = "/EmployeesTestingPackageBearerAuth";
        public static string GetTestingResultsV2 = "/GetTestingResultsV2";
        public static string GetTestingResultDocumentDownload = "/GetTestingResultDocumentDownload";
        public static string EmployeePackageAgreement = "/EmployeePackageAgreement";
        public static string GetTestingDemographicInfoByUserNameBasicAuth = "/GetTestingDemographicInfoByUserNameBasicAuth";
        public static string GetTestingDemographicInfoBuUserIdBearerAuth = "/GetTestingDemographicInfoBuUserIdBearerAuth";
        public static string AddDemographicDetailsBasicAuth = "/AddDemographicDetailsBasicAuth";
        public static string AddNewTestBearerAuth = "/AddNewTestBearerAuth";
        public static string GetTestingListBearerAuth = "/GetTestingListBearerAuth";
        public static string GetVendorBasicAuth = "/GetVendorBasicAuth";

        #endregion

        #region Medical history

        public static string CheckMedicalHistory = "/CheckMedicalHistory";
        public static string GetViewStatusInMedicalHistory = "/GetViewStatusInMedicalHistory";
        public static string GetAllManufacturers = "/GetAllManufacturers";
        public static string GetLabList = "/GetLabList";
        public static string CheckLabTestingUploadRequired = "/CheckLabTestingUploadRequired";
        public static string GetVaccines = "/GetVaccines";
        public static string GetVaccineProducts = "/GetVaccineProducts";
        public static string GetMedicalHistoryDocuments = "/GetMedicalHistoryDocuments";
        public static string GetAllTestTypes = "/GetAllTestTypes";
        public static string GetAntibodyTiterTestingPurposeType = "/GetAntibodyTiterTestingPurposeType";
        public static string GetAntibodyTiterResultTypes = "/GetAntibodyTiterResultTypes";
        public static string GetLabTestingResultTypes = "/GetLabTestingResultTypes";
        public static string AddOrEditMedicalHistoryDetails = "/AddOrEditMedicalHistoryDetails";
        public static string DeleteMedicalHistoryDetails = "/DeleteMedicalHistoryDetails";
        public static string GetMedicalHistoryDetails = "/GetMedicalHistoryDetails";
        public static string DownloadMedicalHistoryDocument = "/DownloadMedicalHistoryDocument";
        public static string GetVaccinatedInfo = "/GetVaccinatedInfo";
        public static string GetAntibodyTitersInfo = "/GetAntibodyTitersInfo";
        public static string GetLabTestingInfo = "/GetLabTestingInfo";

        #endregion

        #region Sonde

        public static string SaveSondeFile = "/SaveSondeFile";
        public static string SaveSondeUserDetail = "/SaveSondeUserDetail";
        public static string GetUserAvailableSonde = "/GetUserAvailableSonde";
        /// <summary>
        /// Joined to SONDE_LAMBDA_BASE_URL; the same path takes POST and PUT.
        /// </summary>
        public static string SondeDetail = "/SondeDetail";

        #endregion

        #region Attestation and orders

        public static string GetAttestationInfo = "/GetAttestationInfo";
        public static string SaveAttestationInfo = "/SaveAttestationInfo";
        public static string CheckSelfOrdering = "/CheckSelfOrdering";
        public static string GetEmployeeOrderDetails = "/GetEmployeeOrderDetails";
        public static string GetSelfOrderingTestKitTypesById = "/GetSelfOrderingTestKitTypesById";
        public static string GetAssignedVendor = "/GetAssignedVendor";
        public static string PlaceEmployeeOrder = "/PlaceEmployeeOrder";
        public static string GetAllOrderTypes = "/GetAllOrderTypes";

        #endregion

        #region Maintenance

        /// <summary>
        /// Joined to MAINTENANCE_LAMBDA_BASE_URL.
        /// </summary>
        public static string MaintenanceDetailsInfo = "/MaintenanceDetailsInfo";

        #endregion
    }
}
