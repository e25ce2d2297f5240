/*
 * Holds ExceptionDay entries keyed by their Date, for holidays and dated exceptions. Contains and
 * Remove work by date; Remove finds the entry through the date indexer and then removes it at its
 * index. ToString joins the entries' own text with ';' and ends with ';', or returns an empty
 * string for an empty list; the calendar parsers trim that trailing delimiter.
 */
namespace MelleRa.Windows.Controls.Gantt
{
    using System;
    using System.Globalization;
    using System.Linq;

    using MelleRa.Windows.Controls.Gantt.Utils;

    public class ExceptionList : LookUpList<DateTime, ExceptionDay>
    {
        protected override DateTime GetKeyFromValue(ExceptionDay value)
        {
            return value.Date;
        }
        public bool Contains(DateTime date)
        {
            return this.ContainsKey(date);
        }

        public void Remove(DateTime date)
        {
            ExceptionDay exDay = this[date];
            this.RemoveItem(this.IndexOf(exDay));
        }

        public override string ToString()
        {
            string s = String.Empty;
            if (this.Count > 0)
                s = string.Join(Calendar.CalendarString.DelimiterString, this.Select(t => t.ToString()).ToArray()) + Calendar.CalendarString.DelimiterChar;
            return s;
        }
    }
}
