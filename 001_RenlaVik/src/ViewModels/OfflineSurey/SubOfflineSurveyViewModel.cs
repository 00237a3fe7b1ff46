/*
 * Runs a branching offline questionnaire on a single page. The constructor picks a guest or
 * standard question set, FetchQuestionsData reads it from an embedded JSON resource, and
 * LoadUIContentsFrom copies one question at a time into the bound title, disclaimer, button and
 * checklist properties. The three button handlers pick the next question by id, taken either from
 * the button or from the checked item, and carry a clear-to-work flag along the way. Loading a
 * null question ends the survey, and PerformPageChange then pops the page or pushes a status page.
 * Exceptions are reported to App Center Crashes rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using RenlaVik.Helpers;
using RenlaVik.Models;
using RenlaVik.Resx;
using RenlaVik.Views.OfflineSurey;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenlaVik.ViewModels.OfflineSurey
{
    class SubOfflineSurveyViewModel : BaseViewModel
    {
        #region Members
        string _questionTitle;
        bool _isQuestionTitle;

        bool _isDisclaimerTitle;
        bool _isDisclaimerMsg;
        bool _isDisclaimerYellow;
        Color _disclaimerFontColor;

        string _questionSubTitle;
        bool _isQuestionSubTitle;

        string _disclaimerTitle;
        bool _isDisclaimer;
        string _disclaimerSubTitle;

        string _firstButtonTitle;
        bool _isFirstButtonTitleVisible;
        string _secondButtonTitle;
        bool _isSecondButtonTitle;
        string _thirdButtonTitle;
        bool _isThirdButtonTitle;

        ObservableRangeCollection<OfflineQuestionCheckItemModel> _checkItems;
        bool _isCheckListVisible;
        double _listViewHeight;

        string _surveyPageTitle;

        /// <summary>
        /// Id of the question on screen when the survey ended. It is set only just before
        /// LoadUIContentsFrom(null) and is passed to the status page.
        /// </summary>
        int _questionId;
        /// <summary>
        /// Starts true and is overwritten by the ClearedToWork of each button or check item that is
        /// used. The checklist path can only keep it true or turn it false, never turn it back to
        /// true.
        /// </summary>
        bool _isClearToWorkStatus = true;

        /// <summary>
        /// The whole question set read from the embedded JSON. Next questions are found in it by
        /// Id, so an id with no match gives null and ends the survey.
        /// </summary>
        List<OfflineQuestionModel> jsonOfflineQuestions;
        /// <summary>
        /// The question currently bound to the view, shared by every handler. It is null before the
        /// first load and after the survey ends.
        /// </summary>
        OfflineQuestionModel questionShowingNow;

        /// <summary>
        /// Decides whether the end of the survey pops back or pushes the status page. Only the
        /// first button's direct-jump branch sets it back to false.
        /// </summary>
        bool _isShouldGoHome;
        bool _isGuestSurvey;
        #endregion

        #region Bindings
        public string QuestionTitle
        {
            get { return _questionTitle; }
            set
            {
                _questionTitle = value;
                NotifyPropertyChanged("QuestionTitle");
            }
        }

        public bool IsQuestionTitle
        {
            get { return _isQuestionTitle; }
            set
            {
                _isQuestionTitle = value;
                NotifyPropertyChanged("IsQuestionTitle");
            }
        }

        public bool IsDisclaimerTitle
        {
            get { return _isDisclaimerTitle; }
            set
            {
                _isDisclaimerTitle = value;
                NotifyPropertyChanged("IsDisclaimerTitle");
            }
        }

        public bool IsDisclaimerMsg
        {
            get { return _isDisclaimerMsg; }
            set
            {
                _isDisclaimerMsg = value;
                NotifyPropertyChanged("IsDisclaimerMsg");
            }
        }

        public bool IsDisclaimerYellow
        {
            get { return _isDisclaimerYellow; }
            set
            {
                _isDisclaimerYellow = value;
                NotifyPropertyChanged("IsDisclaimerYellow");
            }
        }

        public Color DisclaimerFontColor
        {
            get { return _disclaimerFontColor; }
            set
            {
                _disclaimerFontColor = value;
                NotifyPropertyChanged("DisclaimerFontColor");
            }
        }

        public string QuestionSubTitle
        {
            get { return _questionSubTitle; }
            set
            {
                _questionSubTitle = value;
                NotifyPropertyChanged("QuestionSubTitle");
            }
        }

        public bool IsQuestionSubTitle
        {
            get { return _isQuestionSubTitle; }
            set
            {
                _isQuestionSubTitle = value;
                NotifyPropertyChanged("IsQuestionSubTitle");
            }
        }

        public string DisclaimerTitle
        {
            get { return _disclaimerTitle; }
            set
            {
                _disclaimerTitle = value;
                NotifyPropertyChanged("DisclaimerTitle");
            }
        }

        public bool IsDisclaimer
        {
            get { return _isDisclaimer; }
            set
            {
                _isDisclaimer = value;
                NotifyPropertyChanged("IsDisclaimer");
            }
        }

        public string DisclaimerSubTitle
        {
            get { return _disclaimerSubTitle; }
            set
            {
                _disclaimerSubTitle = value;
                NotifyPropertyChanged("DisclaimerSubTitle");
            }
        }

        public string FirstButtonTitle
        {
            get { return _firstButtonTitle; }
            set
            {
                _firstButtonTitle = value;
                NotifyPropertyChanged("FirstButtonTitle");
            }
        }

        public bool IsFirstButtonTitleVisible
        {
            get { return _isFirstButtonTitleVisible; }
            set
            {
                _isFirstButtonTitleVisible = value;
                NotifyPropertyChanged("IsFirstButtonTitleVisible");
            }
        }

        public string SecondButtonTitle
        {
            get { return _secondButtonTitle; }
            set
            {
                _secondButtonTitle = value;
                NotifyPropertyChanged("SecondButtonTitle");
            }
        }

        public bool IsSecondButtonTitleVisible
        {
            get { return _isSecondButtonTitle; }
            set
            {
                _isSecondButtonTitle = value;
                NotifyPropertyChanged("IsSecondButtonTitleVisible");
            }
        }

        public string ThirdButtonTitle
        {
            get { return _thirdButtonTitle; }
            set
            {
                _thirdButtonTitle = value;
                NotifyPropertyChanged("ThirdButtonTitle");
            }
        }

        public bool IsThirdButtonTitleVisible
        {
            get { return _isThirdButtonTitle; }
            set
            {
                _isThirdButtonTitle = value;
                NotifyPropertyChanged("IsThirdButtonTitleVisible");
            }
        }

        public ObservableRangeCollection<OfflineQuestionCheckItemModel> CheckItems
        {
            get { return _checkItems; }
            set
            {
                _checkItems = value;
                NotifyPropertyChanged("CheckItems");
            }
        }

        public bool IsCheckListVisible
        {
            get { return _isCheckListVisible; }
            set
            {
                _isCheckListVisible = value;
                NotifyPropertyChanged("IsCheckListVisible");
            }
        }

        public double ListViewHeight
        {
            get { return _listViewHeight; }
            set
            {
                _listViewHeight = value;
                NotifyPropertyChanged("ListViewHeight");
            }
        }

        public string SurveyPageTitle
        {
            get { return _surveyPageTitle; }
            set
            {
                _surveyPageTitle = value;
                NotifyPropertyChanged("SurveyPageTitle");
            }
        }
        #endregion

        #region Commands
        public ICommand CloseButtonCommand { get; private set; }

        public ICommand FirstButtonCommand { get; private set; }

        public ICommand SecondButtonCommand { get; private set; }

        /// <summary>
        /// Bound to taps on checklist rows. It always passes fromCommand true, so the handler
        /// toggles the tapped item first.
        /// </summary>
        public ICommand CheckItemSelectedCommand { get; private set; }

        public ICommand ThirdButtonCommand { get; private set; }
        #endregion Commands

        /// <summary>
        /// Chooses the page title from the guest flag and wires the commands. It then loads the
        /// question data at once, so the first question is already bound when construction
        /// finishes.
        /// </summary>
        public SubOfflineSurveyViewModel(bool isGuestSurvey)
        {
            _isGuestSurvey = isGuestSurvey;
            if (_isGuestSurvey)
            {
                SurveyPageTitle = AppResources.Guest_Survey;
            }
            else
            {
                SurveyPageTitle = AppResources.Offline_survey;
            }
            // Starts with the checklist collapsed. LoadUIContentsFrom gives it a height only when
            // the question has check items.
            ListViewHeight = 0;

            CloseButtonCommand = new Command(ExecuteCloseButtonCommandClick);
            FirstButtonCommand = new Command(ExecuteFirstButtonCommandClick);
            SecondButtonCommand = new Command(ExecuteSecondButtonCommandClick);
            ThirdButtonCommand = new Command(ExecuteThirdButtonCommandClick);
            CheckItemSelectedCommand = new Command<OfflineQuestionCheckItemModel>(
                (item) =>
                {
                    ExecuteCheckItemSelectedCommand(item, true);
                }
            );

            FetchQuestionsData();
        }

        /// <summary>
        /// Keeps "none of the above" exclusive of the other items. When called with fromCommand
        /// false, the item's checked state is taken as already set by the caller. Example: with A
        /// checked, tapping None checks None and unchecks A, and tapping B afterwards unchecks
        /// None. Unchecking an item matches neither branch and changes nothing else.
        /// </summary>
        public void ExecuteCheckItemSelectedCommand(OfflineQuestionCheckItemModel checkItem, bool fromCommand)
        {
            try
            {
                Console.WriteLine("Checked item : " + checkItem.Title + " " + CheckItems?.ToString());
                if (fromCommand)
                {
                    // Taps arrive here before any state change, so the toggle has to happen first
                    // for the checks below to see the new value.
                    checkItem.IsItemChecked = !checkItem.IsItemChecked;
                }
                if (checkItem.IsItemChecked && checkItem.IsNoneOfTheAbove)
                {
                    // Only items that are currently checked and are not "none of the above" are
                    // cleared. The chosen item itself is excluded by the second condition.
                    foreach (var item in questionShowingNow.CheckItems.FindAll(x => x.IsItemChecked.Equals(true) && !x.IsNoneOfTheAbove))
                    {
                        item.IsItemChecked = false;
                    }
                    Console.WriteLine("questionShowingNow.CheckItems : " + questionShowingNow.CheckItems?.ToString());
                }
                else if (!checkItem.IsNoneOfTheAbove && checkItem.IsItemChecked)
                {
                    // Looks the items up on questionShowingNow rather than on the bound CheckItems
                    // collection, so they must be the same item objects for the view to show the
                    // change.
                    var noneOftheAboveItem = questionShowingNow.CheckItems.Find(x => x.IsItemChecked.Equals(true) && x.IsNoneOfTheAbove);
                    if (noneOftheAboveItem != null)
                    {
                        noneOftheAboveItem.IsItemChecked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Leaves the survey by popping the current page. Nothing is recorded, and the status page
        /// is not shown.
        /// </summary>
        async void ExecuteCloseButtonCommandClick(object obj)
        {
            try
            {
				await PopPageAsync();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// The first button is the main way forward. With no question or no buttons it goes home. A
        /// final button ends the survey with the current id. A button with its own next id jumps
        /// there directly. Otherwise the next id comes from the checked items.
        /// </summary>
        void ExecuteFirstButtonCommandClick(object obj)
        {
            try
            {
                if (questionShowingNow != null && questionShowingNow.Buttons.Count > 0)
                {
                    // A final button records the current id and ends the survey through
                    // LoadUIContentsFrom(null), which leads to the status page unless going home
                    // was requested earlier.
                    if (questionShowingNow.Buttons[0].IsFinal)
                    {
                        _questionId = questionShowingNow.Id;
                        LoadUIContentsFrom(null);
                    }
                    else
                    {
                        // An id of zero, or an id equal to this question's own id, means the
                        // button has no fixed target. The next question then depends on the
                        // checklist below.
                        if (questionShowingNow.Buttons[0].NextQuestionId != 0 && questionShowingNow.Buttons[0].NextQuestionId != questionShowingNow.Id)
                        {
                            _isShouldGoHome = false;
                            _isClearToWorkStatus = questionShowingNow.Buttons[0].ClearedToWork;
                        }
                        else
                        {
                            // Takes only the first checked item. Further checked items do not
                            // affect the route.
                            var selectedCheckItem = questionShowingNow.CheckItems.Where(x => x.IsItemChecked.Equals(true)).FirstOrDefault();
                            if (selectedCheckItem != null)
                            {
                                var id = 0;
                                // While still cleared to work, the selected item decides the
                                // route. Once the flag is false, the route always goes to the
                                // first item that is not "none of the above", whatever was picked.
                                if (_isClearToWorkStatus)
                                {
                                    id = selectedCheckItem.NextQuestionId;
                                }
                                else
                                {
                                    id = questionShowingNow.CheckItems.Where(x => x.IsNoneOfTheAbove.Equals(false)).FirstOrDefault().NextQuestionId;
                                }
                                // Example: with the flag true and a selected item whose
                                // ClearedToWork is false, the flag becomes false. With the flag
                                // already false it stays false.
                                _isClearToWorkStatus = _isClearToWorkStatus ? selectedCheckItem.ClearedToWork : _isClearToWorkStatus;
                                // The chosen id is written back into the button model, and the
                                // lookup below reads it from there. A later press on this same
                                // question object then takes the direct-jump branch above.
                                questionShowingNow.Buttons[0].NextQuestionId = id;
                            }
                            else
                            {
                                // Nothing was checked. The alert is posted and the method returns,
                                // so the question stays on screen unchanged.
                                AlertOnMainThread(AppResources.Please_select_at_least_one_option);
                                return;
                            }
                        }
                        // When no question has this id, Find returns null and the survey ends
                        // through LoadUIContentsFrom(null).
                        LoadUIContentsFrom(jsonOfflineQuestions.Find(x => x.Id.Equals(questionShowingNow.Buttons[0].NextQuestionId)));
                    }
                }
                else
                {
                    // With no current question or no buttons, the survey closes by popping instead
                    // of showing a status page.
                    _isShouldGoHome = true;
                    PerformPageChange();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Works only when the question has at least two buttons. The flag is replaced with this
        /// button's ClearedToWork, not combined with it. A nonzero next id moves on. Zero ends the
        /// survey, optionally going home.
        /// </summary>
        void ExecuteSecondButtonCommandClick(object obj)
        {
            try
            {
                // questionShowingNow is not null-checked here. A press after the survey has ended
                // throws, and the catch below reports it.
                if (questionShowingNow.Buttons.Count > 1)
                {
                    _isClearToWorkStatus = questionShowingNow.Buttons[1].ClearedToWork;
                    if (questionShowingNow.Buttons[1].NextQuestionId != 0)
                    {
                        LoadUIContentsFrom(jsonOfflineQuestions.Find(x => x.Id.Equals(questionShowingNow.Buttons[1].NextQuestionId)));
                    }
                    else
                    {
                        if (questionShowingNow.Buttons[1].ShouldGoHome) {
                            _isShouldGoHome = true;
                        }
                        _questionId = questionShowingNow.Id;
                        LoadUIContentsFrom(null);
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Same as the second button, but for the third button at index 2, and it works only when
        /// there are at least three buttons.
        /// </summary>
        void ExecuteThirdButtonCommandClick(object obj)
        {
            try
            {
                if (questionShowingNow.Buttons.Count > 2)
                {
                    _isClearToWorkStatus = questionShowingNow.Buttons[2].ClearedToWork;
                    if(questionShowingNow.Buttons[2].NextQuestionId != 0)
                    {
                        LoadUIContentsFrom(jsonOfflineQuestions.Find(x => x.Id.Equals(questionShowingNow.Buttons[2].NextQuestionId)));
                    }
                    else
                    {
                        if (questionShowingNow.Buttons[2].ShouldGoHome)
                        {
                            _isShouldGoHome = true;
                        }
                        _questionId = questionShowingNow.Id;
                        LoadUIContentsFrom(null);
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Ends the survey by popping when going home was requested. Otherwise it pushes the status
        /// page with the last question id, the clear-to-work flag and the guest flag.
        /// </summary>
        async void PerformPageChange() {
            try
            {
                if (_isShouldGoHome)
                {
                    await PopPageAsync();
                }
                else
                {
                    await PushPageAsync(new OfflineSurveyStatusPage(_questionId, _isClearToWorkStatus, _isShouldGoHome, _isGuestSurvey));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Sets questionShowingNow first, so a null argument also clears the current question
        /// before PerformPageChange runs. Each part of the view has its own visibility flag, and
        /// each one is set from whether the matching text or list is present.
        /// </summary>
        void LoadUIContentsFrom(OfflineQuestionModel offlineQuestion)
        {
            try
            {
                questionShowingNow = offlineQuestion;
                if (offlineQuestion != null)
                {
                    // Not awaited, so the page scroll runs while the new question's content is
                    // being bound.
                    ScrollToTop();

                    if (!string.IsNullOrEmpty(offlineQuestion.Title)) {
                        IsQuestionTitle = true;
                        QuestionTitle = offlineQuestion.Title;
                    } else {
                        IsQuestionTitle = false;
                    }

                    if (!string.IsNullOrEmpty(offlineQuestion.Question))
                    {
                        IsQuestionSubTitle = true;
                        QuestionSubTitle = offlineQuestion.Question;
                    }
                    else
                    {
                        IsQuestionSubTitle = false;
                    }

                    // These flags are cleared first so a disclaimer shown for the previous
                    // question does not stay visible on this one.
                    IsDisclaimerYellow = false;
                    IsDisclaimer = false;
                    IsDisclaimerTitle = false;
                    if (!string.IsNullOrEmpty(offlineQuestion.DisclaimerMessage) || !string.IsNullOrEmpty(offlineQuestion.DisclaimerTitle))
                    {
                        IsDisclaimer = true;
                        IsDisclaimerYellow = offlineQuestion.IsDisclaimerYellow;
                        // In the dark theme the dark text colour is used, unless the disclaimer is
                        // drawn yellow. The light colour covers the light theme and every yellow
                        // disclaimer.
                        if (!IsDisclaimerYellow && Application.Current.UserAppTheme == OSAppTheme.Dark){
                            DisclaimerFontColor = (Color)Application.Current.Resources["DarkAppBlackColor"];
                        }else{
                            DisclaimerFontColor = (Color)Application.Current.Resources["LightAppBlackColor"];
                        }
                        DisclaimerTitle = offlineQuestion.DisclaimerTitle;
                        DisclaimerSubTitle = offlineQuestion.DisclaimerMessage;
                        if (!string.IsNullOrEmpty(offlineQuestion.DisclaimerTitle))
                        {
                            IsDisclaimerTitle = true;
                        }
                        if (!string.IsNullOrEmpty(offlineQuestion.DisclaimerMessage))
                        {
                            IsDisclaimerMsg = true;
                        }
                    }
                    if (offlineQuestion.Buttons != null && offlineQuestion.Buttons.Count > 0)
                    {
                        FirstButtonTitle = offlineQuestion.Buttons[0].Title;
                        IsFirstButtonTitleVisible = true;
                        // Three buttons show all of them and two buttons hide the third. Any other
                        // count, one or more than three, shows only the first. Titles of hidden
                        // buttons keep their old values.
                        if (offlineQuestion.Buttons.Count == 3)
                        {
                            SecondButtonTitle = offlineQuestion.Buttons[1].Title;
                            IsSecondButtonTitleVisible = true;
                            ThirdButtonTitle = offlineQuestion.Buttons[2].Title;
                            IsThirdButtonTitleVisible = true;
                        }
                        else if (offlineQuestion.Buttons.Count == 2)
                        {
                            SecondButtonTitle = offlineQuestion.Buttons[1].Title;
                            IsSecondButtonTitleVisible = true;
                            IsThirdButtonTitleVisible = false;
                        }
                        else
                        {
                            IsThirdButtonTitleVisible = false;
                            IsSecondButtonTitleVisible = false;
                        }
                    }
                    else
                    {
                        IsFirstButtonTitleVisible = false;
                        IsSecondButtonTitleVisible = false;
                        IsThirdButtonTitleVisible = false;
                    }

                    if (offlineQuestion.CheckItems != null && offlineQuestion.CheckItems.Count > 0)
                    {
                        // The checklist takes half of the main page's current height. For example,
                        // a page 800 units tall gives a list height of 400.
                        double mainPageHeight = Application.Current.MainPage.Height;
                        ListViewHeight = mainPageHeight / 2;
                        IsCheckListVisible = true;
                        // A new collection is assigned each time, so the view receives one
                        // CheckItems change per question rather than item-by-item updates.
                        CheckItems = new ObservableRangeCollection<OfflineQuestionCheckItemModel>(offlineQuestion.CheckItems);
                    }
                    else
                    {
                        ListViewHeight = 0;
                        IsCheckListVisible = false;
                    }
                }
                else {
                    PerformPageChange();
                }
            }catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Scrolls only when the main page is a NavigationPage whose top page is the survey page.
        /// In any other setup it does nothing. It is async void, so callers do not wait for it.
        /// </summary>
        async void ScrollToTop() {
            try
            {
                var mainPage = Application.Current.MainPage as NavigationPage;
                if (mainPage != null && mainPage.Navigation.NavigationStack.Count > 0)
                {
                    SubOfflineSurveyPage offlineSurveyPage = mainPage.Navigation.NavigationStack[mainPage.Navigation.NavigationStack.Count - 1] as SubOfflineSurveyPage;
                    if (offlineSurveyPage != null)
                    {
                        await offlineSurveyPage.ScrollToTop();
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Reads the embedded JSON file and shows its first question. The file name comes from
        /// localized resources, so each language can embed its own question set.
        /// </summary>
        void FetchQuestionsData()
        {
            try
            {
                string path = null;
                if (_isGuestSurvey)
                {
                    // The manifest resource name is put together from a localized resource string.
                    // The JSON must be embedded under exactly
                    // "RenlaVik.Resources.OfflineMetadata.<name>.json".
                    path = "RenlaVik.Resources.OfflineMetadata." + AppResources.Guest_Survey_Questions_Path_V2 + ".json";
                }
                else
                {
                    // The standard survey uses the same namespace prefix with its own localized
                    // name.
                    path = "RenlaVik.Resources.OfflineMetadata." + AppResources.Survey_Questions_Path_V3 + ".json";
                }
                string jsonString = null;

                // Null values and JSON members without a matching model property are skipped
                // instead of raising errors during deserialization.
                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                };

                // The resource is looked up in the assembly that contains SubOfflineSurveyPage, so
                // the JSON must be embedded in that assembly.
                var assembly = typeof(SubOfflineSurveyPage).GetTypeInfo().Assembly;
                // A resource name that does not match gives a null stream. The StreamReader then
                // throws, the catch reports it, and no question is shown.
                using (Stream stream = assembly.GetManifestResourceStream(path))
                using (var reader = new StreamReader(stream))
                {
                    jsonString = reader.ReadToEnd();
                    jsonOfflineQuestions = JsonConvert.DeserializeObject<List<OfflineQuestionModel>>(jsonString, settings);
                }

                // An empty or null list leaves the page with no question bound, and every
                // visibility flag stays at its default.
                if (jsonOfflineQuestions != null && jsonOfflineQuestions.Count > 0)
                {
                    LoadUIContentsFrom(jsonOfflineQuestions[0]);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("FetchQuestionsData error : " + ex.ToString());
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Posts the alert to the main thread and returns without waiting, so the caller carries on
        /// as soon as the alert is queued.
        /// </summary>
        void AlertOnMainThread(string message)
        {
            MainThread.BeginInvokeOnMainThread(async () => {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(
                    AppResources.Alert,
                    message,
                    "OK"
                );
            });
        }
    }
}
