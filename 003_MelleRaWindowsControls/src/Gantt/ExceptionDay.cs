using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// A class which holds a list of work time periods which determine iun the List
    /// for the specified day.
    /// </summary>
    public class ExceptionDay
    {
        ReadOnlyCollection<WorkDayWorkingTime> timePeriods;
        string m_name;
        DateTime m_date;

        /// <summary>
        /// Initializes a ExceptionDay instance.
        /// </summary>
        public ExceptionDay(string name, DateTime date)
        {
            Name = name;
            Date = date.Date;
            TimePeriods = new ReadOnlyCollection<WorkDayWorkingTime>(new List<WorkDayWorkingTime>());
        }
        /// <summary>
        /// Initializes a ExceptionDay instance.
        /// </summary>
        public ExceptionDay(string name, DateTime date, List<WorkDayWorkingTime> timePeriods) :
            this(name, date)
        {
            this.TimePeriods = new ReadOnlyCollection<WorkDayWorkingTime>(timePeriods);
        }

        /// <summary>
        /// The work time to be used for the day instead of the default work time schedule.
        /// </summary>
        public ReadOnlyCollection<WorkDayWorkingTime> TimePeriods
        {
            get { return timePeriods; }
            private set { timePeriods = value; }
        }

        /// <summary>
        /// The name of the Exception day.
        /// </summary>
        public string Name
        {
            get { return m_name; }
            internal set { m_name = value; }
        }

        /// <summary>
        /// The date instance 
        /// </summary>
        public DateTime Date
        {
            get { return m_date; }
            internal set { m_date = value; }
        }


        #region Methods

        /// <summary>
        /// Parse the excepion day string.
        /// </summary>
        /// <param name="excepDayString">A string representing GanttExceptionDay</param>
        /// <returns>GanttExceptionDay.</returns>
        public static ExceptionDay ParseExceptionDay(string excepDayString)
        {
            ExceptionDay _gdw = null;
            string cName = string.Empty;
            DateTime cDate = DateTime.MinValue;

            // The format is "[name:]date[ TimePeriod periods]". Splitting on "TimePeriod"
            // separates the date part from the period list that ToString writes.
            string[] excepDayStringArr = excepDayString.Split(new string[] { "TimePeriod" }, System.StringSplitOptions.None);

            // A name containing ':' gives more than two parts; then neither branch runs, and the
            // result stays null unless periods follow. A date string containing ':' has the same
            // effect.
            string[] tempExceptionDayArr = excepDayStringArr[0].Split(new char[] { ':' });
            #region obtain nemt and date
            if (tempExceptionDayArr.Length == 2)
            {
                // DateTime.Parse uses the current culture. The "yyyy-M-d" form written by ToString
                // reads back as the same date.
                cDate = DateTime.Parse(tempExceptionDayArr[1]).Date;
                cName = tempExceptionDayArr[0];
                _gdw = new ExceptionDay(cName, cDate);
            }
            else if (tempExceptionDayArr.Length == 1)
            {
                cDate = DateTime.Parse(tempExceptionDayArr[0]).Date;
                _gdw = new ExceptionDay(string.Empty, cDate);
            }
            #endregion

            #region Parse Time periods

            if (excepDayStringArr.Length == 2)
            {
                // When periods are present, a new instance replaces the one built above, reusing
                // the parsed name and date.
                _gdw = new ExceptionDay(cName, cDate, Calendar.GetWorkingTimes(excepDayStringArr[1]));
            }

            #endregion
            return _gdw;
        }

        /// <summary>
        /// Outputs a string representing GanttExceptionDay object.
        /// </summary>
        /// <returns>String.</returns>
        public override string ToString()
        {
            string strOut = string.Empty;
            string ExceptionTimeperiods = string.Empty;
            if (TimePeriods.Count > 0)
            {
                ExceptionTimeperiods = ExceptionTimeperiods + " TimePeriod " +
                    string.Join(",", TimePeriods.Select(t => t.ToString()).ToArray());
            }
            // The format omits time and culture-specific separators, so the date survives the
            // round trip through ParseExceptionDay.
            string strdt = Date.ToString("yyyy-M-d");
            if (Name == string.Empty)
                strOut = string.Format("{0}{1}", strdt, ExceptionTimeperiods);
            else
                strOut = string.Format("{0}:{1}{2}", Name, strdt, ExceptionTimeperiods);
            return strOut;
        }

        #endregion
    }
}
