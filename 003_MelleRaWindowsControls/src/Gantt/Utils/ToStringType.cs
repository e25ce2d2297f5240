/*
 * Formats time spans and dates at a precision chosen by the integer value of a RoundToOptions.
 */
using System;

namespace MelleRa.Windows.Controls.Gantt.Utils
{
    public class ToStringType
    {
        public static string FromTimeSpan(TimeSpan ts, RoundToOptions rt)
        {
            string res = string.Empty;
            res += ts.Days.ToString() + MelleRa.Windows.Controls.Gantt.Resources.LocalizedStrings.GetLocalizedString("ShortDayString") + " ";
            // The day count is always included, and lower option values add finer parts: below 7
            // adds hours, below 5 adds minutes, below 2 adds seconds. For example, a value of 4
            // gives days, hours and minutes.
            if ((int)rt < 7)
            {
                res += ts.Hours.ToString("00") + MelleRa.Windows.Controls.Gantt.Resources.LocalizedStrings.GetLocalizedString("ShortHourString") + " ";
            }
            if ((int)rt < 5)
            {
                res += ts.Minutes.ToString("00") + MelleRa.Windows.Controls.Gantt.Resources.LocalizedStrings.GetLocalizedString("ShortMinuteString") + " ";
            }
            if ((int)rt < 2)
            {
                res += ts.Seconds.ToString("00") + MelleRa.Windows.Controls.Gantt.Resources.LocalizedStrings.GetLocalizedString("ShortSecondsString");
            }
            return res;
        }

        public static string FromDateTime(DateTime dt, RoundToOptions rt)
        {
            // Values of 7 or more print only the current culture's short date; lower values use
            // the default date and time text.
            if ((int)rt >= 7)
                return dt.ToString("d");
            return dt.ToString();
        }
    }
}
