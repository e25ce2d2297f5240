/*
 * Computes the first time shown by a Gantt chart from its anchor time, view width and base time
 * unit width, then truncates it to the unit the chart renders against. Convert ignores its input
 * and recomputes from the chart, finding the enclosing GanttBase lazily; the end-time converter
 * also starts from GetStartTime.
 */
using System;
using System.Windows.Data;
using System.Diagnostics;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.View;

namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
    public class AnchorTimeToStartTimeConverter : IValueConverter
    {
        private GanttChart chart;
        private GanttBase gantt;
        private GanttBase Gantt
        {
            get
            {
                // Cached once found; while no ancestor exists the field stays null and the search
                // is repeated on the next read.
                if (gantt == null)
                    gantt = chart.FindAncestor<GanttBase>();
                return gantt;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AnchorTimeToStartTimeConverter"/> class.
        /// </summary>
        /// <param name="chart">The chart.</param>
        public AnchorTimeToStartTimeConverter(GanttChart chart)
        {
            this.chart = chart;
        }


        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return GetStartTime(chart, this.Gantt);
        }

        public static DateTime GetStartTime(GanttChart chart, GanttBase gantt)
        {
            DateTime startTime;
            TimeScaleType baseUnitsType = chart.BaseTimeScaleType;

            // With ResizeToFit the anchor itself is the start; otherwise the anchor sits at the
            // center of the view.
            if (chart.ResizeToFit)
                startTime = chart.AnchorTime;

            else
            {
                DateTime anchor = chart.AnchorTime;
                double timeUnits = 0;
                // Half the view width in time units: a width of 500 with a unit width of 40 gives
                // 6.25, which is kept as-is while a header drag is under way and rounded up to 7
                // otherwise.
                if (TimeSpanHeaderMouseTracker.IsDraggingGlobal)
                    timeUnits = chart.ViewWidth / 2 / chart.BaseTimeUnitWidth;
                else
                    timeUnits = (double)Math.Ceiling(chart.ViewWidth / 2 / chart.BaseTimeUnitWidth);
                Debug.WriteLine(String.Format("timeUnits in GetStartTime is {0}", timeUnits.ToString()));
               
                startTime = anchor - TimeComputingUtils.ConvertTimeUnitsToTimeSpan(baseUnitsType, timeUnits);
            }

            // Without a GanttBase the chart's own base scale is used for rounding.
            TimeScaleType timeScaleType = gantt == null ? baseUnitsType : gantt.GetBTSTToRenderAgainst(); 
            startTime = RoundAnchorTime(startTime, timeScaleType);

            return startTime;
        }

        public static DateTime RoundAnchorTime(DateTime time, TimeScaleType baseTimeScaleType)
        {
            // Relies on the TimeScaleType order: scales above Hours truncate to midnight, scales
            // above Minutes up to Hours truncate to the hour (14:37:25 becomes 14:00:00), Minutes
            // truncates to the minute, and smaller scales leave the time unchanged; Kind is kept
            // in each case.
            if (baseTimeScaleType > TimeScaleType.Hours)
                time = time.Date;
            else if (baseTimeScaleType > TimeScaleType.Minutes)
                time = new DateTime(time.Year, time.Month, time.Day, time.Hour, 0, 0, time.Kind);
            else if (baseTimeScaleType == TimeScaleType.Minutes)
                time = new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0, time.Kind);

            return time;
        }

        /// <summary>
        /// Converts back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("Not Implemented");
        }
    }
}
