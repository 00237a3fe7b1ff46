/*
 * Builds, in code, the row template for a checklist page and wires both row taps and checkbox
 * toggles to the page's SubOfflineSurveyViewModel. Each row is a two-column grid with a themed
 * background box, a checkbox bound to the item's IsItemChecked, and a label bound to its Title. A
 * tap on the row runs the view model's CheckItemSelectedCommand with the row item. A checkbox
 * change goes through CheckChange to ExecuteCheckItemSelectedCommand. ScrollToTop resets the
 * page's scroll view.
 */
using System.Threading.Tasks;

using RenlaVik.Models;
using RenlaVik.ViewModels.OfflineSurey;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenlaVik.Views.OfflineSurey {
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class SubOfflineSurveyPage : BaseContentPage {
        public SubOfflineSurveyPage (bool isGuestSurvey) {
            InitializeComponent ();
            // The template runs once per displayed item, so every row gets its own grid,
            // recognizer and checkbox handler.
            checkListView.ItemTemplate = new DataTemplate(() =>
            {
                var grid = new Grid()
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    RowDefinitions =
                    {
                        new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)}
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition {Width = new GridLength(35)},
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
                    }
                };

                var TapGesture = new TapGestureRecognizer();
                // The source is checkListView, so the path resolves against the list's
                // BindingContext, the view model, and not against the row item.
                TapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.CheckItemSelectedCommand",
                source: checkListView));
                // The "." path passes the row's own item as the command parameter.
                TapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                grid.GestureRecognizers.Add(TapGesture);

                var backgroundBox = new BoxView
                {
                    Margin = new Thickness(2),
                    CornerRadius = new CornerRadius(4)
                };
                Grid.SetRow(backgroundBox, 0);
                Grid.SetColumn(backgroundBox, 0);
                // Spanning both columns puts the box behind the checkbox and the label. It is
                // added to the grid first (84), so it is drawn beneath them.
                Grid.SetColumnSpan(backgroundBox, 2);
                backgroundBox.SetOnAppTheme<object>(VisualElement.BackgroundColorProperty,
                    Application.Current.Resources["LightAppPageBGColor"],
                    Application.Current.Resources["DarkAppPageBGColor"]);

                var checkBoxSelect = new CheckBox()
                {
                    Margin = new Thickness(0),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetRow(checkBoxSelect, 0);
                Grid.SetColumn(checkBoxSelect, 0);
                Grid.SetRowSpan(checkBoxSelect, 2);
                checkBoxSelect.SetBinding(CheckBox.IsCheckedProperty, new Binding("IsItemChecked"));
                // The handler is attached per row. CheckChange recovers the item from the
                // checkbox's BindingContext and not from the event args.
                checkBoxSelect.CheckedChanged += CheckChange;
                checkBoxSelect.SetOnAppTheme<object>(CheckBox.ColorProperty,
                    Application.Current.Resources["LightAppBlueColor"],
                    Application.Current.Resources["LightAppBlueColor"]);
                checkBoxSelect.WidthRequest = 25;
                checkBoxSelect.HeightRequest = 25;

                var questionTitle = new Label
                {
                    Margin = new Thickness(10),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    FontFamily = "OpenSans-Regular"
                };
                Grid.SetRow(questionTitle, 0);
                Grid.SetColumn(questionTitle, 1);
                // Font size comes from the view model through the list, so one value sizes every
                // row's title.
                questionTitle.SetBinding(Label.FontSizeProperty, new Binding("BindingContext.OfflineQuesCheckItemFont", source: checkListView));
                questionTitle.SetOnAppTheme<object>(Label.TextColorProperty,
                    Application.Current.Resources["LightAppBlackColor"],
                    Application.Current.Resources["DarkAppBlackColor"]);
                questionTitle.SetBinding(Label.TextProperty, "Title");


                grid.Children.Add(backgroundBox);
                grid.Children.Add(checkBoxSelect);
                grid.Children.Add(questionTitle);

                return new ViewCell { View = grid };
            });
            // Set after the template is assigned. Bindings that use checkListView as source
            // resolve once this context is inherited by the list.
            BindingContext = new SubOfflineSurveyViewModel (isGuestSurvey);
        }

        /// <summary>
        /// Raised whenever IsChecked changes, including updates pushed through the IsItemChecked
        /// binding. Only a CheckBox whose BindingContext is an OfflineQuestionCheckItemModel
        /// reaches the view model. The view model call is skipped if the page context is not a
        /// SubOfflineSurveyViewModel.
        /// </summary>
        void CheckChange (System.Object sender, Xamarin.Forms.CheckedChangedEventArgs e) {
            if (sender != null) {
                var checkBox = sender as CheckBox;
                if (checkBox != null && checkBox != null) {
                    var checkItem = checkBox.BindingContext as OfflineQuestionCheckItemModel;
                    if (checkItem != null) {
                        var viewModel = BindingContext as SubOfflineSurveyViewModel;
                        viewModel?.ExecuteCheckItemSelectedCommand (checkItem, false);
                    }
                }
            }
        }


        /// <summary>
        /// Awaits a fixed 100 ms delay, then jumps scrollView to offset (0, 0) with animation off.
        /// A caller that awaits this method resumes only after the scroll call finishes.
        /// </summary>
        public async Task ScrollToTop () {
            await Task.Delay (100);
            await scrollView.ScrollToAsync (0, 0, false);

        }

    }
}
