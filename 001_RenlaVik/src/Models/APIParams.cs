/*
 * Request parameter holders: each class groups the values for one kind of call into public
 * auto-properties, and none has a constructor, validation or behavior. Callers set only the
 * properties they need. Anything left unset keeps its default: null for strings, objects and
 * lists, false for bools, zero for numbers, null for nullable longs and DateTime.MinValue for the
 * one DateTime. Some classes nest others: AddSigInDetails wraps a Users record, and
 * SentEmailConsentParams and SaveAllConsentsParams carry lists of ConsentUpdateModel.
 */
using System;
using System.Collections.Generic;

namespace RenlaVik.Models
{
    public class VerifyUserNameParams
    {
        public string UserName { get; set; }
    }

    /// <summary>
    /// Combines login credentials, SSO fields and device details in one object. AdUser and SSOFlag
    /// default to false, so a caller making an SSO or AdUser login must set them explicitly.
    /// </summary>
    public class VerifyPasswordParams
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string SiteKey { get; set; }
        public bool AdUser { get; set; }
        public string SSOKey { get; set; }
        public bool SSOFlag { get; set; }
        public string ClientPlatform { get; set; }
        public string DeviceType { get; set; }
        public string OSType { get; set; }
        public string AppVersion { get; set; }
        public string DeviceModel { get; set; }
        public string UniqueDeviceId { get; set; }
    }

    public class VerifyEmailParams
    {
        public string Email { get; set; }
    }

    public class GetTokenParams
    {
        public string UserName { get; set; }
        public string Email { get; set; }
    }

    public class UserIdOnlyParams
    {
        public string UserId { get; set; }
    }

    public class UserNameOnlyParam
    {
        public string UserName { get; set; }
    }

    public class GetMenuItemsParams
    {
        public string UserId { get; set; }
    }

    public class GetHelpConfigParams
    {
        public string EmployerId { get; set; }
    }

    public class DeleteDeviceParams
    {
        public string UserId { get; set; }
        public string PushNotificationToken { get; set; }
    }

    public class GetNotificationsParams
    {
        public string UserId { get; set; }
        public string SendDateTime { get; set; }
    }

    public class SendUserNameParams
    {
        public string UserName { get; set; }
    }

    public class GetQuestionAndAnswerParams
    {
        public string UserName { get; set; }
    }

    /// <summary>
    /// Carries the new password together with the chosen security question and its answer.
    /// QuestionId is a string here, as it is in VerifyUserSecurityQuestion.
    /// </summary>
    public class ResetPasswordParams
    {
        public string Password { get; set; }
        public string UserName { get; set; }
        public string QuestionId { get; set; }
        public string Answer { get; set; }
    }

    /// <summary>
    /// Registration payload. ConsentId is a long that stays 0 unless set, and SSOFlag, AdUser,
    /// Legal_agreement, PasswordSaltBool and IsMFA all default to false.
    /// </summary>
    public class RegisterUser
    {
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public string EmployerName { get; set; }
        public string FullName { get; set; }

        public bool SSOFlag { get; set; }
        public bool AdUser { get; set; }
        public bool Legal_agreement { get; set; }
        public string SiteKey { get; set; }
        public string PreferedLanguage { get; set; }
        public string ValidationKey { get; set; }
        public string CountryCode { get; set; }
        public string Continent { get; set; }
        public long ConsentId { get; set; }
        public bool PasswordSaltBool { get; set; }
        public bool IsMFA { get; set; }
    }

    /// <summary>
    /// UserId is an int here, while most classes in this file use a string UserId, so values must
    /// be converted when copied between them.
    /// </summary>
    public class ConsentDataAuthorisation
    {
        public string Employer { get; set; }
        public int UserId { get; set; }
    }

    /// <summary>
    /// Holds a subset of RegisterUser's fields (UserName, SSOFlag, ValidationKey, Legal_agreement)
    /// with the same names and types, so values copy across directly.
    /// </summary>
    public class ValidateKey
    {
        public string UserName { get; set; }
        public bool SSOFlag { get; set; }
        public string ValidationKey { get; set; }
        public bool Legal_agreement { get; set; }
    }

    /// <summary>
    /// AdUser, Password, SiteKey, UserId and UserName match RegisterUser's properties of the same
    /// name in both name and type.
    /// </summary>
    public class Users
    {
        public bool AdUser { get; set; }
        public string Password { get; set; }
        public string SiteKey { get; set; }
        public string UserId { get; set; }
        public string UserName { get; set; }
    }

    /// <summary>
    /// Both nested objects are references that stay null until assigned, so each must be set or
    /// checked before its members are read.
    /// </summary>
    public class AddSigInDetails
    {
        public Users Users { get; set; }
        public SecurityQuestionsAndAnswers SecurityQuestionsAndAnswers { get; set; }
    }

    public class ConsentEmailParams
    {
        public string UserName { get; set; }
        public string FullName { get; set; }
    }

    public class UserPreferenceParams
    {
        public string PhonePrompt { get; set; }
        public string UserId { get; set; }
        public int TimezoneId { get; set; }
        public string AltEmail { get; set; }
        public bool DoNotAskEmail { get; set; }
        /// <summary>
        /// DOB is a non-nullable DateTime, so an unset date reads as DateTime.MinValue rather than
        /// null. TimezoneId above is an int that defaults to 0 when unset.
        /// </summary>
        public DateTime DOB { get; set; }
    }

    /// <summary>
    /// Takes UserId as an int, unlike UserIdOnlyParams, whose UserId is a string.
    /// </summary>
    public class ErSmsParams
    {
        public int UserId { get; set; }
    }

    public class VerifyUserSecurityQuestion
    {
        public string UserName { get; set; }
        public string QuestionId { get; set; }
        public string Answer { get; set; }
    }

    public class PassBookRequest
    {
        public string UserId { get; set; }
        public string SurveyType { get; set; }
        public string SurveyDate { get; set; }
        public string LangKey { get; set; }
    }

    public class ConsentRequestParams
    {
        public string UserName { get; set; }
        public int ConsentType { get; set; }
        public string ConsentLanguage { get; set; }
    }

    public class APISuccessParams
    {
        public string Response { get; set; }
    }

    public class RefreshTokenParams
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
    }

    /// <summary>
    /// StartDate and EndDate are typed object, so any value, such as a DateTime or a string, can be
    /// assigned to them. Offset and Limit are strings, and EmployerId and EmployerIds are two
    /// separate string fields.
    /// </summary>
    public class TestingResultsParams
    {
        public string EmployerId { get; set; }
        public string EmployerIds { get; set; }
        public string UserName { get; set; }
        public object StartDate { get; set; }
        public object EndDate { get; set; }
        public string Offset { get; set; }
        public string Limit { get; set; }
        public string EmployerName { get; set; }
        public string QualificationStatus { get; set; }
        public string TestResultCode { get; set; }
        public string TestResultCodeName { get; set; }
        public string VendorName { get; set; }
        public string SpecimenType { get; set; }
        public string Lob { get; set; }
        public string HomeBase { get; set; }
        public string MatchStatus { get; set; }
        public string UserId { get; set; }
        public string UserDOBSearch { get; set; }
        public string VendorTestKitIdentifier { get; set; }
        public string TestKitTypeName { get; set; }
        public string ReferenceName { get; set; }

        public string EmployeeID { get; set; }
        public string CreatedBy { get; set; }
    }

    public class TestingResulstDownloadParams
    {
        public string UserName { get; set; }
        public string UserID { get; set; }
        public string EmployerId { get; set; }
        public string TestResultID { get; set; }
        public string VendorName { get; set; }
    }

    public class EmployeePackageAgreementParams
    {
        public string UserName { get; set; }
        public string Rolename { get; set; }
        public string Employername { get; set; }
    }

    public class TestingPassRequestParams
    {
        public string TestResultID { get; set; }
        public string UserId { get; set; }
        public string LangKey { get; set; }
    }

    public class TestingDemographicParams
    {
        public string UserName { get; set; }
    }

    public class StateParams
    {
        public string CountryCode { get; set; }
    }

    public class CityParams
    {
        public string CountryCode { get; set; }
        public string StateCode { get; set; }
    }

    public class TestingListParams
    {
        /// <summary>
        /// The ids are longs that default to 0 when unset, while Limit and Offset are strings that
        /// default to null.
        /// </summary>
        public long UserId { get; set; }

        public long EmployerId { get; set; }

        public string Limit { get; set; }

        public string Offset { get; set; }

        public string Role { get; set; }
    }

    public class ObravoUserParams
    {
        public long UserId { get; set; }
    }

    public class GetMedicalHistoryDetailParams
    {
        public long UserId { get; set; }
        public string Type { get; set; }
    }

    public class VaccineProductParams
    {
        public long VaccineId { get; set; }
        public long ManufacturerId { get; set; }
    }

    public class MedicalHistoryDocumentParams
    {
        /// <summary>
        /// All three ids are non-nullable longs, so an id that does not apply to the given Type
        /// stays 0.
        /// </summary>
        public long EmployeeVaccinationId { get; set; }
        public long AntiBodyTiterResultId { get; set; }
        public long TestResultId { get; set; }
        public string Type { get; set; }
        public long UserId { get; set; }
    }

    public class DeleteMedicalHistoryDetailParams
    {
        /// <summary>
        /// Nullable ids let a caller leave the ids that do not apply as null rather than 0.
        /// ModifiedBy is not nullable and defaults to 0.
        /// </summary>
        public long? EmployeeVaccinationId { get; set; }
        public long? AntiBodyTiterResultId { get; set; }
        public long? TestResultId { get; set; }
        public long? FileId { get; set; }
        public string Type { get; set; }
        public long ModifiedBy { get; set; }
    }

    /// <summary>
    /// ConsentType is a long here but an int in ConsentRequestParams, so copying a value from this
    /// class to that one needs a narrowing cast.
    /// </summary>
    public class ConsentDetailsParams
    {
        public string UserName { get; set; }
        public long ConsentType { get; set; }
        public string PreferredLanguage { get; set; }
    }

    public class SignConsentParams
    {
        public long UserId { get; set; }
        public long ConsentId { get; set; }
    }

    public class SaveSondeFileParams
    {
        public long CreatedBy { get; set; }
        public long SurveyID { get; set; }
        public long Score { get; set; }
        public string PreferredLanguage { get; set; }
        public string SignedURL { get; set; }
        public string S3FilePath { get; set; }
        public string FilePathRequestId { get; set; }
        public string MeasureID { get; set; }
        public string HealthCheckName { get; set; }
    }

    /// <summary>
    /// Carries the year of birth as an int rather than a full date, alongside long ids for the
    /// survey, the user and the requestor.
    /// </summary>
    public class SondeFileUploadParams
    {
        public long SurveyID { get; set; }
        public int YearOfBirth { get; set; }
        public long UserID { get; set; }
        public string Gender { get; set; }
        public string Language { get; set; }
        public long RequestorID { get; set; }
    }

    /// <summary>
    /// The property names start in lower case, unlike those of the other classes in this file, so
    /// anything that matches properties by exact name sees userId and employerId.
    /// </summary>
    public class UserIdEmployerIdParams
    {
        public string userId { get; set; }
        public string employerId { get; set; }
    }

    public class UserIdEmployerIdLangParams
    {
        public string UserId { get; set; }
        public string EmployerId { get; set; }
        public string LangKey { get; set; }
    }

    /// <summary>
    /// EmailLogId is an int while UserId is a string.
    /// </summary>
    public class ReadStatuUpdateParams
    {
        public string UserId { get; set; }
        public int EmailLogId { get; set; }
    }

    public class TestingPackageRequestParams
    {
        public string UserId { get; set; }
        public string UserName { get; set; }
        public bool IsMFA { get; set; }
    }

    public class ConsentParams
    {
        public string UserName { get; set; }
    }
    /// <summary>
    /// The nested UserDetails object and the ConsentVariable list are both null until assigned, and
    /// a null list is distinct from an empty one.
    /// </summary>
    public class SentEmailConsentParams
    {
        public UserDetailsParams UserDetails { get; set; }
        public List<ConsentUpdateModel> ConsentVariable { get; set; }
    }

    /// <summary>
    /// ConsentId is a long while ConsentTypeId is an int, and ConsentStatus is free text.
    /// </summary>
    public class ConsentVariableParams
    {
        public long ConsentId { get; set; }

        public int ConsentTypeId { get; set; }

        public string ConsentStatus { get; set; }
    }

    public class SaveAllConsentsParams
    {
        public List<ConsentUpdateModel> Consents { get; set; }
        public string UserName { get; set; }
    }
}
