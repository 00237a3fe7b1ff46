/*
 * Drives the registration step where the user picks three security questions from a
 * server-supplied list, answers them, and then submits the registration and consent. The
 * constructor starts a background load that fetches the questions, replaces their text with
 * translations where one exists, and preselects up to three entries. Each picker-tap command
 * rebuilds QuestionList from the master list minus the other two pickers' choices. The *Temp
 * fields keep each picker's last non-null choice so its text and id survive those list swaps.
 * Submission reads the Temp fields, saves the sign-in details, records consent by one of two paths
 * and then switches to the success page, with failures shown as main-thread alerts and reported to
 * App Center Crashes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using RenlaVik.Helpers;
using RenlaVik.Models;
using RenlaVik.Models.WorkMatters.Registration;
using RenlaVik.Resx;
using RenlaVik.Services;
using RenlaVik.Views;
using RenlaVik.Views.Registration;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenlaVik.ViewModels.Registration
{
    public class RegistrationQuestionsViewModel : BaseViewModel
    {
        /// <summary>
        /// The collection the pickers show; the tap commands replace it with a filtered copy of
        /// _questionModelList rather than editing it in place.
        /// </summary>
        private ObservableRangeCollection<QuestionModel> _questionList;

        /// <summary>
        /// Bound picker selections; each setter ignores null for its side effects, so a picker
        /// losing its selection when QuestionList is swapped leaves the cached choice and the
        /// question text unchanged.
        /// </summary>
        private QuestionModel _selectedQuestion1, _selectedQuestion2, _selectedQuestion3;

        /// <summary>
        /// Picker indexes, set only during the initial load; the tap commands and submit never read
        /// them.
        /// </summary>
        private int _indexQuestion1Value, _indexQuestion2Value, _indexQuestion3Value;

        public ObservableRangeCollection<QuestionModel> QuestionList
        {
            get => _questionList;
            set
            {
                _questionList = value;
                NotifyPropertyChanged(nameof(QuestionList));
            }
        }

        public QuestionModel SelectedQuestion1
        {
            get => _selectedQuestion1;
            set
            {
                _selectedQuestion1 = value;
                // Only a non-null pick updates the Temp cache and Question1. A null arriving from
                // a list swap would otherwise erase the choice that submit later reads.
                if (value != null)
                {
                    _selectedQuestion1Temp = SelectedQuestion1;
                    Question1 = value.question;
                }

                NotifyPropertyChanged(nameof(SelectedQuestion1));
            }
        }

        public QuestionModel SelectedQuestion2
        {
            get => _selectedQuestion2;
            set
            {
                _selectedQuestion2 = value;
                if (value != null)
                {
                    _selectedQuestion2Temp = SelectedQuestion2;
                    Question2 = value.question;
                }

                NotifyPropertyChanged(nameof(SelectedQuestion2));
            }
        }

        public QuestionModel SelectedQuestion3
        {
            get => _selectedQuestion3;
            set
            {
                _selectedQuestion3 = value;
                if (value != null)
                {
                    _selectedQuestion3Temp = SelectedQuestion3;
                    Question3 = value.question;
                }

                NotifyPropertyChanged(nameof(SelectedQuestion3));
            }
        }

        public int IndexQuestion1Value
        {
            get => _indexQuestion1Value;
            set
            {
                _indexQuestion1Value = value;
                NotifyPropertyChanged(nameof(IndexQuestion1Value));
            }
        }

        public int IndexQuestion2Value
        {
            get => _indexQuestion2Value;
            set
            {
                _indexQuestion2Value = value;
                NotifyPropertyChanged(nameof(IndexQuestion2Value));
            }
        }

        public int IndexQuestion3Value
        {
            get => _indexQuestion3Value;
            set
            {
                _indexQuestion3Value = value;
                NotifyPropertyChanged(nameof(IndexQuestion3Value));
            }
        }

        /// <summary>
        /// Question texts mirror the chosen questions for display, and Answer texts hold the user's
        /// replies; submit trims the answers and writes the trimmed text back.
        /// </summary>
        private string _question1, _question2, _question3, _answer1, _answer2, _answer3;

        public string Question1
        {
            get => _question1;
            set
            {
                _question1 = value;
                NotifyPropertyChanged(nameof(Question1));
            }
        }

        public string Question2
        {
            get => _question2;
            set
            {
                _question2 = value;
                NotifyPropertyChanged(nameof(Question2));
            }
        }

        public string Question3
        {
            get => _question3;
            set
            {
                _question3 = value;
                NotifyPropertyChanged(nameof(Question3));
            }
        }

        public string Answer1
        {
            get => _answer1;
            set
            {
                _answer1 = value;
                NotifyPropertyChanged(nameof(Answer1));
            }
        }

        public string Answer2
        {
            get => _answer2;
            set
            {
                _answer2 = value;
                NotifyPropertyChanged(nameof(Answer2));
            }
        }

        public string Answer3
        {
            get => _answer3;
            set
            {
                _answer3 = value;
                NotifyPropertyChanged(nameof(Answer3));
            }
        }

        bool _isPageBusy;
        public bool IsPageBusy
        {
            get => _isPageBusy;
            set
            {
                _isPageBusy = value;
                NotifyPropertyChanged(nameof(IsPageBusy));
            }
        }

        /// <summary>
        /// _questionModelList is the unfiltered master copy that the tap commands restore from.
        /// _questionTempModelList is reused as the scratch list they filter.
        /// </summary>
        List<QuestionModel> _questionModelList;
        List<QuestionModel> _questionTempModelList;

        /// <summary>
        /// The last non-null selection per picker; submit takes the question ids from these fields,
        /// not from the SelectedQuestion properties.
        /// </summary>
        QuestionModel _selectedQuestion2Temp;
        QuestionModel _selectedQuestion1Temp;
        QuestionModel _selectedQuestion3Temp;

        public ICommand Question1Clicked { get; private set; }
        public ICommand Question2Clicked { get; private set; }
        public ICommand Question3Clicked { get; private set; }

        public ICommand RQSubmitClicked { get; private set; }
        public ICommand RQCancelClicked { get; private set; }

        RegistrationDataModel _registrationDataModel;
        public RegistrationQuestionsViewModel(RegistrationDataModel registrationData)
        {
            _registrationDataModel = registrationData;

            Question1Clicked = new Command(ExecuteQuestion1ClickedCommand);
            Question2Clicked = new Command(ExecuteQuestion2ClickedCommand);
            Question3Clicked = new Command(ExecuteQuestion3ClickedCommand);

            RQSubmitClicked = new Command(ExecuteRQSubmitCommandAsync);
            RQCancelClicked = new Command(ExecuteRQCancelCommand);
            // Loading runs on a thread-pool thread, so the constructor returns at once and the
            // bindings update when the fetch completes.
            Task.Run(async () => await GetSecurityQuestionsAsync());
        }

        /// <summary>
        /// Fetches and translates the questions and seeds the three pickers. It shows a no-data or
        /// no-connectivity alert when nothing can be loaded, and offers a retry or a return to
        /// login when an exception occurs.
        /// </summary>
        async Task GetSecurityQuestionsAsync()
        {
            bool result = true;
            try
            {
                // The list is recreated on every call, including retries, so questions from an
                // earlier attempt are not duplicated.
                _questionModelList = new List<QuestionModel>();
                IsPageBusy = true;

                bool isServerReachable = await new APIConnector().IsServerReachable();
                // Requires both the server reachability check and device connectivity; if either
                // fails, the alert is told which one failed through isServerReachable.
                if (result && isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    _questionTempModelList = await new APIConnector().GetSecurityQuestions();
                    if (_questionTempModelList != null && _questionTempModelList.Count > 0)
                    {
                        // AddRange copies references, and QuestionModel is a class, so the
                        // translation loop below also updates the items in the master list.
                        _questionModelList.AddRange(_questionTempModelList);

                        foreach (QuestionModel item in _questionTempModelList)
                        {
                            // An empty translation keeps the server-supplied question text.
                            string translatedQuestion = TranslationManager.Translate(item.langKey);
                            if (!string.IsNullOrEmpty(translatedQuestion))
                            {
                                item.question = translatedQuestion;
                            }
                        }
                        // Preselection example: with five questions the pickers start at indexes
                        // 0, 1 and 2; with two they start at 0, 1 and 0; with one all three start
                        // at 0.
                        QuestionList = new ObservableRangeCollection<QuestionModel>(_questionTempModelList);
                        SelectedQuestion1 = QuestionList[0];
                        IndexQuestion1Value = 0;
                        if (_questionTempModelList.Count > 1)
                        {
                            SelectedQuestion2 = QuestionList[1];
                            IndexQuestion2Value = 1;
                            if (_questionTempModelList.Count > 2)
                            {
                                SelectedQuestion3 = QuestionList[2];
                                IndexQuestion3Value = 2;
                            }
                            else
                            {
                                // With exactly two questions, picker 3 falls back to the first
                                // entry and so duplicates picker 1.
                                SelectedQuestion3 = QuestionList[0];
                                IndexQuestion3Value = 0;
                            }
                        }
                        else
                        {
                            SelectedQuestion2 = QuestionList[0];
                            IndexQuestion2Value = 0;
                            SelectedQuestion3 = QuestionList[0];
                            IndexQuestion3Value = 0;
                        }
                    }
                    else
                    {
                        AlertOnMainThread(AppResources.Alert, AppResources.No_data_found);
                    }
                }
                else
                {
                    ConnectivityCheck.DisplayNoConnectivityAlert(isServerReachable);
                }
            }
            catch (Exception ex)
            {
                // The alert must run on the UI thread because this method runs on the background
                // thread started by the constructor.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    var response = await Application.Current.MainPage.DisplayAlert(
                        AppResources.Error,
                         AppResources.Unable_to_fetch_questions_Please_try_again,
                        AppResources.Retry, AppResources.cancel);
                    if (response)
                    {
                        // Retry re-enters this whole method, which recreates the lists and
                        // reselects the defaults.
                        await GetSecurityQuestionsAsync();
                    }
                    else
                    {
                        Application.Current.MainPage = new LoginPage();
                    }
                });
                // The error is reported as soon as the dialog is queued, without waiting for the
                // user's answer.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
            finally
            {
                // This also runs while the retry dialog is still open; a retry sets the flag back
                // to true.
                IsPageBusy = false;
            }
        }

        /// <summary>
        /// Runs when picker 1 is tapped. It narrows QuestionList to the questions not chosen in
        /// pickers 2 and 3, then focuses the Picker passed as the command parameter. Example: with
        /// master list A–E and pickers 2 and 3 on B and C, picker 1 sees A, D and E.
        /// </summary>
        void ExecuteQuestion1ClickedCommand(object obj)
        {
            try
            {
                // The scratch list starts again from the full master list, so questions excluded
                // on a previous tap become choosable again.
                _questionTempModelList.Clear();
                _questionTempModelList.AddRange(_questionModelList);

                // The current selections refresh the caches only when they are non-null. After an
                // earlier swap has cleared a picker, its cached choice is used instead.
                if (SelectedQuestion2 != null) { _selectedQuestion2Temp = SelectedQuestion2; }
                if (SelectedQuestion3 != null) { _selectedQuestion3Temp = SelectedQuestion3; }

                // The other pickers' texts are restored from the cache, because swapping
                // QuestionList can clear their displayed selection.
                Question2 = _selectedQuestion2Temp.question;
                Question3 = _selectedQuestion3Temp.question;

                // Removal is by reference, so it matches only the same QuestionModel instances
                // held in the master list.
                int index = _questionTempModelList.IndexOf(_selectedQuestion2Temp);
                _questionTempModelList.RemoveAt(index);

                int index1 = _questionTempModelList.IndexOf(_selectedQuestion3Temp);
                _questionTempModelList.RemoveAt(index1);

                // A new collection is assigned, and its setter raises the change notification for
                // the bound pickers.
                QuestionList.Clear();
                QuestionList = new ObservableRangeCollection<QuestionModel>(_questionTempModelList);

                (obj as Picker).Focus();

                // Any exception here is only logged to Crashes, and the picker is then left
                // unfocused.
                Console.WriteLine("ExecuteQuestion1ClickedCommand - question 1 tapped");
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Same filtering as the picker 1 command, excluding the picks of pickers 1 and 3 before
        /// focusing picker 2.
        /// </summary>
        void ExecuteQuestion2ClickedCommand(object obj)
        {
            try
            {
                _questionTempModelList.Clear();
                _questionTempModelList.AddRange(_questionModelList);

                if (SelectedQuestion1 != null) { _selectedQuestion1Temp = SelectedQuestion1; }
                if (SelectedQuestion3 != null) { _selectedQuestion3Temp = SelectedQuestion3; }

                Question1 = _selectedQuestion1Temp.question;
                Question3 = _selectedQuestion3Temp.question;

                int index = _questionTempModelList.IndexOf(_selectedQuestion1Temp);
                _questionTempModelList.RemoveAt(index);

                int index1 = _questionTempModelList.IndexOf(_selectedQuestion3Temp);
                _questionTempModelList.RemoveAt(index1);

                QuestionList.Clear();
                QuestionList = new ObservableRangeCollection<QuestionModel>(_questionTempModelList);
                (obj as Picker).Focus();

                Console.WriteLine("ExecuteQuestion2ClickedCommand - question 2 tapped");
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Same filtering as the picker 1 command, excluding the picks of pickers 1 and 2 before
        /// focusing picker 3.
        /// </summary>
        void ExecuteQuestion3ClickedCommand(object obj)
        {
            try
            {
                _questionTempModelList.Clear();
                _questionTempModelList.AddRange(_questionModelList);

                if (SelectedQuestion1 != null) { _selectedQuestion1Temp = SelectedQuestion1; }
                if (SelectedQuestion2 != null) { _selectedQuestion2Temp = SelectedQuestion2; }

                Question1 = _selectedQuestion1Temp.question;
                Question2 = _selectedQuestion2Temp.question;

                int index = _questionTempModelList.IndexOf(_selectedQuestion1Temp);
                _questionTempModelList.RemoveAt(index);

                int index1 = _questionTempModelList.IndexOf(_selectedQuestion2Temp);
                _questionTempModelList.RemoveAt(index1);

                QuestionList.Clear();
                QuestionList = new ObservableRangeCollection<QuestionModel>(_questionTempModelList);
                (obj as Picker).Focus();

                Console.WriteLine("ExecuteQuestion3ClickedCommand - question 3 tapped");
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        // RQSubmitClicked
        async void ExecuteRQSubmitCommandAsync()
        {
            // Checks the answers, saves the sign-in details with the three question-answer pairs,
            // records consent and opens the success page.
            bool result = true;

            Console.WriteLine("ExecuteRQSubmitCommand - tapped");

            SecurityQuestionsAndAnswers security = new SecurityQuestionsAndAnswers();
            // A null answer means the field was never edited; it falls through to the
            // please-answer alert at the end.
            if (Answer1 != null && Answer2 != null && Answer3 != null)
            {
                // Trimming is written back to the properties, so the bound fields show the trimmed
                // text. An answer of "   " becomes "" and fails the next check.
                Answer1 = Answer1.Trim();
                Answer2 = Answer2.Trim();
                Answer3 = Answer3.Trim();

                if (Answer1 != "" && Answer2 != "" && Answer3 != "")
                {
                    try
                    {
                        // Answer1 to Answer3 map to the QuestionId3/Answer3 through
                        // QuestionId5/Answer5 slots of the request, taking ids from the cached
                        // selections.
                        security.QuestionId3 = _selectedQuestion1Temp.questionId;
                        security.Answer3 = Answer1;

                        security.QuestionId4 = _selectedQuestion2Temp.questionId;
                        security.Answer4 = Answer2;

                        security.QuestionId5 = _selectedQuestion3Temp.questionId;
                        security.Answer5 = Answer3;

                        IsPageBusy = true;

                        bool isServerReachable = await new APIConnector().IsServerReachable();
                        if (result && isServerReachable && ConnectivityCheck.DoIHaveInternet())
                        {
                            // Consent is recorded only after the sign-in details were accepted; a
                            // false result shows the data-not-saved alert.
                            if (await new APIConnector().AddSigInDetails(_registrationDataModel.RegisterUser, security))
                            {
                                // When UserConsentSettings is present and flagged
                                // NewConsentFormat, the whole ConsentUpdateList is saved and the
                                // V2 email is sent. Otherwise the single consent is signed through
                                // SignConsentForRegisteredUser and the V1 email is sent.
                                if (_registrationDataModel.UserConsentSettings != null && _registrationDataModel.UserConsentSettings.NewConsentFormat)
                                {
                                    if (await new APIConnector().SaveAllConsentsBasicAsync(_registrationDataModel.ConsentUpdateList, _registrationDataModel.RegisterUser.UserName))
                                    {
                                        // The page changes right after the email call is awaited;
                                        // its result is not checked.
                                        await new APIConnector().SendConsentEmailV2Async(_registrationDataModel.RegisterUser,
                                            _registrationDataModel.ConsentUpdateList);
                                        Application.Current.MainPage = new RegistrationSucessPage();
                                    }
                                    else
                                    {
                                        AlertOnMainThread(AppResources.Error, AppResources.Unable_to_update_the_consent_status_Please_try_again);
                                    }
                                }
                                else if (await SignConsentForRegisteredUser())
                                {
                                    await new APIConnector().SendConsentEmailV1Async(_registrationDataModel.RegisterUser);
                                    Application.Current.MainPage = new RegistrationSucessPage();
                                }
                                else
                                {
                                    AlertOnMainThread(AppResources.Error, AppResources.Unable_to_update_the_consent_status_Please_try_again);
                                }
                            }
                            else
                            {
                                AlertOnMainThread(AppResources.Error, AppResources.Data_Not_saved);
                            }
                        }
                        else
                        {
                            ConnectivityCheck.DisplayNoConnectivityAlert(isServerReachable);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Covers exceptions thrown by any of the API calls above, which includes a
                        // failure after the sign-in details were already saved.
                        AlertOnMainThread(AppResources.Error, AppResources.Registration_failed_Please_try_again);
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                    }
                    finally
                    {
                        IsPageBusy = false;
                    }
                    // Returning here keeps the please-answer alert below for the case where an
                    // answer is null or blank.
                    return;
                }
            }
            AlertOnMainThread(AppResources.Alert, AppResources.Please_Answer_all_Questions);
        }

        /// <summary>
        /// Marks the registered user's consent as agreed. It returns true only when the server
        /// saves it, and shows its own alert on every false path, so the caller adds another alert
        /// on top of it. It sets IsPageBusy but leaves clearing it to the caller's finally block.
        /// </summary>
        async Task<bool> SignConsentForRegisteredUser()
        {
            bool result = true;
            try
            {
                IsPageBusy = true;
                bool isServerReachable = await new APIConnector().IsServerReachable();
                if (result && isServerReachable && ConnectivityCheck.DoIHaveInternet())
                {
                    // The consent id and user name come from the registration data passed to the
                    // constructor; TestingConsentAgreement is always sent as true.
                    ConsentUpdateModel consentUpdate = new ConsentUpdateModel
                    {
                        ConsentId = _registrationDataModel.RegisterUser.ConsentId,
                        UserName = _registrationDataModel.RegisterUser.UserName,
                        TestingConsentAgreement = true,
                    };

                    if (await new APIConnector().SaveSignedConsentBasicAuthAsync(consentUpdate))
                    {
                        return true; // all good
                    }
                    else
                    {
                        AlertOnMainThread(AppResources.Error, AppResources.Error_occurred_while_saving_Please_try_again);
                    }
                }
                else
                {
                    ConnectivityCheck.DisplayNoConnectivityAlert(isServerReachable);
                }
                // Reached after the save-failed alert or the connectivity alert.
                return false; // all not good
            }
            catch (Exception ex)
            {
                AlertOnMainThread(AppResources.Error, AppResources.Error_occurred_while_saving_Please_try_again);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return false;
            }
        }

        /// <summary>
        /// Abandons registration and returns to the login page.
        /// </summary>
        void ExecuteRQCancelCommand()
        {
            Console.WriteLine("ExecuteRQCancelCommand - tapped");
            // Clears the saved user name before showing the login page.
            PreferencesHelper.UserNameSaved = null;

            Application.Current.MainPage = new LoginPage();
        }

        /// <summary>
        /// Queues an OK-only alert on the UI thread without awaiting it, so it can be called from
        /// background code and the caller continues at once.
        /// </summary>
        private void AlertOnMainThread(string title, string message)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Application.Current.MainPage.DisplayAlert(title, message, "OK");
            });
        }
    }
}
