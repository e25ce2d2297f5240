using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Collections.Generic;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// A canvas that renders rectagles representing the non-working hours
    /// based on the work-time schedule, the time range and Gantt chart
    /// </summary>
	public class NonWorkingHoursRenderingCanvas : Canvas
	{
		#region Constructor



		/// <summary>
		/// Creates a new instance of NonWorkingHoursRenderingCanvas
		/// </summary>
		public NonWorkingHoursRenderingCanvas()
		{
			// Defaults to true, so rectangle positions are measured on the schedule-aware scale
			// unless a caller turns this off.
			TasksDontStartAndEndInNonWorkingTime = true;

			this.Loaded += new RoutedEventHandler( NonWorkingHoursRenderingCanvas_Loaded );
		}

		void NonWorkingHoursRenderingCanvas_Loaded( object sender, RoutedEventArgs e )
		{
			// Unhooks itself first so rendering on load happens once; later redraws come only from
			// Schedule changes.
			Loaded -= new RoutedEventHandler( NonWorkingHoursRenderingCanvas_Loaded );
			UpdateUI();
		}




		private void UpdateUI()
		{
			// Both are needed: GanttChart supplies the scale and unit width, Schedule supplies the
			// breaks. Without either the canvas keeps its old children.
			if( GanttChart != null && Schedule != null )
            {
				// Children are cleared before rebuilding because the merge step reads the last
				// child as the previous rectangle.
				Children.Clear();
				AddNonWorkingRects( StartTime, EndTime, RectBrush, RectBrush, 0, 0, ActualHeight, VerticalAlignment.Stretch, Schedule );
			}
		}

		#endregion

		#region Dependency Properties

        /// <summary>
        /// StartTime: the beginning of the time range.
        /// </summary>
        public static readonly DependencyProperty StartTimeProperty = DependencyProperty.Register("StartTime",
               typeof(DateTime), typeof(NonWorkingHoursRenderingCanvas),
               new UIPropertyMetadata(DateTime.MinValue));

        /// <summary>
        /// StartTime: the beginning of the time range.
        /// </summary>
        public DateTime StartTime
        {
            get { return (DateTime)GetValue(StartTimeProperty); }
            set { SetValue(StartTimeProperty, value); }
        }

        /// <summary>
        /// EndTime: the end of the time range.
        /// </summary>
        public static readonly DependencyProperty EndTimeProperty = DependencyProperty.Register("EndTime",
               typeof(DateTime), typeof(NonWorkingHoursRenderingCanvas),
               new UIPropertyMetadata(DateTime.MinValue));

        /// <summary>
        /// EndTime: the end of the time range.
        /// </summary>
        public DateTime EndTime
        {
            get { return (DateTime)GetValue(EndTimeProperty); }
            set { SetValue(EndTimeProperty, value); }
        }

		/// <summary>
        /// RectBrush: the brush used to paint the non-working hours
		/// </summary>
		public static readonly DependencyProperty RectBrushProperty = DependencyProperty.Register("RectBrush",
			   typeof( Brush ), typeof( NonWorkingHoursRenderingCanvas ),
			   new UIPropertyMetadata(new SolidColorBrush(Color.FromArgb(136, 211, 211, 211))));

		/// <summary>
        /// RectBrush: the brush used to paint the non-working hours
		/// </summary>
		public Brush RectBrush
		{
			get { return (Brush) GetValue( RectBrushProperty ); }
			set { SetValue( RectBrushProperty, value ); }
		}

		/// <summary>
        /// GanttChart: Reference to the Gantt Chart
		/// </summary>
		public static readonly DependencyProperty GanttChartProperty = DependencyProperty.Register("GanttChart",
			   typeof( GanttChart ), typeof( NonWorkingHoursRenderingCanvas ),
			   new UIPropertyMetadata(null));

		/// <summary>
        /// GanttChart: Reference to the Gantt Chart
		/// </summary>
		public GanttChart GanttChart
		{
			get { return (GanttChart) GetValue( GanttChartProperty ); }
            set { SetValue(GanttChartProperty, value); }
		}

		/// <summary>
        /// Cached Schedule
		/// </summary>
		public static readonly DependencyProperty ScheduleProperty = DependencyProperty.Register("Schedule",
			   typeof( WorkTimeSchedule ), typeof( NonWorkingHoursRenderingCanvas ),
			   new UIPropertyMetadata(null, LookChangedCallback ));

		/// <summary>
        /// Cached Schedule
		/// </summary>
		public WorkTimeSchedule Schedule
		{
			get { return (WorkTimeSchedule) GetValue( ScheduleProperty ); }
            set { SetValue(ScheduleProperty, value); }
		}

		bool _tasksDontStartAndEndInNonWorkingTime;
		/// <summary>
        /// Determines if thre should be no rectangles where
        /// a task would be starting or ending.
        /// </summary>
		public bool TasksDontStartAndEndInNonWorkingTime
		{
			get { return _tasksDontStartAndEndInNonWorkingTime; }
			set { _tasksDontStartAndEndInNonWorkingTime = value; }
		}

		/// <summary>
		/// Only Schedule uses this callback, so changing StartTime, EndTime, RectBrush or
		/// GanttChart does not redraw by itself.
		/// </summary>
		static void LookChangedCallback( DependencyObject sender, DependencyPropertyChangedEventArgs args )
		{
			NonWorkingHoursRenderingCanvas nonWorkingHoursRenderingCanvas = sender as NonWorkingHoursRenderingCanvas;
			nonWorkingHoursRenderingCanvas.UpdateUI();
		}

		#endregion

		#region Non-Working Days/Hours

		private void AddNonWorkingRects( DateTime startTime, DateTime endTime, Brush brush, Brush stroke, double radiusX, double radiusY, double height, VerticalAlignment vAlignment, WorkTimeSchedule schedule )
		{
			// if we have no height (which means the child has no parent) we will skip the rendering
			if( height == 0 )
				return;

			List< DateTime > times = new List< DateTime >();
			// The returned flag says whether startTime is working time; the list begins with
			// startTime, followed by a break start when it is working and a break end when not.
			bool isStartTimeWorking = TimeComputingUtils.GetTimeBreaks( startTime, endTime, schedule, ref times );
            // Only startTime in the list with the start in a break means no working time was
            // found, so endTime closes a break that spans the whole range.
            if (!isStartTimeWorking && times.Count == 1)
                times.Add(endTime);

			if( times.Count > 1 )
			{
				int currIndex = 0;
				// When the range opens in working time, entry 0 is startTime itself and entry 1
				// opens the first break, so pairing starts from entry 1.
				if( isStartTimeWorking )
					currIndex = 1;
				for( ; currIndex < times.Count - 1; currIndex++ )
				{
					Rectangle rect = new Rectangle();
					rect.Fill = brush;
                    rect.Stroke = stroke;
					rect.RadiusX = radiusX;
					rect.RadiusY = radiusY;
					rect.HorizontalAlignment = HorizontalAlignment.Left;
					// Two pixels are taken off the height to match the top and bottom margins of
					// one pixel each.
					rect.Height = height - 2;
					rect.VerticalAlignment = vAlignment;
					rect.Margin = new Thickness( 0, 1, 0, 1 );

                    // With the flag off, a null schedule is passed, so positions are computed
                    // without the schedule.
                    WorkTimeSchedule sch = TasksDontStartAndEndInNonWorkingTime ? schedule : null;
					// Pixel offset is units from startTime times the unit width, e.g. 3 units at
					// width 20 gives x = 60.
					double start = TimeComputingUtils.ConvertToUnitsOfBaseScaleType( GanttChart.BaseTimeScaleType, startTime, times[ currIndex ], sch ) * GanttChart.BaseTimeUnitWidth;
					double end = TimeComputingUtils.ConvertToUnitsOfBaseScaleType( GanttChart.BaseTimeScaleType, startTime, times[ currIndex + 1 ], sch ) * GanttChart.BaseTimeUnitWidth;

					bool hasBeenMerged = false;
					if( Children.Count > 0 )
					{
						Rectangle rect2 = Children[ Children.Count - 1 ] as Rectangle;
						// The right edge comes from Margin.Left plus Width, yet new rectangles are
						// placed with Canvas.SetLeft and keep a zero left margin.
						double end2 = rect2.Margin.Left + rect2.Width;
						// Edges are compared after rounding to whole pixels so that touching
						// breaks (such as a night followed by a weekend) become one rectangle.
						if( Math.Round(start, 0) == Math.Round(end2, 0)) 
						{
							rect2.Width += end - start;
							hasBeenMerged = true;
						}
					}

					if( !hasBeenMerged )
					{
						Canvas.SetLeft( rect, start );
						rect.Width = end - start;
						Children.Add( rect );
					}
					// Together with the loop's own increment this advances by two, since times
					// holds start/end pairs: [0,1] then [2,3].
					currIndex++;
				}
			}
		}

        #endregion
    }
}
