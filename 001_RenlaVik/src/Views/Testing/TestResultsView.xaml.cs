using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenlaVik.Models;
using RenlaVik.ViewModels.Testing;

namespace RenlaVik.Views.Testing
{
    public partial class TestResultsView : BaseContentView
    {
        private TestResultsViewModel _testResultsViewModel;

        public int ShouldReloadTestResults
        {
            get { return (int)GetValue(ShouldReloadTestResultsProperty); }
            set { SetValue(ShouldReloadTestResultsProperty, value); }
        }

        /// <summary>
        /// A larger value requests the next page earlier.
        /// </summary>
        private int loadListBeforeCount = 5; // The amount of previous items we need to be in view before we start listening for the ItemAppearing event on the list

        public TestResultsView()
        {
            InitializeComponent();

            _testResultsViewModel = new TestResultsViewModel();
            // The view model goes on the Content rather than the view itself, so bindings inside
            // the XAML content resolve against it.
            Content.BindingContext = _testResultsViewModel;

            // This is used to load additional results after the ones already loaded.
            // Whenever an item appears check the current list index, 
            // if it's currently at the loaded offset minus loadListBeforeCount
            // then call the load method on the view model to load more items.
            testingResultsList.ItemAppearing += async (sender, e) =>
            {
                // Load more results once we reach this point
                if (_testResultsViewModel != null && e.ItemIndex == _testResultsViewModel._testResultOffset - loadListBeforeCount)
                {
                    // Runs once the appearing item's index equals the loaded offset minus 5, so
                    // with 20 results loaded the next page is requested when item 15 appears; an
                    // exact match means a skipped index won't trigger loading.
                    await _testResultsViewModel.LoadTestingResultsListAsync();
                }
            };
        }

        /// <summary>
        /// A tapped result opens its document.
        /// </summary>
        async void TestResultListViewCell_SelectTestResult(object sender, EventArgs e)
        {
            if (sender is TestResultListViewCell cell && cell.BindingContext is TestingResultModel testingResult)
            {
                await _testResultsViewModel.OpenTestResultDocumentAsync(testingResult);
            }
        }

        protected override void InvalidateLayout()
        {
            base.InvalidateLayout();

            // this is here incase the user goes back to the view and the binding has changed
            if (_testResultsViewModel != null)
            {
                // Runs on every layout invalidation, not only on return to the view, so the view
                // model reloads its data each time the layout is recalculated.
                _testResultsViewModel.ReloadTestResultData();
            }
        }
    }
}
