/*
 * Builds the page for adding or editing a lab test result. The constructor loads the XAML, gives
 * the attached-documents list a row template built in code, then binds an
 * AddLabTestResultViewModel. Each row's tap, delete button, icon and font sizes bind through the
 * list's BindingContext, so they reach the page's view model rather than the row's own document
 * item. Colors come from page or application resources and follow the light or dark app theme.
 */
using RenlaVik.Models.MedicalHistory;
using RenlaVik.Resx;
using RenlaVik.ViewModels.MedicalHistory;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenlaVik.Views.MedicalHistory
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddLabTestResultPage : BaseContentPage
    {
        #region constructors
        /// <summary>
        /// A null record adds a lab test result; a record edits it.
        /// </summary>
        public AddLabTestResultPage(MedicalHistoryDetailModel medicalHistoryDetail)
        {
            InitializeComponent();
            // The template is assigned before the view model is bound, so the list already has it
            // when its items first arrive.
            attachedDocumentsList.ItemTemplate = CreateAttachedDocumentTemplate();
            BindingContext = new AddLabTestResultViewModel(medicalHistoryDetail);
        }
        #endregion

        #region general methods

        /// <summary>
        /// Scrolls down to the attached documents once one has been added.
        /// </summary>
        public void AnimateScrollView()
        {
            // Scrolling is marshalled onto the main thread; the task from ScrollToAsync is not
            // awaited, so this returns before the animation ends.
            Device.BeginInvokeOnMainThread(() => scrollView.ScrollToAsync(attachedDocumentsList, ScrollToPosition.End, true));
        }
        #endregion

        #region attached documents template

        private DataTemplate CreateAttachedDocumentTemplate()
        {
            // The factory runs for each cell the list creates, so every row gets its own grid,
            // labels, button and gesture recognizer.
            return new DataTemplate(() =>
            {
                var documentGrid = new Grid
                {
                    RowSpacing = 10,
                    ColumnSpacing = 0,
                    Margin = new Thickness(10, 10, 10, 10)
                };
                // Two auto rows by a star column and two auto columns: the "File" key and upload
                // status sit on row 0, and the file name and delete button on row 1.
                documentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                documentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                documentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                documentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                documentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var documentTap = new TapGestureRecognizer();
                // Using attachedDocumentsList as the source points the path at the page's view
                // model, while "." passes the tapped document item as the parameter.
                documentTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ItemSelectedCommand", source: attachedDocumentsList));
                documentTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                documentGrid.GestureRecognizers.Add(documentTap);

                var fileKeyLabel = new Label { Text = AppResources.File };
                ApplyDocumentLabelStyle(fileKeyLabel, "LightTestingResultKitDarkGrayColor", "DarkTestingResultKitDarkGrayColor", "BindingContext.TestingResultKeyFont", LayoutOptions.StartAndExpand);
                documentGrid.Children.Add(fileKeyLabel, 0, 0);

                var uploadStatusLabel = new Label { Text = AppResources.Upload_Pending };
                // Visibility comes from the row's IsUploaded value passed through the
                // NotificationReadConverter resource.
                uploadStatusLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsUploaded", converter: (IValueConverter)FindResource("NotificationReadConverter")));
                ApplyDocumentLabelStyle(uploadStatusLabel, "LightAppPurpleColor", "DarkAppPurpleColor", "BindingContext.TestingResultKeyFont", LayoutOptions.EndAndExpand);
                // Starting at column 1 and spanning 2, the status label covers both auto columns
                // on the right.
                Grid.SetColumnSpan(uploadStatusLabel, 2);
                documentGrid.Children.Add(uploadStatusLabel, 1, 0);

                var fileNameLabel = new Label();
                fileNameLabel.SetBinding(Label.TextProperty, new Binding("FileName"));
                ApplyDocumentLabelStyle(fileNameLabel, "LightAppBlackColor", "DarkAppBlackColor", "BindingContext.TestingResultDataFont", LayoutOptions.StartAndExpand);
                // The file name spans columns 0 and 1, leaving column 2 free for the delete
                // button.
                Grid.SetColumnSpan(fileNameLabel, 2);
                documentGrid.Children.Add(fileNameLabel, 0, 1);

                var deleteButton = new Button
                {
                    Margin = new Thickness(10, 0, 0, 0),
                    Padding = new Thickness(0),
                    HeightRequest = 40,
                    WidthRequest = 40,
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                deleteButton.SetBinding(Button.ImageSourceProperty, new Binding("BindingContext.DeleteRedSmallIcon", source: attachedDocumentsList));
                // The command lives on the page's view model and receives the row's document item,
                // the same way the tap does.
                deleteButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.DeleteDocumentCommand", source: attachedDocumentsList));
                deleteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                documentGrid.Children.Add(deleteButton, 2, 1);

                var documentFrame = new Frame
                {
                    StyleId = "attachedDocumentsListFrame",
                    Margin = new Thickness(20, 0, 20, 5),
                    Padding = new Thickness(0),
                    HasShadow = false,
                    CornerRadius = 6,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Content = documentGrid
                };
                // A key missing from both the page and application resources makes FindResource
                // throw, so these keys must exist.
                documentFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty, (Color)FindResource("LightAppWhiteColor"), (Color)FindResource("DarkAppBGBlackColor"));

                return new ViewCell { View = documentFrame };
            });
        }

        private void ApplyDocumentLabelStyle(Label label, string lightColorKey, string darkColorKey, string fontSizePath, LayoutOptions horizontalOptions)
        {
            label.Margin = new Thickness(0);
            label.SetAppThemeColor(Label.TextColorProperty, (Color)FindResource(lightColorKey), (Color)FindResource(darkColorKey));
            // The path is resolved against the list, for example
            // "BindingContext.TestingResultKeyFont" reads that property from the page's view
            // model.
            label.SetBinding(Label.FontSizeProperty, new Binding(fontSizePath, source: attachedDocumentsList));
            label.FontFamily = "OpenSans-Regular";
            label.VerticalOptions = LayoutOptions.CenterAndExpand;
            label.HorizontalOptions = horizontalOptions;
        }

        private object FindResource(string key)
        {
            // Page-level resources win over application-wide ones with the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
        #endregion
    }
}
