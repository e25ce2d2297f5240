/*
 * Turns horizontal drag distances into an anchor time snapped to the base time scale. Each
 * ApplyXChange converts pixels to base time units, adds them to an unrounded intermediate anchor,
 * rounds that, and raises AnchorTimeChanged only when the rounded value differs from
 * CurAnchorTime.
 */
using System;
using System.Windows;
using MelleRa.Windows.Controls.Gantt.ValueConverters;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt
{
	class GanttChartPanningUtil
	{
		private DateTime IntermediateAnchorTime
		{
			get;
			set;
		}
		public DateTime CurAnchorTime
		{
			get;
			set;
		}
		private TimeScaleType BaseTimeScaleType
		{
			get;
			set;
		}
		private double BaseTimeUnitWidth
		{
			get;
			set;
		}

		public GanttChartPanningUtil(DateTime anchorTime, TimeScaleType baseScaleType, double baseTimeUnitWidth)
		{
			IntermediateAnchorTime = anchorTime;
			CurAnchorTime = anchorTime;
			BaseTimeScaleType = baseScaleType;
			BaseTimeUnitWidth = baseTimeUnitWidth;
		}

		public void ApplyXChange(double x)
		{
			TimeSpan amountTime = TimeComputingUtils.ConvertTimeUnitsToTimeSpan(BaseTimeScaleType, x / BaseTimeUnitWidth);

			// The running total stays unrounded, so many small moves below one unit still add up
			// and eventually shift the anchor.
			IntermediateAnchorTime += amountTime;
			DateTime rounded = AnchorTimeToStartTimeConverter.RoundAnchorTime(IntermediateAnchorTime, BaseTimeScaleType);
			
			if (rounded != CurAnchorTime)
			{
				CurAnchorTime = rounded;
				if (AnchorTimeChanged != null)
					AnchorTimeChanged(this, EventArgs.Empty);
			}
		}

		public event EventHandler AnchorTimeChanged;
	}
}
