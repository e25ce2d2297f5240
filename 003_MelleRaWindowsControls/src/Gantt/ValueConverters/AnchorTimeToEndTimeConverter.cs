using System;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
    public class AnchorTimeToEndTimeConverter : IValueConverter
    {
        private GanttChart chart;
        private GanttBase gantt;
        private GanttBase Gantt
        {
            get
            {
                if (gantt == null)
                    gantt = chart.FindAncestor<GanttBase>();
                return gantt;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AnchorTimeToEndTimeConverter"/> class.
        /// </summary>
        /// <param name="chart">The chart.</param>
        public AnchorTimeToEndTimeConverter(GanttChart chart)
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
            return GetEndTime(chart, this.Gantt);
        }

        public static DateTime GetEndTime(GanttChart chart, GanttBase gantt)
        {
            // The end comes from the rounded start, so both edges share the same rounding.
            DateTime startTime = AnchorTimeToStartTimeConverter.GetStartTime(chart, gantt);
            TimeScaleType baseUnitsType = chart.BaseTimeScaleType;

            // Rounded up to whole units so a partly visible last unit is still covered. For
            // example, a 500 px view with 60 px units spans 9 units.
            double timeUnits = (double)Math.Ceiling(chart.ViewWidth / chart.BaseTimeUnitWidth);

            DateTime endTime = startTime + TimeComputingUtils.ConvertTimeUnitsToTimeSpan(baseUnitsType, timeUnits);
            // Only Minutes and Hours get their own ceiling; every other scale, including finer
            // ones, is rounded up to the next day.
            if (baseUnitsType == TimeScaleType.Minutes)
                endTime = TimeComputingUtils.CeilToNextMinute(endTime);
            else if (baseUnitsType == TimeScaleType.Hours)
                endTime = TimeComputingUtils.CeilToNextHour(endTime);
            else
                endTime = TimeComputingUtils.CeilToNextDay(endTime);

            return endTime;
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
            throw new NotImplementedException();
        }
    }
}
