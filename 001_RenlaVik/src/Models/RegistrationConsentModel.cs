/*
 * Holds one consent form and the UI state of its accept, remind-me-later and decline choices. Each
 * choice's setter rewrites the shared StatusString and StatusStringColor and raises change
 * notifications. Setting Description, ShowRemindMeLater or ShowDecline clears choices, so the
 * order of assignment decides the displayed status.
 */
namespace RenlaVik.Models
{
	using System;
	using RenlaVik.Helpers;
	using RenlaVik.Resx;
	using RenlaVik.ViewModels;
	using Xamarin.Forms;
	using Newtonsoft.Json;

	public class RegistrationConsentModel : ObservableObject
	{
		private string _description;

		public long ConsentId { get; set; }

		public long EmployerId { get; set; }

		public int ConsentTypeId { get; set; }

		public string ConsentTypeName { get; set; }

		/// <summary>
		/// Assigning Description, including when Json.NET fills it during deserialization, clears
		/// all three choices and resets ImageName to downArrow.
		/// </summary>
		public string Description
		{
			get
			{
				return _description;
			}
			set
			{
				_description = value;
				SetExpandableStatus(value);
			}
		}

		public string HtmlTemplate { get; set; }

		public DateTime FormStartDate { get; set; }

		public DateTime FormExpirytDate { get; set; }

		private bool _showRemindMeLater;
		/// <summary>
		/// Setting this clears IsCheckRemindMeLater, which also blanks the shared status; the
		/// property itself raises no change notification.
		/// </summary>
		public bool ShowRemindMeLater
		{
			get { return _showRemindMeLater; }
			set
			{
				_showRemindMeLater = value;
				IsCheckRemindMeLater = false;
			}
		}

		private bool _showDecline;
		/// <summary>
		/// Follows the same pattern as ShowRemindMeLater, but clears IsCheckDecline instead.
		/// </summary>
		public bool ShowDecline
		{
			get { return _showDecline; }
			set
			{
				_showDecline = value;
				IsCheckDecline = false;
			}
		}

		[JsonIgnore]
		private bool _isCheckAccept;
		[JsonIgnore]
		private bool _isCheckRemindMeLater;
		[JsonIgnore]
		private bool _isCheckDecline;
		[JsonIgnore]
		private string _imageName;
		[JsonIgnore]
		private HtmlWebViewSource _htmlSource;
		[JsonIgnore]
		private string _statusString;
		[JsonIgnore]
		private string _statusStringColor;

		/// <summary>
		/// Each false assignment sets StatusString to null and StatusStringColor to Transparent, so
		/// after this call the status is blank whatever it was before.
		/// </summary>
		private void SetExpandableStatus(string value)
		{
			IsCheckAccept = false;
			IsCheckRemindMeLater = false;
			IsCheckDecline = false;
			ImageName = "downArrow";
		}

		/// <summary>
		/// The three choices share one status. Setting IsCheckAccept true shows Accepted in the
		/// green color from a new BaseViewModel, but a later IsCheckDecline = false blanks the
		/// status while IsCheckAccept stays true.
		/// </summary>
		[JsonIgnore]
		public bool IsCheckAccept
		{
			get { return _isCheckAccept; }
			set
			{
				_isCheckAccept = value;
				if (_isCheckAccept)
				{
					StatusString = AppResources.Accepted;
					StatusStringColor = new BaseViewModel().ConsentStatusGreenColor;
				}

				else
				{
					StatusString = null;
					StatusStringColor = "Transparent";
				}
				NotifyPropertyChanged(nameof(IsCheckAccept));
			}
		}

		[JsonIgnore]
		public bool IsCheckRemindMeLater
		{
			get { return _isCheckRemindMeLater; }
			set
			{
				_isCheckRemindMeLater = value;
				if (_isCheckRemindMeLater)
				{
					StatusString = AppResources.Remind_me_later;
					StatusStringColor = new BaseViewModel().ConsentStatusOrangeColor;
				}

				else
				{
					StatusString = null;
					StatusStringColor = "Transparent";
				}
				NotifyPropertyChanged(nameof(IsCheckRemindMeLater));
			}
		}

		[JsonIgnore]
		public bool IsCheckDecline
		{
			get { return _isCheckDecline; }
			set
			{
				_isCheckDecline = value;
				if (_isCheckDecline)
				{
					StatusString = AppResources.Declined;
					StatusStringColor = new BaseViewModel().ConsentStatusRedColor;
				}

				else
				{
					StatusString = null;
					StatusStringColor = "Transparent";
				}
				NotifyPropertyChanged(nameof(IsCheckDecline));
			}
		}
		[JsonIgnore]
		public string ImageName
		{
			get { return _imageName; }
			set
			{
				_imageName = value;
				NotifyPropertyChanged(nameof(ImageName));
			}
		}

		[JsonIgnore]
		public HtmlWebViewSource HTMLSource
		{
			get { return _htmlSource; }
			set
			{
				_htmlSource = value;
				NotifyPropertyChanged(nameof(HTMLSource));
			}
		}

		[JsonIgnore]
		public string StatusString
		{
			get { return _statusString; }
			set
			{
				_statusString = value;
				NotifyPropertyChanged(nameof(StatusString));
			}
		}

		/// <summary>
		/// Holds a color name as text: Transparent when a choice is cleared, otherwise the string
		/// read from BaseViewModel.
		/// </summary>
		[JsonIgnore]
		public string StatusStringColor
		{
			get { return _statusStringColor; }
			set
			{
				_statusStringColor = value;
				NotifyPropertyChanged(nameof(StatusStringColor));
			}
		}
	}
}
