/*
 * A Xamarin.Forms view that loads and lists the medical-history records for one visit. The
 * parameterless constructor binds a web-browser view model built over a new NDriveMedicalHistory.
 * The VisitResult constructor instead resolves view models from the locator, copies the visit's
 * center and email into the health-records model, shows the loading indicator and starts the
 * fetch. GetMedicalHistory fills labTestList, then hides every loading element whether the call
 * succeeds or fails, showing an alert on failure.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenlaVik.Constants;
using RenlaVik.Common;
using RenlaVik.ViewModels;
using RenlaVik.Agent;
using System.Net.Http.Headers;
using RenlaVik.Models;
using RenlaVik.Models.MedicalHistory;

namespace RenlaVik.Views.MedicalHistory
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LabTestingView : BaseContentView
    {
        NDriveMedicalHistory nDrive;
        /// <summary>
        /// Two-way int property defaulting to 0; any change to it only invalidates the layout.
        /// </summary>
        public static readonly BindableProperty ShouldReloadLabTestResultsProperty = BindableProperty.Create(propertyName: "ShouldReloadLabTestResults",
                    returnType: typeof(int),
                    defaultValue: 0,
                    propertyChanged: (bindable, oldvalue, newvalue) =>
                    {
                        var layout = (LabTestingView)bindable;
                        layout.InvalidateLayout();
                    },
                    defaultBindingMode: BindingMode.TwoWay,
                    declaringType: typeof(LabTestingView));
        public int ShouldReloadLabTestResults
        {
            // The stored value is read back through its string form, so a value whose text is not
            // an integer throws a FormatException here.
            get { return int.Parse(base.GetValue(ShouldReloadLabTestResultsProperty).ToString()); }
            set { base.SetValue(ShouldReloadLabTestResultsProperty, value); }
        }

        public LabTestingView()
        {
            nDrive = new NDriveMedicalHistory();
            InitializeComponent();
            BindingContext = new ViewModels.WebBrowserViewModel(nDrive);
        }
        public LabTestingView(Models.VisitResult details, string locationName)
        {
            InitializeComponent();
            var pageModel = (ViewModels.HealthRecordsViewModel)
                ViewModelLocator.Locator.Resolve(ViewModelConstants.HealthRecords);
            var webModel = (ViewModels.WebBrowserViewModel)
                ViewModelLocator.Locator.Resolve(ViewModelConstants.WebBrowser);
            pageModel.CenterId = details.CenterId;
            pageModel.Email = details.EmailAddress;
            // Appends to the model's current BaseUri, so a base of "X" with CenterId 12 becomes
            // "X/12", and another run against the same instance makes "X/12/12".
            pageModel.BaseUri = pageModel.BaseUri + "/" + details.CenterId;
            webModel.LocationName = locationName;
            webModel.ShouldShowProgress = true;
            this.actIndicator.IsRunning = true;
            this.actIndicator.IsVisible = true;
            // The call is async void and not awaited, so BindingContext below is set before the
            // list arrives; its errors are handled inside the method.
            this.GetMedicalHistory(details.VisitResultId.ToString());
            this.BindingContext = webModel;
        }

        private async void GetMedicalHistory(string entityId)
        {
            this.actIndicator.IsRunning = true;
            this.actIndicator.IsVisible = true;
            // The visit id is appended to the base path, followed by an OData query that expands
            // related records and keeps only those whose IsSavedToProved is false.
            var url = ApiConstants.MedicalHistory + entityId +
                    "?$expand=Employee,MedicalHistories,CompanyEmployer($expand=CompanyEmail)" +
                    ",ExecutiveSummaries($expand=EmailMessages($expand=VisitResult),LocHseSubContractorEvalForm,MedicalAttachments),OtherLayouts,Company&$filter=IsSavedToProved eq false";
            try
            {
                    var listLabTest =
                        await new ObraVoRestService().GetList<MedicalHistoryModel>(url);
                    this.labTestList.ItemsSource = listLabTest;
                this.activityContent.IsVisible = false;
                this.activityStack.IsVisible = false;
                this.actIndicator.IsRunning = false;
                this.actIndicator.IsVisible = false;
            }
            catch (Exception ex)
            {
                // Matches the exact exception text for a 404, which means no lab results; any
                // other failure, or differently worded text, shows the connection-error alert.
                if (ex.Message.Trim() == "Response status code does not indicate success: 404 (Not Found).")
                {
                    await DisplayAlert(DisplayMessageConstants.Error, DisplayMessageConstants.NoLabResult, APPConstatnt.SYSTEM_OK);
                }
                else
                {
                    await DisplayAlert(DisplayMessageConstants.Error, DisplayMessageConstants.ServiceConnectionError, APPConstatnt.SYSTEM_OK);
                }
                // The loading elements are cleared only after the alert is dismissed.
                this.activityContent.IsVisible = false;
                this.activityStack.IsVisible = false;
                this.actIndicator.IsRunning = false;
                this.actIndicator.IsVisible = false;
            }
        }
        
    }
}
