/*
 * Draws a Gantt task bar as separate pieces for its working-time intervals, instead of one solid
 * rectangle. Margin, Width and Visibility are bound to the GanttTaskItemBar in the DataContext, so
 * the grid spans the task's start-to-end span on the time axis. On first load it makes the task
 * bar's own rectangles transparent, then redraws on each resize or brush change. A redraw stacks
 * three layers: rounded working-time bars, a thin full-length background bar set behind them, and
 * narrower centred progress bars up to the progress end. The work schedule comes from the chart,
 * or, when UseAssignedResourcesSchedule is set, from the first assigned resource.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Utils;
using System.Windows.Data;
using System.Collections.Generic;
using MelleRa.Windows.Controls.Gantt.ValueConverters;
using System.Windows.Shapes;

namespace MelleRa.Windows.Controls.Gantt.View
{
    public class WorkingHoursBar : Grid
    {
        public WorkingHoursBar()
        {
            // Off by default, so the chart's own schedule is used unless the caller turns this on.
            this.UseAssignedResourcesSchedule = false;

            this.VerticalAlignment = VerticalAlignment.Stretch;

            this.SizeChanged += new SizeChangedEventHandler(WorkTimesBarContainer_SizeChanged);

            this.Loaded += new RoutedEventHandler(WorkTimesBarContainer_Loaded);

            // The Margin binding set below replaces this local value once it takes effect.
            this.Margin = new Thickness(0, 2, 0, 2);

            // A Binding with no path hands the whole DataContext, the GanttTaskItemBar, to the
            // converter.
            Binding bindMargin = new Binding();
            bindMargin.Converter = new MarginConverter();

            this.SetBinding(Grid.MarginProperty, bindMargin);

            Binding bindWidth = new Binding();
            bindWidth.Converter = new WidthConverter();

            this.SetBinding(Grid.WidthProperty, bindWidth);

            // Non-regular tasks are given zero margin and width by the converters, and the
            // visibility converter hides them too.
            Binding bindVisiblibity = new Binding("IsRegularTask");
            bindVisiblibity.Converter = new BoolToVisibilityConverter();

            this.SetBinding(Grid.VisibilityProperty, bindVisiblibity);
        }

        /// <summary>
        /// Puts the grid's left edge at the x position of the activity start, with 2 units top and
        /// bottom; non-regular tasks get no margin.
        /// </summary>
        private class MarginConverter : IValueConverter
        {
            public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (value == null)
                    return new Thickness(0);

                DateTime time = DateTime.MinValue;

                GanttTaskItemBar taskBar = value as GanttTaskItemBar;

                time = taskBar.ActivityView.Activity.StartTime;

                double x = taskBar.ConvertTimeToX(time);

                if (taskBar.IsRegularTask)
                    return new Thickness(x, 2, 0, 2);
                else
                    return new Thickness(0);
            }

            public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Width is x(end) minus x(start); e.g. start at x 120 and end at x 300 gives 180.
        /// Non-regular tasks get 0, which also stops UpdateUI from drawing.
        /// </summary>
        private class WidthConverter : IValueConverter
        {
            public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (value == null) return 0;

                GanttTaskItemBar taskBar = value as GanttTaskItemBar;
                DateTime time1 = DateTime.MinValue;
                DateTime time2 = DateTime.MinValue;

                if (taskBar.IsRegularTask)
                {
                    time1 = taskBar.ActivityView.Activity.StartTime;
                    time2 = taskBar.ActivityView.Activity.EndTime;

                    double x1 = taskBar.ConvertTimeToX(time2);
                    double x2 = taskBar.ConvertTimeToX(time1);

                    return x1 - x2;
                }
                else
                {
                    return 0;
                }
            }

            public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

        #region Properties

        /// <summary>
        /// Default 25 percent; UpdateUI clamps any value into 10 to 50 before use.
        /// </summary>
        public static readonly DependencyProperty NonWorkingBarHeightProportionProperty = DependencyProperty.Register(
            "NonWorkingBarHeightProportion", typeof(int), typeof(WorkingHoursBar),
            new PropertyMetadata(25));

        public static readonly DependencyProperty ProgressBarHeightProportionProperty = DependencyProperty.Register(
            "ProgressBarHeightProportion", typeof(int), typeof(WorkingHoursBar),
            new PropertyMetadata(35));

        /// <summary>
        /// Each of the three brush properties triggers a full redraw when it changes.
        /// </summary>
        public static readonly DependencyProperty TaskBrushProperty = DependencyProperty.Register(
            "TaskBrush", typeof(Brush), typeof(WorkingHoursBar),
            new PropertyMetadata(null, LookChangedCallback));

        public static readonly DependencyProperty TaskStrokeBrushProperty = DependencyProperty.Register(
            "TaskStrokeBrush", typeof(Brush), typeof(WorkingHoursBar),
            new PropertyMetadata(null, LookChangedCallback));

        public static readonly DependencyProperty ProgressBarBrushProperty = DependencyProperty.Register(
            "ProgressBarBrush", typeof(Brush), typeof(WorkingHoursBar),
            new PropertyMetadata(null, LookChangedCallback));

        /// <summary>
        /// Gets or sets the height of the not working brushes in terms of the percentage (%) of the height of the task bar.
        /// The minimal value is 10%. The maximal value is 50%.
        /// </summary>
        public int NonWorkingBarHeightProportion
        {
            get { return (int)GetValue(NonWorkingBarHeightProportionProperty); }
            set { SetValue(NonWorkingBarHeightProportionProperty, value); }
        }

        /// <summary>
        /// Gets or sets the height of the progress bar in terms of the percentage (%) of the height of the task bar.
        /// The minimal value is 10%. The maximal value is 50%.
        /// </summary>
        public int ProgressBarHeightProportion
        {
            get { return (int)GetValue(ProgressBarHeightProportionProperty); }
            set { SetValue(ProgressBarHeightProportionProperty, value); }
        }

        /// <summary>
        /// Gets or sets the brush used to draw the task bar.
        /// </summary>
        public Brush TaskBrush
        {
            get { return (Brush)GetValue(TaskBrushProperty); }
            set { SetValue(TaskBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets the stroke brush used to draw the task bar.
        /// </summary>
        public Brush TaskStrokeBrush
        {
            get { return (Brush)GetValue(TaskStrokeBrushProperty); }
            set { SetValue(TaskStrokeBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets the brush used to draw the progress bar.
        /// </summary>
        public Brush ProgressBarBrush
        {
            get { return (Brush)GetValue(ProgressBarBrushProperty); }
            set { SetValue(ProgressBarBrushProperty, value); }
        }

        #endregion

        #region Non-Attached Properties

        private GanttChart ganttChart;
        /// <summary>
        /// Found on first use by searching the ancestors, then cached for later calls.
        /// </summary>
        private GanttChart GanttChart
        {
            get
            {
                if (ganttChart == null)
                    ganttChart = Extensions.FindAncestor<GanttChart>(this);
                return this.ganttChart;
            }
        }

        private IActivity activity;

        private GanttTaskItemBar taskBar;

        #endregion

        #region Events

        /// <summary>
        /// Runs once, since it unsubscribes itself first; the task bar and activity captured here
        /// are what UpdateUI draws from.
        /// </summary>
        private void WorkTimesBarContainer_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= WorkTimesBarContainer_Loaded;

            taskBar = DataContext as GanttTaskItemBar;

            if (taskBar == null)
                return;

            if (taskBar.BarRectangle != null)
            {
                // The task bar's own rectangles become transparent so only the pieces drawn by
                // this grid show.
                taskBar.BarRectangle.Fill = new SolidColorBrush(Colors.Transparent);

                taskBar.BarRectangle.Stroke = new SolidColorBrush(Colors.Transparent);
            }

            if (taskBar.ProgressRect != null)
            {
                taskBar.ProgressRect.Fill = new SolidColorBrush(Colors.Transparent);

                taskBar.ProgressRect.Stroke = new SolidColorBrush(Colors.Transparent);
            }

            // Until this is set, UpdateUI draws nothing, so brush changes before load have no
            // visible effect.
            activity = (taskBar.DataContext as IActivityView).Activity;

            UpdateUI();
        }

        private static void LookChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            WorkingHoursBar s = sender as WorkingHoursBar;

            s.UpdateUI();
        }

        private void WorkTimesBarContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateUI();
        }

        #endregion

        bool useAssignedResourcesSchedule;
        public bool UseAssignedResourcesSchedule
        {
            get { return useAssignedResourcesSchedule; }
            set { useAssignedResourcesSchedule = value; }
        }

        #region Drawing

        private void UpdateUI()
        {
            // Draws only when there is a loaded activity with no child activities and a positive
            // bound width; a NaN or zero width fails the test.
            if (activity != null && Width > 0 && activity.ChildActivities.Count == 0 //Only show working hours for tasks
                )
            {
                // Old pieces are removed only when a redraw actually happens; otherwise the
                // previous drawing stays.
                Children.Clear();

                GanttChart ganttChart = GanttChart;

                DateTime activityStart = taskBar.StartTime;
                DateTime activityEnd = taskBar.EndTime;
                DateTime activityProgressEnd = activity.ProgressEndTime;

                // A task that ends before or starts after the visible time range is left empty
                // after the clear.
                if (activityEnd < taskBar.ViewStartTime || activityStart > taskBar.ViewEndTime) return;
                
                WorkTimeSchedule ts = GetSchedule();

                //Draw the working hours bars
                this.AddWorkingBars(activityStart, activityEnd, TaskBrush, TaskStrokeBrush, 4, 4, Double.NaN,
                    VerticalAlignment.Stretch, ts);

                //Draw the thin background bar shown through the non-working hours
                this.AddNonWorkingBars(activityStart, activityEnd, ts);

                //Top layer: progress bars
                int proportion = ProgressBarHeightProportion;
                #region "Value checking and calculation"
                // E.g. a proportion of 5 becomes 10, 80 becomes 50, and 35 on a 20-unit-high bar
                // gives a 7-unit progress bar.
                if (proportion < 10)
                    proportion = 10;
                else if (proportion > 50)
                    proportion = 50;
                #endregion
                // Drawn last, from the task start to the progress end, centred, with no stroke and
                // square corners.
                this.AddWorkingBars(activityStart, activityProgressEnd, ProgressBarBrush, null, 0, 0,
                    this.ActualHeight * (proportion / 100.0), VerticalAlignment.Center, ts);
            }
        }

        /// <summary>
        /// The first assignment's resource schedule is used only if the flag is set, an assignment
        /// exists and that schedule is non-null; otherwise the chart's schedule.
        /// </summary>
        private WorkTimeSchedule GetSchedule() {
            if (activity != null) {
                if (UseAssignedResourcesSchedule && activity.Assignments.Count > 0 && activity.Assignments[0].Resource.Schedule != null) {
                    return activity.Assignments[0].Resource.Schedule;
                }
                else
                    return GanttChart.WorkTimeSchedule;
            }
            return null;
        }

        /// <summary>
        /// Splits the span at the schedule's time breaks and adds one rectangle per drawn interval,
        /// positioned by its offset from startTime.
        /// </summary>
        private void AddWorkingBars(DateTime startTime, DateTime endTime, Brush brush, Brush stroke, double radiusX,
            double radiusY, double height, VerticalAlignment vAlignment, WorkTimeSchedule schedule)
        {
            List<DateTime> timeBreaks = new List<DateTime>();

            bool wasWorking = TimeComputingUtils.GetTimeBreaks(startTime, endTime, schedule, ref timeBreaks);
            //Add the bars into the children collection
            if (timeBreaks.Count > 1) {
                int start = 0;
                // When GetTimeBreaks returns false, the first interval is skipped and drawing
                // starts at the second break.
                if (!wasWorking) {
                    start = 1;
                }
                // The loop steps two breaks per pass (see the extra increment at its end), so it
                // draws intervals start..start+1, start+2..start+3 and so on.
                for (int i = start; i < timeBreaks.Count - 1; i++) {
                    Rectangle workingBar = new Rectangle {
                        Fill = brush,
                        Stroke = stroke,
                        RadiusX = radiusX,
                        RadiusY = radiusY,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        Height = height,
                        VerticalAlignment = vAlignment
                    };

                    // Offsets are schedule-aware time units from startTime times the chart's unit
                    // width; e.g. 3 units at 20 per unit puts the left edge at 60.
                    double margin1 = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(taskBar.BaseTimeScaleType,
                        startTime, timeBreaks[i], schedule) * GanttChart.BaseTimeUnitWidth;

                    double margin2 = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(taskBar.BaseTimeScaleType,
                        startTime, timeBreaks[i + 1], schedule) * GanttChart.BaseTimeUnitWidth;

                    #region Merging bars on the same row

                    bool merged = false;

                    // If this interval starts where the last child ends, rounded to whole units,
                    // the last child is widened rather than a new rectangle added.
                    if (Children.Count > 0)
                    {
                        Rectangle prevBar = Children[Children.Count - 1] as Rectangle;

                        double prevEnd = prevBar.Margin.Left + prevBar.Width;

                        // E.g. a previous bar at margin 60 with width 40 ends at 100; a new piece
                        // from 100.3 to 140 rounds to 100, so the previous bar grows by 39.7.
                        if (Math.Round(margin1, 0) == Math.Round(prevEnd, 0)) {
                            prevBar.Width += margin2 - margin1;
                            merged = true;
                        }
                    }

                    if (!merged)
                    {
                        workingBar.Margin = new Thickness(margin1, 0, 0, 0);

                        workingBar.Width = margin2 - margin1;

                        Children.Add(workingBar);
                    }


                    #endregion

                // Together with the loop's own increment, this moves i on by two each pass.
                i++;
                }
            }
        }

        /// <summary>
        /// Adds one thin centred bar covering the whole span, so the gaps between working pieces
        /// still show the task.
        /// </summary>
        private void AddNonWorkingBars(DateTime startTime, DateTime endTime, WorkTimeSchedule schedule) {
            int proportion = NonWorkingBarHeightProportion;
            #region "Value checking and calculation"
            if (proportion < 10)
                proportion = 10;
            else if (proportion > 50)
                proportion = 50;
            #endregion
            Brush fillBrush = TaskBrush;

            Rectangle bgBar = new Rectangle {
                Height = this.ActualHeight * (proportion / 100.0),
                Fill = fillBrush,
                Stroke = TaskStrokeBrush,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center
            };

            // Its width comes from the same unit conversion as the working bars, measured from
            // startTime to endTime.
            bgBar.Width = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(taskBar.BaseTimeScaleType, startTime, endTime, schedule) * GanttChart.BaseTimeUnitWidth;

            Children.Add(bgBar);

            //"Send" the background to the back
            Panel.SetZIndex(bgBar, -1);
        }

        #endregion
    }
}
