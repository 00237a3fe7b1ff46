// Stand-in for the app's backend: its data. What the server holds lives in memory, loaded from
// seed.json at start; nothing is written back.
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RenlaVik.Models;
using RenlaVik.Models.Generic;
using RenlaVik.Models.MedicalHistory;
using RenlaVik.Models.Sonde;
using RenlaVik.Models.WorkMatters;

namespace RenlaVik.Server
{
    /// <summary>
    /// Everything the stand-in server knows: settings, employers, users, look-up lists and the
    /// tokens it has handed out. Requests are served one at a time (see StandInServer), so the
    /// endpoints change it without further locking.
    /// </summary>
    public class ServerState
    {
        #region Seeded data
        public ServerSettings Settings { get; set; } = new ServerSettings();
        public List<EmployerRecord> Employers { get; set; } = new List<EmployerRecord>();
        public List<UserRecord> Users { get; set; } = new List<UserRecord>();
        public List<QuestionModel> SecurityQuestions { get; set; } = new List<QuestionModel>();
        public LookupLists Lookups { get; set; } = new LookupLists();
        /// <summary>
        /// The pages the app's policy and help links open, by file name ("about.html",
        /// "data-privacy-policy.pdf").
        /// </summary>
        public Dictionary<string, DocumentText> Documents { get; set; } = new Dictionary<string, DocumentText>();
        #endregion

        #region Runtime data
        /// <summary>
        /// Refresh tokens handed out, with the id of the user each belongs to.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, string> RefreshTokens { get; } = new Dictionary<string, string>();
        /// <summary>
        /// Key that signs the access tokens; new on each start, so tokens of an earlier run fail.
        /// </summary>
        [JsonIgnore]
        public byte[] TokenKey { get; } = RandomNumberGenerator.GetBytes(32);
        /// <summary>
        /// What the server "sent" by e-mail, oldest first; each is also written to the console.
        /// </summary>
        [JsonIgnore]
        public List<string> SentEmails { get; } = new List<string>();
        /// <summary>
        /// Recordings uploaded to the Sonde API's upload URLs, by their file path.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, byte[]> SondeRecordings { get; } = new Dictionary<string, byte[]>();
        /// <summary>
        /// Users registered with the Sonde API, by their identifier.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, SondeUserRegistrationParams> SondeUsers { get; } = new Dictionary<string, SondeUserRegistrationParams>();
        [JsonIgnore]
        public SemaphoreSlim Gate { get; } = new SemaphoreSlim(1, 1);
        private long _lastId = 1000;
        #endregion

        #region Loading
        /// <summary>
        /// Reads seed.json; plain seed passwords and security answers are replaced by salted
        /// hashes.
        /// </summary>
        public static ServerState Load(string seedPath)
        {
            var state = JsonConvert.DeserializeObject<ServerState>(File.ReadAllText(seedPath));
            foreach (var user in state.Users)
            {
                if (!string.IsNullOrEmpty(user.Password))
                {
                    user.SetPassword(user.Password);
                }
                user.Password = null;
                foreach (var questionId in user.SecurityAnswers.Keys.ToList())
                {
                    user.SecurityAnswers[questionId] = HashAnswer(user.SecurityAnswers[questionId]);
                }
            }
            return state;
        }
        #endregion

        #region Look-ups
        /// <summary>
        /// A new id, unique within this run.
        /// </summary>
        public long NextId()
        {
            return ++_lastId;
        }

        /// <summary>
        /// The user with this user name (any case); the name may come encrypted with the app's
        /// secret key, as several calls send it.
        /// </summary>
        public UserRecord FindUser(string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                return null;
            }
            var plain = Cipher.Decrypt(userName) ?? userName;
            return Users.FirstOrDefault(u => string.Equals(u.UserName, plain, StringComparison.OrdinalIgnoreCase));
        }

        public UserRecord FindUserById(object userId)
        {
            var id = Convert.ToString(userId);
            return string.IsNullOrEmpty(id) ? null : Users.FirstOrDefault(u => u.UserId == id);
        }

