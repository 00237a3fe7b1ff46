/*
 * Describes a questionnaire that works offline: each question carries a title, text, an optional
 * disclaimer and lists of buttons and check items. Each button and each check item carries a
 * NextQuestionId and a ClearedToWork flag.
 */
using System.Collections.Generic;
using RenlaVik.Helpers;

namespace RenlaVik.Models
{
    public class OfflineQuestionModel
    {
        public int Id { get; set; }

        public string LangKey { get; set; }

        public string Title { get; set; }

        public string Question { get; set; }

        public bool IsDisclaimerYellow { get; set; }

        public List<OfflineQuestionButtonModel> Buttons { get; set; }

        public List<OfflineQuestionCheckItemModel> CheckItems { get; set; }

        public string DisclaimerTitle { get; set; }

        public string DisclaimerMessage { get; set; }
    }

    public class OfflineQuestionButtonModel
    {
        public string Title { get; set; }

        public bool IsFinal { get; set; }

        public int NextQuestionId { get; set; }

        public bool ClearedToWork { get; set; }

        public bool ShouldGoHome { get; set; }
    }

    /// <summary>
    /// Only IsItemChecked raises a change notification, so a bound checkbox tracks it; the other
    /// properties raise none, so later changes to them do not reach a bound view.
    /// </summary>
    public class OfflineQuestionCheckItemModel : ObservableObject
    {
        public string Title { get; set; }

        public bool IsNoneOfTheAbove { get; set; }

        private bool _isItemChecked;
        public bool IsItemChecked
        {
            get { return _isItemChecked; }
            set
            {
                _isItemChecked = value;
                NotifyPropertyChanged(nameof(IsItemChecked));
            }
        }

        public bool ClearedToWork { get; set; }

        public int NextQuestionId { get; set; }
    }
}
