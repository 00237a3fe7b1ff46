namespace RenlaVik.Views.MedicalHistory {
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using Xamarin.Forms.Xaml;
    using Xamarin.Forms.Xaml.Internals;
    using RenlaVik.Resx;
    
    
    public partial class AddVaccinationDetailsPage : BaseContentPage {
        
        private sealed partial class AttachedDocumentRowTemplate {
            internal object LoadDataTemplate() {
                Frame attachedDocumentsListFrame = new Frame();
                ViewCell viewCell = new ViewCell();
                NameScope nameScope = new NameScope();
                NameScope.SetNameScope(viewCell, nameScope);
                ((INameScope)nameScope).RegisterName("attachedDocumentsListFrame", attachedDocumentsListFrame);
                if (attachedDocumentsListFrame.StyleId == null)
                    attachedDocumentsListFrame.StyleId = "attachedDocumentsListFrame";
                
                object attachedDocumentsList = FindReference("attachedDocumentsList");
                
                attachedDocumentsListFrame.Margin = new Thickness(20, 0, 20, 5);
                attachedDocumentsListFrame.Padding = new Thickness(0);
                attachedDocumentsListFrame.HasShadow = false;
                attachedDocumentsListFrame.CornerRadius = 6F;
                attachedDocumentsListFrame.HorizontalOptions = LayoutOptions.FillAndExpand;
                attachedDocumentsListFrame.SetBinding(VisualElement.BackgroundColorProperty,
                    ThemeBinding(attachedDocumentsListFrame, VisualElement.BackgroundColorProperty, "LightAppWhiteColor", "DarkAppBGBlackColor", nameScope));
                
                Grid grid = new Grid();
                grid.RowSpacing = 10;
                grid.ColumnSpacing = 0;
                grid.Margin = new Thickness(10, 10, 10, 10);
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                
                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ItemSelectedCommand", source: attachedDocumentsList));
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                grid.GestureRecognizers.Add(tapGestureRecognizer);
                
                Style keyLabelStyle = new Style(typeof(Label));
                keyLabelStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0) });
                Setter keyLabelTextColor = new Setter { Property = Label.TextColorProperty };
                keyLabelTextColor.Value = ThemeBinding(keyLabelTextColor, Label.TextColorProperty, "LightTestingResultKitDarkGrayColor", "DarkTestingResultKitDarkGrayColor", nameScope);
                keyLabelStyle.Setters.Add(keyLabelTextColor);
                keyLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = new Binding("BindingContext.TestingResultKeyFont", source: attachedDocumentsList) });
                keyLabelStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = "OpenSans-Regular" });
                keyLabelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand });
                keyLabelStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.StartAndExpand });
                grid.Resources.Add("KeyLabelStyle", keyLabelStyle);
                
                Style uploadStatusStyle = new Style(typeof(Label));
                uploadStatusStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0) });
                uploadStatusStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = new Binding("BindingContext.AppPurpleColor", source: attachedDocumentsList) });
                uploadStatusStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = new Binding("BindingContext.TestingResultKeyFont", source: attachedDocumentsList) });
                uploadStatusStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = "OpenSans-Regular" });
                uploadStatusStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand });
                uploadStatusStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.EndAndExpand });
                grid.Resources.Add("UplaodStatusStyle", uploadStatusStyle);
                
                Style dataLabelStyle = new Style(typeof(Label));
                dataLabelStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0) });
                Setter dataLabelTextColor = new Setter { Property = Label.TextColorProperty };
                dataLabelTextColor.Value = ThemeBinding(dataLabelTextColor, Label.TextColorProperty, "LightAppBlackColor", "DarkAppBlackColor", nameScope);
                dataLabelStyle.Setters.Add(dataLabelTextColor);
                dataLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = new Binding("BindingContext.TestingResultDataFont", source: attachedDocumentsList) });
                dataLabelStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = "OpenSans-Regular" });
                dataLabelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand });
                dataLabelStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.StartAndExpand });
                grid.Resources.Add("DataLabelStyle", dataLabelStyle);
                
                Label fileLabel = new Label();
                Grid.SetRow(fileLabel, 0);
                Grid.SetColumn(fileLabel, 0);
                fileLabel.Text = AppResources.File;
                fileLabel.Style = keyLabelStyle;
                grid.Children.Add(fileLabel);
                
                Label uploadPendingLabel = new Label();
                Grid.SetRow(uploadPendingLabel, 0);
                Grid.SetColumn(uploadPendingLabel, 1);
                Grid.SetColumnSpan(uploadPendingLabel, 2);
                uploadPendingLabel.Text = AppResources.Upload_Pending;
                uploadPendingLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsUploaded", converter: (IValueConverter)FindResource("NotificationReadConverter")));
                uploadPendingLabel.Style = uploadStatusStyle;
                grid.Children.Add(uploadPendingLabel);
                
                Label fileNameLabel = new Label();
                Grid.SetRow(fileNameLabel, 1);
                Grid.SetColumn(fileNameLabel, 0);
                Grid.SetColumnSpan(fileNameLabel, 2);
                fileNameLabel.SetBinding(Label.TextProperty, new Binding("FileName"));
                fileNameLabel.Style = dataLabelStyle;
                grid.Children.Add(fileNameLabel);
                
                Button deleteButton = new Button();
                Grid.SetRow(deleteButton, 1);
                Grid.SetColumn(deleteButton, 2);
                deleteButton.Margin = new Thickness(10, 0, 0, 0);
                deleteButton.Padding = new Thickness(0);
                deleteButton.HeightRequest = 40;
                deleteButton.WidthRequest = 40;
                deleteButton.BackgroundColor = Color.Transparent;
                deleteButton.VerticalOptions = LayoutOptions.CenterAndExpand;
                deleteButton.HorizontalOptions = LayoutOptions.EndAndExpand;
                deleteButton.SetBinding(Button.ImageSourceProperty, new Binding("BindingContext.DeleteRedSmallIcon", source: attachedDocumentsList));
                deleteButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.DeleteDocumentCommand", source: attachedDocumentsList));
                deleteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                grid.Children.Add(deleteButton);
                
                attachedDocumentsListFrame.Content = grid;
                viewCell.View = attachedDocumentsListFrame;
                return viewCell;
            }
            
            private object FindReference(string name) {
                foreach (object parent in parentValues) {
                    BindableObject bindable = parent as BindableObject;
                    if (bindable == null)
                        continue;
                    INameScope scope = NameScope.GetNameScope(bindable);
                    if (scope == null)
                        continue;
                    object value = scope.FindByName(name);
                    if (value != null)
                        return value;
                }
                return null;
            }
            
            private object FindResource(string key) {
                foreach (object parent in parentValues) {
                    VisualElement element = parent as VisualElement;
                    object value;
                    if (element != null && element.Resources != null && element.Resources.TryGetValue(key, out value))
                        return value;
                }
                object applicationValue;
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out applicationValue))
                    return applicationValue;
                return null;
            }
            
            private BindingBase ThemeBinding(object target, BindableProperty targetProperty, string lightKey, string darkKey, INameScope scope) {
                AppThemeBindingExtension themeBinding = new AppThemeBindingExtension();
                themeBinding.Dark = FindResource(darkKey);
                themeBinding.Light = FindResource(lightKey);
                XamlServiceProvider serviceProvider = new XamlServiceProvider();
                serviceProvider.Add(typeof(IProvideValueTarget), new SimpleValueTargetProvider(new object[] { target }, targetProperty, scope));
                return ((IMarkupExtension<BindingBase>)themeBinding).ProvideValue(serviceProvider);
            }
        }
    }
}
