using System;
using System.Windows.Data;
using System.Windows;
using MelleRa.Windows.Controls.Gantt.View;

namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
	/// <summary>
	/// Converts the task item height to the vertical margins for the task item bar as approriate.  
	/// This converter is used when binding the Margin property on the Task item bar to the TaskItemHeight.
	/// </summary>
	class TaskItemHeightToResolvedBarMarginConverter : IValueConverter
	{
		private GanttTaskItemBar _bar;

		public TaskItemHeightToResolvedBarMarginConverter(GanttTaskItemBar bar)
		{
			_bar = bar;
		}

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			double taskItemHeight = (double)value;
			// The height the bar would have inside the standard margin on both sides.
			double taskBarHeight = _bar.Height - GanttTaskItemBar.MarginForBars*2;

			// When the item is taller than that height, the margins shrink so the item stays
			// centred. For example, a 30 bar with an item height of 26 gives margins of 2 each; a
			// negative result is possible when the item is taller than the bar.
			if(taskBarHeight < taskItemHeight)
			{
				double topBottomMargin = (_bar.Height - taskItemHeight) /2;
				return new Thickness(0, topBottomMargin, 0, topBottomMargin);
			}
			else
			{	
				return new Thickness(0, GanttTaskItemBar.MarginForBars, 0, GanttTaskItemBar.MarginForBars);				
			}			
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new System.NotImplementedException();
		}
	}
}
