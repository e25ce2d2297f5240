using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// Base for chart row controls: holds the visible time range, scale and row height as
    /// dependency properties.
    /// </summary>
    public class GanttChartRows : ItemsControl
    {
        public static readonly DependencyProperty StartTimeProperty =
DependencyProperty.Register("StartTime", typeof(DateTime), typeof(GanttChartRows), new PropertyMetadata(DateTime.UtcNow, ViewRangeChanged));

        public static readonly DependencyProperty EndTimeProperty =
DependencyProperty.Register("EndTime", typeof(DateTime), typeof(GanttChartRows), new PropertyMetadata(DateTime.UtcNow, ViewRangeChanged));

        public static readonly DependencyProperty BaseTimeScaleTypeProperty =
DependencyProperty.Register("BaseTimeScaleType", typeof(TimeScaleType), typeof(GanttChartRows), new PropertyMetadata(TimeScaleType.Hours, ViewRangeChanged));

        public static readonly DependencyProperty BaseTimeUnitWidthProperty =
DependencyProperty.Register("BaseTimeUnitWidth", typeof(double), typeof(GanttChartRows), new PropertyMetadata(25d, ViewRangeChanged));

        public static readonly DependencyProperty WorkTimeScheduleProperty =
DependencyProperty.Register("WorkTimeSchedule", typeof(WorkTimeSchedule), typeof(GanttChartRows), new PropertyMetadata(null));

        public static readonly DependencyProperty RowHeightProperty =
DependencyProperty.Register("RowHeight", typeof(double), typeof(GanttChartRows), new PropertyMetadata(20d));



        GanttBase _gc;

        public GanttChartRows()
        {
        }


        /// <summary>
        /// Gets the parent Gantt Control.
        /// </summary>
        public GanttBase GC
        {
            get
            {
                // Cached after the first successful lookup; returns null until the control sits
                // under a GanttBase.
                if (_gc == null) _gc = this.FindAncestor<GanttBase>();
                return _gc;
            }
        }



        /// <summary>
        /// Start date and time of the view.
        /// </summary>
        public DateTime StartTime
        {
            get { return (DateTime)GetValue(StartTimeProperty); }
            set { SetValue(StartTimeProperty, value); }
        }

        /// <summary>
        /// Ending date and time of the view.
        /// </summary>
        public DateTime EndTime
        {
            get { return (DateTime)GetValue(EndTimeProperty); }
            set { SetValue(EndTimeProperty, value); }
        }

        /// <summary>
        /// Base Time Scale to use for the gantt view. Default is hours.
        /// </summary>
        public TimeScaleType BaseTimeScaleType
        {
            get { return (TimeScaleType)GetValue(BaseTimeScaleTypeProperty); }
            internal set { SetValue(BaseTimeScaleTypeProperty, value); }
        }

        /// <summary>
        /// Gets or set the base time unit width.
        /// </summary>
        public double BaseTimeUnitWidth
        {
            get { return (double)GetValue(BaseTimeUnitWidthProperty); }
            set { SetValue(BaseTimeUnitWidthProperty, value); }
        }

        /// <summary>
        /// The Work Time Schedule to apply to the view. This is automatically updated by the Gantt Control.
        /// </summary>
        public WorkTimeSchedule WorkTimeSchedule
        {
            get { return (WorkTimeSchedule)GetValue(WorkTimeScheduleProperty); }
            set { SetValue(WorkTimeScheduleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the height of Gantt chart rows.
        /// </summary>
        public double RowHeight
        {
            get { return (double)GetValue(RowHeightProperty); }
            set { SetValue(RowHeightProperty, value); }
        }



        /// <summary>
        /// Shared change callback for all view-range properties.
        /// </summary>
        private static void ViewRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

            ((GanttChartRows)d).OnViewRangeChanged();
        }


        /// <summary>
        /// Gets fired when the view range has changed.
        /// </summary>
        private void OnViewRangeChanged()
        {
            TimeSpan span = EndTime - StartTime;

        }
    }
}
