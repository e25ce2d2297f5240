using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MelleRa.Windows.Controls.Gantt.Utils;
using System.Windows.Shapes;
using MelleRa.Windows.Controls.FlexyGantt;

namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// This control is a container for showing the working Hours Bar for a Task
    /// </summary>
    public class FGWorkingHoursBar : Grid
    {
        /// <summary>
        /// Construct a work time bar container
        /// </summary>
        public FGWorkingHoursBar()
        {
            // By default the schedule comes from SchedulePropertyName on the data item, or from
            // the GanttChart's schedule.
            UseAssignedResourcesSchedule = false;
            VerticalAlignment = VerticalAlignment.Stretch;
            // Redrawing is triggered by size changes, changes to the brush properties, and
            // LocationRecomputed on the owning TaskItemControl.
            SizeChanged += WorkTimesBarContainer_SizeChanged;
            Loaded += WorkTimesBarContainer_Loaded;
        }

        public bool UseAssignedResourcesSchedule { get; set; }

        #region " Properties "

        /// <summary>
        /// Gets or sets percentage height of the non working bar 
        /// </summary>
        public int NonWorkingBarHeightProportion
        {
            get
            {
                return (int)GetValue(NonWorkingBarHeightProportionProperty);
            }
            set
            {
                SetValue(NonWorkingBarHeightProportionProperty, value);
            }
        }

        /// <summary>  
        /// Gets/Sets the brush to draw the body of the Task bar (eg. working bar).
        /// </summary>
        public Brush TaskBrush
        {
            get
            {
                return (Brush)GetValue(TaskBrushProperty);
            }
            set
            {
                SetValue(TaskBrushProperty, value);
            }
        }

        /// <summary>  
        /// Gets/Sets the brush to draw the Task bar stroke (eg. working bar).
        /// </summary>
        public Brush TaskStrokeBrush
        {
            get
            {
                return (Brush)GetValue(TaskStrokeBrushProperty);
            }
            set
            {
                SetValue(TaskStrokeBrushProperty, value);
            }
        }

        /// <summary>
        /// Gets/Sets the brush to draw the body of the Task bar in non working time interval(eg. non working bar).
        /// </summary>
        public Brush NonWorkingTimeTaskBrush
        {
            get
            {
                return (Brush)GetValue(NonWorkingTimeTaskBrushProperty);
            }
            set
            {
                SetValue(NonWorkingTimeTaskBrushProperty, value);
            }
        }

        /// <summary>
        /// Gets/Sets the brush to draw the Task bar in non working time interval(eg. non working bar).
        /// </summary>
        public Brush NonWorkingTimeTaskStrokeBrush
        {
            get
            {
                return (Brush)GetValue(NonWorkingTimeTaskStrokeBrushProperty);
            }
            set
            {
                SetValue(NonWorkingTimeTaskStrokeBrushProperty, value);
            }
        }

        public string SchedulePropertyName { get; set; }
        #endregion

        #region " fields "

        object taskObject;
        TaskItemControl tic;
        #endregion

        /// <summary>
        /// Stored as a percentage of this control's ActualHeight. AddNonWorkingBars clamps it to
        /// between 10 and 50 when it draws.
        /// </summary>
        public static readonly DependencyProperty NonWorkingBarHeightProportionProperty = DependencyProperty.Register(
            "NonWorkingBarHeightProportion", typeof(int), typeof(FGWorkingHoursBar), new PropertyMetadata(25));

        public static readonly DependencyProperty TaskBrushProperty = DependencyProperty.Register(
            "TaskBrush", typeof(Brush), typeof(FGWorkingHoursBar), new PropertyMetadata(null, new PropertyChangedCallback(LookChangedCallback)));

        public static readonly DependencyProperty TaskStrokeBrushProperty = DependencyProperty.Register(
            "TaskStrokeBrush", typeof(Brush), typeof(FGWorkingHoursBar), new PropertyMetadata(null, new PropertyChangedCallback(LookChangedCallback)));

        public static readonly DependencyProperty NonWorkingTimeTaskBrushProperty = DependencyProperty.Register(
            "NonWorkingTimeTaskBrush", typeof(Brush), typeof(FGWorkingHoursBar), new PropertyMetadata(null, new PropertyChangedCallback(LookChangedCallback)));

        public static readonly DependencyProperty NonWorkingTimeTaskStrokeBrushProperty = DependencyProperty.Register(
            "NonWorkingTimeTaskStrokeBrush", typeof(Brush), typeof(FGWorkingHoursBar), new PropertyMetadata(null, new PropertyChangedCallback(LookChangedCallback)));


        private GanttChart ganttChart;
        /// <summary>
        /// Found once, on first use, and then cached. The control is assumed to sit inside a
        /// GanttChart, because the drawing code reads its scale members without a null check.
        /// </summary>
        GanttChart GanttChart
        {
            get
            {
                if (ganttChart == null)
                    ganttChart = Extensions.FindAncestor<GanttChart>(this);

                return ganttChart;

            }
        }

        private TaskItemControl TaskItemControl
        {
            get
            {
                if (tic == null)
                {
                    tic = Extensions.FindAncestor<TaskItemControl>(this);
                }
                return tic;
            }
        }

        #region " event handlers "

        void WorkTimesBarContainer_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribes only once. Loading the control again does not subscribe again or reread
            // DataContext.
            Loaded -= WorkTimesBarContainer_Loaded;

            //set the task object
            taskObject = DataContext;

            if (TaskItemControl != null)
            {
                //subscribe to recompute
                TaskItemControl.LocationRecomputed += TaskItemControl_LocationRecomputed;
            }

            UpdateUI();
        }

        void TaskItemControl_LocationRecomputed(object sender, EventArgs e)
        {
            UpdateUI();
        }

        private static void LookChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            // Only registered on this class's own properties, so sender is always an
            // FGWorkingHoursBar.
            FGWorkingHoursBar wthb = sender as FGWorkingHoursBar;
            wthb.UpdateUI();
        }

        /// <summary>
        /// This event will be raised when this control changes in size
        /// </summary>
        private void WorkTimesBarContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateUI();
        }


       #endregion

        /// <summary>
        /// Rebuilds every child from scratch. Until the control has loaded and found a
        /// TaskItemControl, nothing is drawn.
        /// </summary>
        private void UpdateUI()
        {
            if (taskObject != null && TaskItemControl != null)
            {
                Children.Clear();

                GanttChart gc = GanttChart;

                DateTime ledge, redge;
                ledge = TaskItemControl.StartTime;
                redge = TaskItemControl.EndTime;

                // A task that lies completely outside the visible range is left with no bars.
                // Because Children was cleared first, any bars drawn earlier are removed too.
                if (redge < TaskItemControl.ViewStartTime || ledge > TaskItemControl.ViewEndTime)
                    return;

                WorkTimeSchedule schedule = GetSchedule();
                
                // A height of NaN together with Stretch lets each working bar fill the full height
                // of the row. The non-working bar is a thinner strip placed behind it.
                AddWorkingBars(ledge, redge, this.TaskBrush, this.TaskStrokeBrush,
                                               4, 4, double.NaN,
                                               VerticalAlignment.Stretch, schedule);

                AddNonWorkingBars(ledge, redge, schedule);
            }
        }

        /// <summary>
        /// Falls back to the chart's schedule when no property name is set, when the property does
        /// not exist, or when its value is not a WorkTimeSchedule. A property that exists but holds
        /// null also falls back.
        /// </summary>
        private WorkTimeSchedule GetSchedule()
        {
            if (taskObject != null && !string.IsNullOrEmpty(SchedulePropertyName))
            {
                var t = taskObject.GetType();
                var p = t.GetProperty(SchedulePropertyName);

                if (p != null)
                {
                    var s = p.GetValue(taskObject, null) as WorkTimeSchedule;
                    if (s != null)
                        return s;
                }
            }


            return this.GanttChart.WorkTimeSchedule;

        }


        /// <summary>
        /// Using the working time breaks marked within this container's lifetime, 
        /// creates rectangles along the intervals timing on the timeline of gantt chart 
        /// and adds them as children of container
        /// </summary>
        /// <param name="startTime">The start time of task bar</param>
        /// <param name="endTime">The end time of task</param>
        /// <param name="brush">The brush to use for fill</param>
        /// <param name="stroke">The brush to use for stroke</param>
        /// <param name="radiusX">The x radius for the bar</param>
        /// <param name="radiusY">The y radius for the bar</param>
        /// <param name="height">The height of the bar</param>
        /// <param name="vAlignment">The vertical alignment of the bar</param>
        private void AddWorkingBars(DateTime startTime, DateTime endTime, Brush brush, Brush stroke, double radiusX,
                                    double radiusY, double height, VerticalAlignment vAlignment, WorkTimeSchedule schedule)
        {
            List<DateTime> dateInterval = new List<DateTime>();
            // dateInterval is read as alternating working and non-working boundaries. Entries i
            // and i+1 bound one interval, and the returned flag tells whether the first interval
            // is working.
            bool isFirstIntervalWorking = TimeComputingUtils.GetTimeBreaks(startTime, endTime, schedule, ref dateInterval);

            if (dateInterval.Count > 1)
            {

                int i = 0;

                //if the first interval is a non working break we don't need to draw for it
                if (!isFirstIntervalWorking)
                {
                    // Starting at 1 lines the loop up with the first working interval. The i++ at
                    // the end of the loop body then moves in steps of two over the working
                    // intervals.
                    i = 1;
                }

                Rectangle lastRect = null;

                for (; i < dateInterval.Count - 1; i++)
                {
                    Rectangle cuboid = new Rectangle
                    {
                        Fill = brush,
                        Stroke = stroke,

                        RadiusX = radiusX,
                        RadiusY = radiusY,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                        Height = height,
                        VerticalAlignment = vAlignment

                    };

                    // The offset in pixels from the task start. For example, 3 base units at 20
                    // pixels per unit gives val = 60.
                    var val = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(GanttChart.BaseTimeScaleType,
                                                startTime, dateInterval[i], null) * GanttChart.BaseTimeUnitWidth;

                    double? width = (TimeComputingUtils.ConvertToUnitsOfBaseScaleType(GanttChart.BaseTimeScaleType,
                                    startTime, dateInterval[i + 1], null)
                                                * this.GanttChart.BaseTimeUnitWidth)
                                                - val;


                    bool added = false;
                    {
                        if (lastRect != null)
                        {
                            var last = lastRect;
                            var endleft = (last.Margin.Left + last.Width);

                            // A working interval that starts where the previous bar ends, after
                            // rounding to whole pixels, widens that bar instead of adding a
                            // touching one. For example, 59.6 and 60.4 both round to 60.
                            if (Math.Round(val, 0) == Math.Round(endleft, 0))
                            {
                                
                                last.Width += (width ?? 0);
                                added = true;
                            }
                        }
                    }
                    if (!added)
                    {
                        cuboid.Margin = new Thickness(val, 0, 0, 0);
                        cuboid.Width = width ?? 0;

                        lastRect = cuboid;

                        Children.Add(cuboid);

                        OnAfterWorkingHoursBarCreated(cuboid);
                    }

                    //skip the following non working interval
                    i++;
                }
            }
        }

        /// <summary>
        /// Override to do further processing on created bars
        /// </summary>
        /// <param name="workingHoursRectangle">The created bar</param>
        protected virtual void OnAfterWorkingHoursBarCreated(Rectangle workingHoursRectangle)
        {
        }


        /// <summary>
        /// Using the non working time breaks marked within this container's lifetime, 
        /// creates rectangles along the intervals timing on the timeline of gantt chart 
        /// and adds them as children of container
        /// </summary>
        private void AddNonWorkingBars(DateTime startTime,DateTime endTime,  WorkTimeSchedule schedule)
        {
            // The non-working bar spans the whole task, from start to end, with ZIndex -1, so the
            // working bars drawn over it leave the non-working gaps showing as a thin strip.
            if (endTime < startTime)
                return;
            int heightPerc = NonWorkingBarHeightProportion;

            //limit the range between 10 and 50
            if (heightPerc < 10)
                heightPerc = 10;
            else if (heightPerc > 50)
                heightPerc = 50;

           
            Brush brush = NonWorkingTimeTaskBrush;
            
                Rectangle nonWorkingRect = new Rectangle
                {
                    Height = this.ActualHeight * ((double)heightPerc / 100),
                    Fill = brush,
                    Stroke = NonWorkingTimeTaskStrokeBrush,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center
                };

                nonWorkingRect.Width = 
                    TimeComputingUtils.ConvertToUnitsOfBaseScaleType(GanttChart.BaseTimeScaleType,
                    startTime, 
                    endTime, null)
                    * GanttChart.BaseTimeUnitWidth;

                Children.Add(nonWorkingRect);

                Panel.SetZIndex(nonWorkingRect, -1);
            
        }
    }
}
