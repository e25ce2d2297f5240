using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace MelleRa.Windows.Controls.Gantt.View
{
	/// <summary>
	/// This class implements gantt chart background.
	/// </summary>
	public class GanttChartBackground : ScalePanelRendererBase
	{
		/// <summary>
		/// Identifies the workTimeSchedule dependency property.
		/// </summary>
		public static readonly DependencyProperty WorkTimeScheduleProperty =
			DependencyProperty.Register("WorkTimeSchedule", typeof(WorkTimeSchedule),
			typeof(GanttChartBackground), new PropertyMetadata(null));
		/// <summary>
		/// Gets or sets WorkTimeSchedule, which defines work times used for 
		/// determining non-working portion of gantt chart.
		/// </summary>
		public WorkTimeSchedule WorkTimeSchedule
		{
			get { return (WorkTimeSchedule)GetValue(WorkTimeScheduleProperty); }
			set { SetValue(WorkTimeScheduleProperty, value); }
		}
		/// <summary>
		/// Identifies the <c>WorkingTimeBackground</c> dependency property.
		/// </summary>
		public static readonly DependencyProperty WorkingTimeBackgroundProperty =
			DependencyProperty.Register("WorkingTimeBackground", typeof(Brush),
			typeof(GanttChartBackground), new PropertyMetadata(null));
		/// <summary>
		/// Gets or set the background brush rendering for working time.
		/// </summary>
		public Brush WorkingTimeBackground
		{
			get { return (Brush)GetValue(WorkingTimeBackgroundProperty); }
			set { SetValue(WorkingTimeBackgroundProperty, value); }
		}
		/// <summary>
		/// Identifies the <c>NonWorkingTimeBackground</c> dependency property.
		/// </summary>
		public static readonly DependencyProperty NonWorkingTimeBackgroundProperty =
			DependencyProperty.Register("NonWorkingTimeBackground", typeof(Brush),
			typeof(GanttChartBackground), new PropertyMetadata(null));
		/// <summary>
		/// Gets or sets the background brush for non-working time.
		/// </summary>
		public Brush NonWorkingTimeBackground
		{
			get { return (Brush)GetValue(NonWorkingTimeBackgroundProperty); }
			set { SetValue(NonWorkingTimeBackgroundProperty, value); }
		}

		public GanttChartBackground()
		{
			DefaultStyleKey = typeof(GanttChartBackground);
		}

		/// <summary>
		/// Marking the wheel event handled stops it from bubbling to parent controls.
		/// </summary>
		protected override void OnMouseWheel(MouseWheelEventArgs e)
		{
			e.Handled = true;
		}
	}
}