        public EmployerRecord EmployerOf(UserRecord user)
        {
            return user == null ? null : Employers.FirstOrDefault(e => e.EmployerId.ToString() == user.EmployerId);
        }

        /// <summary>
        /// Writes an e-mail to the console and keeps it in SentEmails.
        /// </summary>
        public void SendEmail(string to, string subject, string body)
        {
            var mail = $"To: {to}\nSubject: {subject}\n\n{body}";
            SentEmails.Add(mail);
            Console.WriteLine("[stand-in server] e-mail sent\n" + mail + "\n");
        }

        /// <summary>
        /// Adds a notification to the user's list, as the server does when it tells the user of
        /// something (a new test result, a placed order).
        /// </summary>
        public NotificationModel_V2 Notify(UserRecord user, string subject, string body)
        {
            var notification = new NotificationModel_V2
            {
                EmailLogId = (int)NextId(),
                Subject = subject,
                Body = body,
                SendDateTime = DateTime.UtcNow,
                UserId = int.Parse(user.UserId)
            };
            user.Notifications.Add(notification);
            return notification;
        }

        /// <summary>
        /// A result the lab sends in for the user: kept with the user's results, and the user is
        /// notified.
        /// </summary>
        public void AddTestResult(UserRecord user, TestingResultModel result)
        {
            result.TestResultID = result.TestResultID ?? NextId().ToString();
            result.UserID = long.Parse(user.UserId);
            result.UserName = user.UserName;
            user.TestResults.Add(result);
            Notify(user, "New test result", $"<p>Your result of the test of {result.SpecimenCollectionTime:MM/dd/yyyy} is in: {result.TestResultCodeName ?? result.ResultStatus}.</p>");
        }

