/*
 * Shows the take-new-test list bound to its own view model, and fetches more data as scrolling
 * nears the loaded end. Each layout invalidation also asks the view model to reload, passing
 * ShouldReloadTakeNewTest when it is zero or more.
 */
using RenlaVik.Models;
using RenlaVik.ViewModels.Testing;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenlaVik.Views.Testing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TakeNewTestView : BaseContentView
    {
        //property in code behind
        public int ShouldReloadTakeNewTest
        {
            get => (int)GetValue(ShouldReloadTakeNewTestProperty);
            set => SetValue(ShouldReloadTakeNewTestProperty, value);
        }
        private TakeNewTestViewModel _takeNewTestViewModel;
        private ListView takeNewTestList;
        private ContentView activityContent;
        private StackLayout activityStack;
        private ActivityIndicator actIndicator;
        /// <summary>
        /// Number of items before the loaded end at which the next fetch starts.
        /// </summary>
        private int loadListBeforeCount = 5;
        public TakeNewTestView()
        {
            InitializeComponent();
            _takeNewTestViewModel = new TakeNewTestViewModel();
            this.Content.BindingContext = _takeNewTestViewModel;

            takeNewTestList.ItemAppearing += (sender, e) =>
            {
                // Checks for one exact index, so with ListOffset 20 the fetch starts only when
                // item 15 appears.
                if (_takeNewTestViewModel != null && e.ItemIndex == _takeNewTestViewModel.ListOffset - loadListBeforeCount)
                {
                    _takeNewTestViewModel.FetchNewTestDataAsync();
                }
            };
        }

        protected override void InvalidateLayout()
        {
            base.InvalidateLayout();
            // Negative values skip the reload, so setting the property below zero turns reloading
            // off.
            if (_takeNewTestViewModel != null && this.ShouldReloadTakeNewTest >= 0)
            {
                _takeNewTestViewModel.ReloadContents(this.ShouldReloadTakeNewTest);
            }
        }
    }
}
