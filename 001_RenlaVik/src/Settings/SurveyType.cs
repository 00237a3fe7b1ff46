/*
 * Lists survey kinds; only DailyScreening carries a Description display label.
 */
using System.ComponentModel;

namespace RenlaVik.Settings
{
    public enum SurveyType
    {
        [Description("Daily Screening")]
        DailyScreening,
        Risk,
    }
}