        public static string HashAnswer(string answer)
        {
            return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes((answer ?? "").Trim().ToLowerInvariant())));
        }
        #endregion
    }

    /// <summary>
    /// Settings of the server itself.
    /// </summary>
    public class ServerSettings
    {
        public int AccessTokenMinutes { get; set; } = 30;
        public int UserSessionMinutes { get; set; } = 480;
        /// <summary>
        /// Wrong passwords in a row after which the account is locked.
        /// </summary>
        public int MaxFailedAttempts { get; set; } = 5;
        public VersionUpdateModel AppVersion { get; set; } = new VersionUpdateModel { AppVersion = "1.0.0" };
        public AppRatingModel AppRating { get; set; } = new AppRatingModel();
        public MaintenanceDetailsModel Maintenance { get; set; } = new MaintenanceDetailsModel { MobAppAPITimeOutSeconds = 30 };
    }

    /// <summary>
    /// A client employer: the app's EmployerModel and what the server decides per employer.
    /// </summary>
    public class EmployerRecord : EmployerModel
    {
        /// <summary>
        /// The registration key the employer hands its employees.
        /// </summary>
        public string ValidationKey { get; set; }
        public bool NewConsentFormat { get; set; }
        public bool HasTestingPackage { get; set; }
        public bool SmsEnabled { get; set; }
        public HelpConfigModel HelpConfig { get; set; }
        public List<TileItem> MenuItems { get; set; } = new List<TileItem>();
        public List<ConsentRecord> Consents { get; set; } = new List<ConsentRecord>();
        /// <summary>
        /// Whether the medical history tile is shown, and which of its tabs.
        /// </summary>
        public bool MedicalHistoryEnabled { get; set; }
        public ViewStatusMedicalHistoryModel MedicalHistoryView { get; set; } = new ViewStatusMedicalHistoryModel();
        public bool LabTestingUploadRequired { get; set; }
        /// <summary>
        /// Self ordering of test kits; null when the employer offers none.
        /// </summary>
        public OrderSettings SelfOrdering { get; set; }
        /// <summary>
        /// The attestation its employees give every AttestationPeriod days; null when none.
        /// </summary>
        public EmployeeAttestationModel Attestation { get; set; }
    }

    /// <summary>
    /// What an employer lets its employees order, and how many test kits in how many days.
    /// </summary>
    public class OrderSettings
    {
        public List<long> VendorIds { get; set; } = new List<long>();
        public List<string> TestKitTypeIds { get; set; } = new List<string>();
        public string OrderType { get; set; }
        public string ChargeBackCode { get; set; }
        public string ChargeBackCodeLabel { get; set; }
        public bool ChargeBackCodeRequired { get; set; }
        public int TestKitQuantity { get; set; }
        public int WindowTimeDays { get; set; }
    }

    /// <summary>
    /// A consent form of an employer. ConsentTypeId 1 is the testing consent, 2 the registration
    /// consent; the others are shown in the new consent format only.
    /// </summary>
    public class ConsentRecord
    {
        public long ConsentId { get; set; }
        public int ConsentTypeId { get; set; }
        public string ConsentTypeName { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// The form's HTML by language code ("en", "es", "fr"); English when the asked language
        /// has none.
        /// </summary>
        public Dictionary<string, string> Templates { get; set; } = new Dictionary<string, string>();
        public bool ShowRemindMeLater { get; set; }
        public bool ShowDecline { get; set; }
        public DateTime FormStartDate { get; set; }
        public DateTime FormExpirytDate { get; set; }

        public string Template(string language)
        {
            if (language != null && Templates.TryGetValue(language, out var html))
            {
                return html;
            }
            return Templates.TryGetValue("en", out var english) ? english : Templates.Values.FirstOrDefault();
        }

        /// <summary>
        /// The shape the app reads as RegistrationConsentModel.
        /// </summary>
        public object ToReply(long employerId, string language)
        {
            return new
            {
                ConsentId,
                EmployerId = employerId,
                ConsentTypeId,
                ConsentTypeName,
                Description,
                HtmlTemplate = Template(language),
                FormStartDate,
                FormExpirytDate,
                ShowRemindMeLater,
                ShowDecline
            };
        }
    }

    /// <summary>
    /// A user: the app's UserModel and what only the server keeps. UserModel.PasswordSalt holds
    /// the salt of PasswordHash; UserModel.Password is used only for the plain seed password.
    /// </summary>
    public class UserRecord : UserModel
    {
        public string PasswordHash { get; set; }
        /// <summary>
        /// Security question id to the hash of its answer (plain in seed.json).
        /// </summary>
        public Dictionary<int, string> SecurityAnswers { get; set; } = new Dictionary<int, string>();
        public int FailedAttempts { get; set; }
        public string StateCode { get; set; }
        public bool SmsOptIn { get; set; }
        /// <summary>
        /// Consent id to "Accept" or "Decline".
        /// </summary>
        public Dictionary<long, string> ConsentStatuses { get; set; } = new Dictionary<long, string>();
        public List<AddDeviceParams> Devices { get; set; } = new List<AddDeviceParams>();
        /// <summary>
        /// The details a test kit is registered with; made from the user's own when none are kept.
        /// </summary>
        public UserTestingDemographicInfoModel Demographic { get; set; }
        public List<TestingResultModel> TestResults { get; set; } = new List<TestingResultModel>();
        /// <summary>
        /// Test kits the user registered, newest first.
        /// </summary>
        public List<AddedTestModel> Tests { get; set; } = new List<AddedTestModel>();
        public List<MedicalHistoryRecord> MedicalHistory { get; set; } = new List<MedicalHistoryRecord>();
        public List<PlacedOrder> Orders { get; set; } = new List<PlacedOrder>();
        /// <summary>
        /// When the user submitted an attestation.
        /// </summary>
        public List<DateTime> Attestations { get; set; } = new List<DateTime>();
        public List<NotificationModel_V2> Notifications { get; set; } = new List<NotificationModel_V2>();
        public SondeUserDetailsModel SondeUser { get; set; }
        public List<SaveSondeFileParams> SondeFiles { get; set; } = new List<SaveSondeFileParams>();

        public void SetPassword(string password)
        {
            PasswordSalt = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
            PasswordHash = HashPassword(password);
            PasswordSaltBool = true;
        }

        public bool CheckPassword(string password)
        {
            return PasswordHash != null && password != null && PasswordHash == HashPassword(password);
        }

        private string HashPassword(string password)
        {
            return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(PasswordSalt + password)));
        }

        /// <summary>
        /// The user as the app's UserModel, without password, hash or salt.
        /// </summary>
        public UserModel ToUserModel()
        {
            var model = JObject.FromObject(this).ToObject<UserModel>();
            model.Password = null;
            model.PasswordSalt = null;
            return model;
        }
    }

    /// <summary>
    /// A vaccination, antibody titer or lab test record (Type as in MedicalHistoryType) and its
    /// documents.
    /// </summary>
    public class MedicalHistoryRecord : MedicalHistoryDetailModel
    {
        public string Type { get; set; }
        public List<StoredDocument> Documents { get; set; } = new List<StoredDocument>();

        /// <summary>
        /// The record's id: the one of its type.
        /// </summary>
        [JsonIgnore]
        public long Id
        {
            get
            {
                return Type == "vaccination" ? EmployeeVaccinationId : Type == "antibodytitertest" ? AntiBodyTiterResultId : TestResultId;
            }
        }
    }

    /// <summary>
    /// A document of a medical history record: the app's MHDocumentModel and its bytes.
    /// </summary>
    public class StoredDocument : MHDocumentModel
    {
        public byte[] Content { get; set; }
    }

    public class PlacedOrder : EmployeeOrderModel
    {
        public DateTime PlacedOn { get; set; }
    }

    /// <summary>
    /// The look-up lists the pickers show.
    /// </summary>
    public class LookupLists
    {
        /// <summary>
        /// Countries with their phone codes and languages; both the phone code and the country
        /// calls answer this list.
        /// </summary>
        public List<CountryPhoneCodeModel> Countries { get; set; } = new List<CountryPhoneCodeModel>();
        public List<StateModel> States { get; set; } = new List<StateModel>();
        public List<TimeZoneModel> TimeZones { get; set; } = new List<TimeZoneModel>();
        public List<CityModel> Cities { get; set; } = new List<CityModel>();
        public List<CountyModel> Counties { get; set; } = new List<CountyModel>();
        public List<GenderModel> Genders { get; set; } = new List<GenderModel>();
        public List<RaceModel> Races { get; set; } = new List<RaceModel>();
        public List<EthnicityModel> Ethnicities { get; set; } = new List<EthnicityModel>();
        /// <summary>
        /// Testing vendors (labs that sell or process test kits).
        /// </summary>
        public List<VendorModel> Vendors { get; set; } = new List<VendorModel>();
        /// <summary>
        /// Labs a medical history result can come from.
        /// </summary>
        public List<VendorModel> Labs { get; set; } = new List<VendorModel>();
        public List<ManufacturerModel> Manufacturers { get; set; } = new List<ManufacturerModel>();
        public List<VaccineModel> Vaccines { get; set; } = new List<VaccineModel>();
        public List<VaccineProduct> VaccineProducts { get; set; } = new List<VaccineProduct>();
        public List<TestTypeModel> TestTypes { get; set; } = new List<TestTypeModel>();
        public List<AntiBodyTiterTestingPurposeModel> AntibodyTestingPurposes { get; set; } = new List<AntiBodyTiterTestingPurposeModel>();
        public List<AntibodyTiterResultModel> AntibodyTiterResultTypes { get; set; } = new List<AntibodyTiterResultModel>();
        public List<AntibodyTiterResultModel> LabResultTypes { get; set; } = new List<AntibodyTiterResultModel>();
        public List<OrderTypeModel> OrderTypes { get; set; } = new List<OrderTypeModel>();
        public List<TestKitTypeModel> TestKitTypes { get; set; } = new List<TestKitTypeModel>();
    }

    /// <summary>
    /// A vaccine product: the app's VaccineProductModel, of one vaccine by one manufacturer.
    /// </summary>
    public class VaccineProduct : VaccineProductModel
    {
        public long VaccineId { get; set; }
        public long ManufacturerId { get; set; }
    }

    /// <summary>
    /// Text of a served page: a title and paragraphs.
    /// </summary>
    public class DocumentText
    {
        public string Title { get; set; }
        public List<string> Paragraphs { get; set; } = new List<string>();
    }
}
