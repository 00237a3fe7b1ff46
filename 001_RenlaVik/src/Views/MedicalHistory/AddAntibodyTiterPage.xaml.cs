/*
 * Lays out the Xamarin.Forms page that adds or edits an antibody titer record and the rows of its
 * attached-documents list. The constructor loads the XAML controls, swaps in a row template built
 * in code, and then gives the page a view model built from the record. Each row binds to two
 * sources: its own list item, for the file name and upload flag, and the list's BindingContext,
 * for the commands, fonts, colors and delete icon. AnimateScrollView lets callers bring the list's
 * end into view after a document is added.
 */
using System;
using RenlaVik.Controls;
using RenlaVik.Models.MedicalHistory;
using RenlaVik.Resx;
using RenlaVik.ViewModels;
using RenlaVik.ViewModels.MedicalHistory;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenlaVik.Views.MedicalHistory
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddAntibodyTiterPage : BaseContentPage
    {
        /// <summary>
        /// A null record adds an antibody titer result; a record edits it.
        /// </summary>
        public AddAntibodyTiterPage(MedicalHistoryDetailModel medicalHistoryDetail)
        {
            // Must run first, because attachedDocumentsList and scrollView are created here and
            // are used in the next lines.
            InitializeComponent();
            // The template is set before the view model exists. Bindings that use Source =
            // attachedDocumentsList follow the path "BindingContext.X", so they resolve once the
            // list inherits the page's BindingContext.
            attachedDocumentsList.ItemTemplate = LoadDataTemplate();
            // Child views inherit this context, which is how the row bindings reach the view model
            // through the list.
            BindingContext = new AddAntibodyTiterViewModel(medicalHistoryDetail);
        }

        /// <summary>
        /// Scrolls down to the attached documents once one has been added.
        /// </summary>
        public void AnimateScrollView()
        {
            // Marshalled to the main thread so callers on any thread can trigger it. The returned
            // task is not awaited, so this returns before the animated scroll finishes.
            Device.BeginInvokeOnMainThread(() => scrollView.ScrollToAsync(attachedDocumentsList, ScrollToPosition.End, true));
        }

        /// <summary>
        /// The factory runs once per row. Each row gets its own grid, styles, labels and button, so
        /// no view is shared between rows.
        /// </summary>
        DataTemplate LoadDataTemplate()
        {
            return new DataTemplate(() =>
            {
                #region Grid Init
                // Two auto-height rows over three columns. The first column takes the remaining
                // width and the other two size to fit. Row 0 holds the caption in column 0 and the
                // upload status across columns 1 and 2. Row 1 holds the file name across columns 0
                // and 1 and the delete button in column 2.
                Grid contentGrid = new Grid()
                {
                    RowSpacing = 10,
                    ColumnSpacing = 0,
                    Margin = new Thickness(10, 10, 10, 10),
                    RowDefinitions = {
                        new RowDefinition{ Height= new GridLength(1, GridUnitType.Auto) },
                        new RowDefinition{ Height= new GridLength(1, GridUnitType.Auto) }
                    },
                    ColumnDefinitions = {
                        new ColumnDefinition{ Width= new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition{ Width= new GridLength(1, GridUnitType.Auto) },
                        new ColumnDefinition{ Width= new GridLength(1, GridUnitType.Auto) }
                    }
                };
                #endregion
                #region Define Events
                var tapGestureRecognizer = new TapGestureRecognizer();
                // A row's own BindingContext is its item and not the view model, so the command is
                // reached through the list's BindingContext.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding { Source = attachedDocumentsList, Path = "BindingContext.ItemSelectedCommand" });
                // Path "." passes the tapped item itself as the command parameter.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding { Path = "." });
                contentGrid.GestureRecognizers.Add(tapGestureRecognizer);
                #endregion
                #region Define Style
                // The styles are stored in the grid's resources and looked up again by key below.
                // Each Add and its later lookup must use exactly the same key string.
                Style keyLabelStyle = new Style(typeof(Label))
                {
                    Setters = {
                        new Setter { Property = Label.FontSizeProperty, Value = new Binding { Source = attachedDocumentsList, Path = "BindingContext.TestingResultKeyFont" } },
                        new Setter { Property = Label.FontFamilyProperty, Value = "OpenSans-Regular"},
                        new Setter { Property = View.MarginProperty, Value = new Thickness(0) },
                        new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                        new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.StartAndExpand }
                    }
                };
                contentGrid.Resources.Add("KeyLabelStyle", keyLabelStyle);

                Style uploadStatusStyle = new Style(typeof(Label))
                {
                    Setters = {
                        new Setter { Property = Label.TextColorProperty, Value = new Binding { Source = attachedDocumentsList, Path = "BindingContext.AppPurpleColor" } },
                        new Setter { Property = Label.FontSizeProperty, Value = new Binding { Source = attachedDocumentsList, Path = "BindingContext.TestingResultKeyFont" } },
                        new Setter { Property = Label.FontFamilyProperty, Value = "OpenSans-Regular"},
                        new Setter {
                            Property = View.MarginProperty, Value = new Thickness(0) },
                        new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                        new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.EndAndExpand }
                    }
                };
                // This key is spelled this way in both the Add and the lookup. Changing only one
                // of them breaks the lookup.
                contentGrid.Resources.Add("UplaodStatusStyle", uploadStatusStyle);
                Style dataLabelStyle = new Style(typeof(Label))
                {
                    Setters = {
                        new Setter { Property = Label.FontSizeProperty, Value = new Binding { Source = attachedDocumentsList, Path = "BindingContext.TestingResultDataFont" } },
                        new Setter { Property = Label.FontFamilyProperty, Value = "OpenSans-Regular"},
                        new Setter { Property = View.MarginProperty, Value = new Thickness(0) },
                        new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                        new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.StartAndExpand }
                    }
                };
                contentGrid.Resources.Add("DataLabelStyle", dataLabelStyle);
                #endregion
                #region Define Controls
                Label fileItemLabel = new Label
                {
                    Text = AppResources.File,
                    Style = contentGrid.Resources["KeyLabelStyle"] as Style
                };
                Grid.SetRow(fileItemLabel, 0);
                Grid.SetColumn(fileItemLabel, 0);
                // The light and dark colors are read from application resources by key and cast to
                // Color. Those resources must exist and hold colors when a row is built.
                fileItemLabel.SetAppThemeColor(Label.TextColorProperty, (Color)Application.Current.Resources["LightTestingResultKitDarkGrayColor"], (Color)Application.Current.Resources["DarkTestingResultKitDarkGrayColor"]);
                contentGrid.Children.Add(fileItemLabel);

                Label uploadStatusItemLabel = new Label
                {
                    Text = AppResources.Upload_Pending,
                    Style = contentGrid.Resources["UplaodStatusStyle"] as Style
                };
                Grid.SetRow(uploadStatusItemLabel, 0);
                Grid.SetColumn(uploadStatusItemLabel, 1);
                Grid.SetColumnSpan(uploadStatusItemLabel, 2);
                // Visibility is driven by the item's IsUploaded value, passed through the
                // application's NotificationReadConverter resource.
                uploadStatusItemLabel.SetBinding(Label.IsVisibleProperty, new Binding { Path = "IsUploaded", Converter = Application.Current.Resources["NotificationReadConverter"] as IValueConverter });
                contentGrid.Children.Add(uploadStatusItemLabel);

                Label fileItemValueLabel = new Label
                {
                    Style = contentGrid.Resources["DataLabelStyle"] as Style
                };
                Grid.SetRow(fileItemValueLabel, 1);
                Grid.SetColumn(fileItemValueLabel, 0);
                // The file name spans the text column and the first auto column, leaving column 2
                // free for the delete button.
                Grid.SetColumnSpan(fileItemValueLabel, 2);
                fileItemValueLabel.SetAppThemeColor(Label.TextColorProperty, (Color)Application.Current.Resources["LightAppBlackColor"], (Color)Application.Current.Resources["DarkAppBlackColor"]);

                // The file name comes from the row's item, not from the view model.
                fileItemValueLabel.SetBinding(Label.TextProperty, new Binding { Path = "FileName" });
                contentGrid.Children.Add(fileItemValueLabel);
                #region Delete Button
                Button btnDeleteDocument = new Button()
                {
                    Margin = new Thickness(10, 0, 0, 0),
                    Padding = new Thickness(0),
                    HeightRequest = 40,
                    WidthRequest = 40,
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                Grid.SetRow(btnDeleteDocument, 1);
                Grid.SetColumn(btnDeleteDocument, 2);
                // The icon and command are resolved from the view model through the list, like the
                // tap command above.
                btnDeleteDocument.SetBinding(Button.ImageSourceProperty, new Binding { Source = attachedDocumentsList, Path = "BindingContext.DeleteRedSmallIcon" });
                btnDeleteDocument.SetBinding(Button.CommandProperty, new Binding { Source = attachedDocumentsList, Path = "BindingContext.DeleteDocumentCommand" });
                // The row's item is the parameter, so the delete command receives the document to
                // act on.
                btnDeleteDocument.SetBinding(Button.CommandParameterProperty, new Binding { Path = "." });
                contentGrid.Children.Add(btnDeleteDocument);
                #endregion
                #endregion
                #region Init Content
                // Wraps the grid in a rounded, shadowless card, inset 20 on the left and right
                // with 5 below to space the rows. StyleId names the card element.
                Frame documentFrame = new Frame()
                {
                    Margin = new Thickness(20, 0, 20, 5),
                    Padding = 0,
                    HasShadow = false,
                    CornerRadius = 6,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    StyleId = "attachedDocumentsListFrame",
                    Content = contentGrid
                };
                // The card background follows the app theme, using the light or dark resource
                // color.
                documentFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty, (Color)Application.Current.Resources["LightAppWhiteColor"], (Color)Application.Current.Resources["DarkAppBGBlackColor"]);
                #endregion
                // ListView rows must be cells, so the card is placed inside a ViewCell.
                return new ViewCell { View = documentFrame };
            });
        }
    }
}
