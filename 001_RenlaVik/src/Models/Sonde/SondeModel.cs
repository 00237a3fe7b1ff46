/*
 * Groups the parameter classes posted in requests, the classes that replies and stored user
 * details are read into, and a gender picker list. The parameter classes use lower-case property
 * names, which Json.NET writes unchanged as keys under default settings.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using RenlaVik.Resx;
using RenlaVik.Settings;

namespace RenlaVik.Models.Sonde
{
    // Post Request Parameters Model
    public class SondeTokenParams
    {
        public string grant_type { get; set; }
        public string scope { get; set; }
    }

    public class SondeUserRegistrationParams
    {
        public string gender { get; set; }
        public string yearOfBirth { get; set; }
        public string language { get; set; }
    }

    public class SondeAudioParams 
    {
        public string fileType { get; set; }
        public string countryCode { get; set; }
        public string userIdentifier { get; set; }
    }

    public class SondeMeasureScoreParams
    {
        public string userIdentifier { get; set; }
        public string filePath { get; set; }
        public string measureName { get; set; }
    }


	// End of Post Request Parameters Model

	public class SondeAudioDetailModel
    {
        public string RequestId { get; set; }
        public string SignedURL { get; set; }
        public string FilePath { get; set; }
    }

	public class SondeGenderModel
	{
		public SondeGender? GenderEnumName { get; set; }
		public string DisplayName { get; set; }

		/// <summary>
		/// Builds a new list on every call. The placeholder comes first, with a null enum value and
		/// the localized Select text. MALE, FEMALE and OTHER follow, with fixed English display
		/// names that are not localized.
		/// </summary>
		public static List<SondeGenderModel> DefaultValues()
		{
			var genderList = new List<SondeGenderModel>()
			{
				new SondeGenderModel()
				{
					GenderEnumName = null,
					DisplayName = AppResources.Select
				},
				new SondeGenderModel()
				{
					GenderEnumName = SondeGender.MALE,
					DisplayName = "Male"
				},
				new SondeGenderModel()
				{
					GenderEnumName = SondeGender.FEMALE,
					DisplayName = "Female"
				},
				new SondeGenderModel()
				{
					GenderEnumName = SondeGender.OTHER,
					DisplayName = "Other"
				}
			};

			return genderList;
		}
	}

	public class SondeScoreModel
    {
        public string RequestId { get; set; }
        public string MeasureId { get; set; }
        public string Name { get; set; }
        public string ScoreId { get; set; }
        public int Score { get; set; }
    }

    /// <summary>
    /// JsonProperty maps the snake-case keys access_token, expires_in and token_type onto these
    /// properties; ExpiresIn is read as a whole number.
    /// </summary>
    public class SondeTokenModel
    {
        [JsonProperty(PropertyName = "access_token")]
        public string AccessToken { get; set; }

        [JsonProperty(PropertyName = "expires_in")]
        public int ExpiresIn { get; set; }

        [JsonProperty(PropertyName = "token_type")]
        public string TokenType { get; set; }

        /// <summary>
        /// ExpiresDate has no mapping attribute, and nothing in this class derives it from
        /// ExpiresIn, so it keeps its default until a caller sets it.
        /// </summary>
        public DateTime ExpiresDate { get; set; }
    }

    public class SondeUserDetailsModel
    {
        public long UserID { get; set; }
        public string Gender { get; set; }
        public string Language { get; set; }
        public string UserIdentifier { get; set; }
        /// <summary>
        /// YearOfBirth is an int here but a string in SondeUserRegistrationParams, so moving a
        /// value between them needs a conversion.
        /// </summary>
        public int YearOfBirth { get; set; }
        public long CreatedBy { get; set; }
    }

    public class SondeUserModel
    {
        public string RequestId { get; set; }
        public string UserIdentifier { get; set; }
    }
}
