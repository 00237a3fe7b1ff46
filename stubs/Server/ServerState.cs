// Stand-in for the app's backend: its data. What the server holds lives in memory, loaded from
// seed.json at start; nothing is written back.
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RenlaVik.Models;
using RenlaVik.Models.Generic;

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
