/*
 * Computes the header cells (TimeUnits) of one time scale row across the visible range. Changes to
 * HeaderInfo, the base unit width, the base scale type or the view times all call
 * OnUpdatedScaleTimes, which hands the control to DelayUpdateUtil.TryDelayedUpdate; both
 * IUIUpdateable members end in UpdateTimeUnits once a GanttBase ancestor exists. UpdateTimeUnits
 * walks the range in steps suited to HeaderInfo.Type, and AddTimeUnit turns each step into a
 * whole-pixel width, carrying fractions forward and stopping once the chart's view width is
 * filled. The finished list replaces TimeUnits in one assignment.
 */
using System;
using System.Linq;
using System.Windows.Controls;

using MelleRa.Windows.Controls.Gantt.Utils;
using System.Windows;

namespace MelleRa.Windows.Controls.Gantt.View
{
	/// <summary>
	/// This class is the base class for renderers that compute the time units of a header
	/// for the visible time range of the gantt chart.
	/// </summary>
	public abstract class ScaleRendererBase : ItemsControl, IUIUpdateable
	{
	    private GanttBase _gc = null;
		
		/// <summary>
		/// Gets WorkTimeSchedule from WorkTimeSchedule parent.
		/// </summary>
		protected abstract WorkTimeSchedule GetWorkTimeSchedule();

		/// <summary>
		/// Gets a reference to the gantt for the control.
		/// </summary>
		public GanttBase GC
		{
			// Looked up lazily and cached once found; while no ancestor exists the search repeats
			// on each read, and a found ancestor is kept afterwards.
			get
			{
				if (_gc == null)
					_gc = this.FindAncestor<GanttBase>();
				return _gc;
			}
		}

		public ScaleRendererBase()
		{
			// Starts as an empty list so the first rebuild's Clear has something to act on.
			TimeUnits = new TimeUnits();
		}

		/// <summary>
		/// Identifies the headerInfo dependency property.
		/// </summary>
		public static readonly DependencyProperty HeaderInfoProperty =
			DependencyProperty.Register("HeaderInfo", typeof(TimeScaleHeaderDefinition),
			typeof(ScaleRendererBase), new PropertyMetadata(null, HeaderInfoChanged));
		/// <summary>
		/// Gets or sets a TimeScaleHeaderDefinition.
		/// </summary>
		public TimeScaleHeaderDefinition HeaderInfo
		{
			get { return (TimeScaleHeaderDefinition)this.GetValue(HeaderInfoProperty); }
			set { SetValue(HeaderInfoProperty, value); }
		}

		/// <summary>
		/// Identifies the BaseTimeUnitWidth dependency property.
		/// </summary>
		public static readonly DependencyProperty BaseTimeUnitWidthProperty =
			DependencyProperty.Register("BaseTimeUnitWidth", typeof(double),
			typeof(ScaleRendererBase), new PropertyMetadata(25.0, TimeRangeChangedCallback));
		/// <summary>
		/// Gets or sets BaseTimeUnitWidth used for displaying time units.
		/// </summary>
		public double BaseTimeUnitWidth
		{
			get { return (double)GetValue(BaseTimeUnitWidthProperty); }
			set { SetValue(BaseTimeUnitWidthProperty, value); }
		}

		/// <summary>
		/// Identifies the BaseTimeScaleType dependency property.
		/// </summary>
		public static readonly DependencyProperty BaseTimeScaleTypeProperty =
			DependencyProperty.Register("BaseTimeScaleType", typeof(TimeScaleType),
			typeof(ScaleRendererBase), new PropertyMetadata(TimeScaleType.Days, TimeRangeChangedCallback));
		/// <summary>
		/// Gets or sets BaseTimeScaleType used to calculate the number of time units 
		/// horizontally displayed in the gantt chart.
		/// </summary>
		public TimeScaleType BaseTimeScaleType
		{
			get { return (TimeScaleType)GetValue(BaseTimeScaleTypeProperty); }
			set { SetValue(BaseTimeScaleTypeProperty, value); }
		}

		/// <summary>
		/// Identifies the ViewStartTime dependency property.
		/// </summary>
		public static readonly DependencyProperty ViewStartTimeProperty =
			DependencyProperty.Register("ViewStartTime", typeof(DateTime), typeof(ScaleRendererBase),
			new PropertyMetadata(DateTime.UtcNow, TimeRangeChangedCallback));
		/// <summary>
		/// Gets or sets the start time used for displaying time units.
		/// </summary>
		public DateTime ViewStartTime
		{
			get { return (DateTime)GetValue(ViewStartTimeProperty); }
			set { SetValue(ViewStartTimeProperty, value); }
		}

		/// <summary>
		/// Identifies the ViewEndTime dependency property.
		/// </summary>
		public static readonly DependencyProperty ViewEndTimeProperty =
			DependencyProperty.Register("ViewEndTime", typeof(DateTime), typeof(ScaleRendererBase),
			new PropertyMetadata(DateTime.UtcNow, TimeRangeChangedCallback));
		/// <summary>
		/// Gets or sets the end time used for displaying time units.
		/// </summary>
		public DateTime ViewEndTime
		{
			get { return (DateTime)GetValue(ViewEndTimeProperty); }
			set { SetValue(ViewEndTimeProperty, value); }
		}

		/// <summary>
		/// The subclass hook runs first, so anything it changes is in place before the rebuild is
		/// requested.
		/// </summary>
		private static void HeaderInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ScaleRendererBase)d).OnHeaderInfoChanged();
			((ScaleRendererBase)d).OnUpdatedScaleTimes();
		}

		protected virtual void OnHeaderInfoChanged()
		{
		}

		/// <summary>
		/// Shared by the base width, base scale type and both view time properties.
		/// </summary>
		private static void TimeRangeChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ScaleRendererBase)d).OnUpdatedScaleTimes();
		}

		/// <summary>
		/// Identifies the <c>TimeUnits</c> dependency property.
		/// </summary>
		public static readonly DependencyProperty TimeUnitsProperty =
			DependencyProperty.Register("TimeUnits", typeof(TimeUnits),
			typeof(ScaleRendererBase), new PropertyMetadata(null));
		/// <summary>
		/// Gets TimeUnits corresponding with units in HeaderInfo. This property is computed
		/// from HeaderInfo and the view time range.
		/// </summary>
		public TimeUnits TimeUnits
		{
			get { return (TimeUnits)GetValue(TimeUnitsProperty); }
			set { SetValue(TimeUnitsProperty, value); }
		}


		protected virtual void OnUpdatedScaleTimes()
		{
			// A null tag is passed; PartialUpdate ignores its tag anyway.
			DelayUpdateUtil.TryDelayedUpdate(this, null);
		}

		/// <summary>
		/// The tag is ignored and a full rebuild is done.
		/// </summary>
		void IUIUpdateable.PartialUpdate(object tag)
		{
			((IUIUpdateable)this).TotalUpdate();
		}

		void IUIUpdateable.TotalUpdate()
		{
			// Nothing is rebuilt without a GanttBase ancestor, because AddTimeUnit reads its
			// minimum header width and view width.
			if (GC != null)
				UpdateTimeUnits();
		}

		/// <summary>
		/// Subclasses returning false skip all text and tooltip work, leaving both null on every
		/// cell.
		/// </summary>
		protected virtual bool RequireTimeUnitText
		{
			get { return true; }
		}

		/// <summary>
		/// The result is stamped UTC whatever Kind src had; 10:47:30 becomes 10:00:00.
		/// </summary>
		protected DateTime FloorToHour(DateTime src)
		{
			return new DateTime(src.Year, src.Month, src.Day, src.Hour, 0, 0, DateTimeKind.Utc);
		}

		/// <summary>
		/// Drops seconds and fractions and stamps UTC; 10:47:30.5 becomes 10:47:00.
		/// </summary>
		protected DateTime FloorToMinute(DateTime src)
		{
			return new DateTime(src.Year, src.Month, src.Day, src.Hour, src.Minute, 0, DateTimeKind.Utc);
		}

		/// <summary>
		/// This method recomputes the TimeUnits collection from the currently defined 
		/// HeadeInfo, BaseTimeUnitWidth, ViewStartTime and ViewEndTime.
		/// </summary>
		public virtual void UpdateTimeUnits()
		{
			// The old list is emptied in place before the checks, so after the early return below
			// anything bound to it shows no cells rather than stale ones.
			if(TimeUnits != null)
				TimeUnits.Clear();

		    // An empty or inverted range, or no header definition, leaves TimeUnits empty.
		    if (ViewEndTime <= ViewStartTime || HeaderInfo == null)
		        return;
			
			TimeSpan timeRange = TimeSpan.Zero;
			TimeUnits timeUnits = new TimeUnits();
			double cumWidth = 0;

			switch (HeaderInfo.Type)
			{
				case TimeScaleType.Custom:
					timeRange = ViewEndTime - ViewStartTime;
					// A Custom header requires the hint, whose EquivalentType picks the measuring
					// unit.
					if (HeaderInfo.CustomTimeScaleTypeHint == null)
						throw new Exception("CustomTimeScaleTypeHint is not set in a TimeScaleHeaderDefinition of type TimeScaleType.Custom.");
					TimeScaleType customType = HeaderInfo.CustomTimeScaleTypeHint.EquivalentType;

					Visibility = Visibility.Visible;
					double residue = 0;
					cumWidth = 0;

					DateTime workingTime = ViewStartTime;
					ProvideCustomTimeIntervalsEventArgs e = new ProvideCustomTimeIntervalsEventArgs(ViewStartTime, ViewEndTime);
					// The handler fills TimeIntervals with boundary times; with none supplied,
					// ViewEndTime is added, and ViewStartTime is always put first, so every list
					// starts at the view start.
					HeaderInfo.OnProvideTimeUnits(e);
					if (e.TimeIntervals.Count == 0)
						e.TimeIntervals.Add(ViewEndTime);
					
					e.TimeIntervals.Insert(0, workingTime);

					for (int i = 0; i < e.TimeIntervals.Count; i++)
					{
						DateTime from = e.TimeIntervals[i];
						// Below Hours, boundaries are floored to the minute before spans are
						// measured.
						DateTime osfrom = customType < TimeScaleType.Hours ? FloorToMinute(from) : from;

						// The last boundary runs to ViewEndTime.
						DateTime through = i < e.TimeIntervals.Count - 1 ? e.TimeIntervals[i + 1] : ViewEndTime;
						TimeSpan ts = (customType < TimeScaleType.Hours ? FloorToMinute(through) : through) - osfrom;

						// Boundaries must be ascending; a negative span aborts the whole rebuild
						// with an exception.
						if (ts < TimeSpan.Zero)
							throw new Exception("Custom time interval entries are out of order.");

						// Types above Hours are clamped, so spans are measured in hours, or in
						// minutes below Hours, and AddTimeUnit converts them to base units.
						if (customType > TimeScaleType.Hours)
							customType = TimeScaleType.Hours;

						// For example, 09:00 to 11:30 measured in Hours gives 2.5 units.
						double units = customType >= TimeScaleType.Hours ? ts.TotalHours : ts.TotalMinutes;
						bool added = AddTimeUnit(osfrom, units, customType, timeUnits, customType, osfrom.Day.ToString(), osfrom.ToString("d") + " " + osfrom.ToString("htt"),
							ref cumWidth, ref residue);

						TimeUnit lu = timeUnits.Last();
						// Hints above Days mark the newest cell as working time, overriding the
						// schedule-based value.
						if (HeaderInfo.CustomTimeScaleTypeHint.EquivalentType > TimeScaleType.Days)
							lu.IsWorkingTime = true;

						if (!added)
						{
							break;
						}
					}
					break;

				case TimeScaleType.Minutes:
					timeRange = ViewEndTime - ViewStartTime;

					Visibility = Visibility.Visible;
					residue = 0;
					cumWidth = 0;

					// One cell per whole minute; the int cast drops a trailing partial minute, so
					// 90.5 minutes give 90 cells, each starting at ViewStartTime plus i minutes.
					for (int i = 0; i < (int)timeRange.TotalMinutes; i++)
					{
						DateTime time = ViewStartTime + TimeSpan.FromMinutes(i);
						if (!AddTimeUnit(time, 1.0, TimeScaleType.Minutes, timeUnits, TimeScaleType.Minutes, time.ToString("mm"),
							time.ToString("d") + " " + time.ToString("htt"), ref cumWidth, ref residue))
						{
							break;
						}
					}
					break;

				case TimeScaleType.Hours:
					Visibility = Visibility.Visible;
					residue = 0;
					cumWidth = 0;
					
					// The first cell starts at ViewStartTime and later ones on whole hours; a
					// ViewEndTime exactly on an hour still starts a cell of its own.
					for (DateTime time = ViewStartTime; time <= ViewEndTime; time = FloorToHour(time) + TimeSpan.FromHours(1))
				    {
						double units = 1.0;
						// A start at 10:20 makes the first cell 1 - 20/60 = 0.667 hours; seconds
						// are ignored.
						if (time.Minute > 0)
							units = 1.0 - time.Minute / 60.0;

						if (!AddTimeUnit(time, units, TimeScaleType.Hours, timeUnits, TimeScaleType.Hours, time.ToString("HH"),
							time.ToString("d") + " " + time.ToString("htt"), ref cumWidth, ref residue))
				        {
				            break;
				        }
				    }
				    break;
				
				case TimeScaleType.Days:
					Visibility = Visibility.Visible;
					residue = 0;
					cumWidth = 0;

					// Same pattern by day: the first cell starts at ViewStartTime, later ones at
					// midnight.
					for (DateTime time = ViewStartTime; time <= ViewEndTime; time = time.Date.AddDays(1))
				    {
				        double units = 1.0;
				        // A start at 06:00 gives 1 - 360/1440 = 0.75 of a day.
				        if (time.Date < time)
				            units = 1.0 - (time - time.Date).TotalMinutes / 1440.0;

				        if (!AddTimeUnit(time, units, TimeScaleType.Days, timeUnits, TimeScaleType.Days, time.Day.ToString(), time.ToString("d"), ref cumWidth, ref residue))
				        {
				            break;
				        }
				    }
				    break;

				case TimeScaleType.Weeks:
					timeRange = ViewEndTime - ViewStartTime;
					double remaining = timeRange.TotalDays;
					DateTime startDt = ViewStartTime;

					Visibility = Visibility.Visible;
					cumWidth = 0;
					residue = 0;
                    
					while (remaining > 0)
					{
						// fill is the days left in the week from startDt; startDt is then shifted
						// by fill - 7 days, which sets the date used as this cell's label and
						// forTime.
						double fill = TimeComputingUtils.GetRemainingDaysInWeek(startDt);
						startDt = startDt.AddDays(fill - 7);
						// The cell is capped by what remains of the range; fill 3 with 10 days
						// left gives a 3-day cell and 7 remaining.
						fill = fill > remaining ? remaining : fill;

						if (!AddTimeUnit(startDt, fill, TimeScaleType.Days, timeUnits, TimeScaleType.Weeks, startDt.ToString("MMMM dd, yyyy"),
							startDt.ToString("d") + " - " + startDt.AddDays(7).AddDays(-1).ToString("d"), ref cumWidth, ref residue))
						{
							break;
						}

						remaining -= fill;
						// Each later cell starts seven days after the shifted start.
						startDt = startDt.AddDays(7);
					}
					break;

				case TimeScaleType.Months:
					timeRange = ViewEndTime - ViewStartTime;
					remaining = timeRange.TotalDays;
					startDt = ViewStartTime;

					Visibility = Visibility.Visible;
					cumWidth = 0;
					residue = 0;

					while (remaining > 0)
					{
						// Each cell spans the rest of startDt's month, capped by the remaining
						// range and measured in days; the tooltip always shows the whole month,
						// even for a partial cell.
						double fill = TimeComputingUtils.GetRemainingDaysInMonth(startDt);
						fill = fill > remaining ? remaining : fill;

						DateTime startOfMonth = new DateTime(startDt.Year, startDt.Month, 1, 0, 0, 0, DateTimeKind.Utc);
						if (!AddTimeUnit(startDt, fill, TimeScaleType.Days, timeUnits, TimeScaleType.Months, startDt.ToString("Y"),
							startOfMonth.ToString("d") + " - " + startOfMonth.AddMonths(1).AddDays(-1).ToString("d"), ref cumWidth, ref residue))
						{
							break;
						}

						remaining -= fill;
						// Later cells begin at the start of the following month.
						startDt = TimeComputingUtils.GetStartOfNextMonth(startDt);
					}
					break;

				case TimeScaleType.Years:
					timeRange = ViewEndTime - ViewStartTime;
					remaining = timeRange.TotalDays;
					startDt = ViewStartTime;

					Visibility = Visibility.Visible;
					cumWidth = 0;
					residue = 0;

					while (remaining > 0)
					{
						// Same pattern by year: partial first and last cells, with a tooltip
						// showing the full year.
						double fill = TimeComputingUtils.GetRemainingDaysInYear(startDt);
						fill = fill > remaining ? remaining : fill;

						DateTime startOfYear = new DateTime(startDt.Year, 1, 1, 0, 0, 0, DateTimeKind.Utc);
						if (!AddTimeUnit(startDt, fill, TimeScaleType.Days, timeUnits, TimeScaleType.Years, startDt.ToString("yyyy"),
							startOfYear.ToString("d") + " - " + startOfYear.AddYears(1).AddDays(-1).ToString("d"), ref cumWidth, ref residue))
						{
							break;
						}

						remaining -= fill;
						startDt = TimeComputingUtils.GetStartOfNextYear(startDt);
					}
					break;
			}

			// Assigned once at the end, so the property changes once per rebuild with a complete
			// list.
			TimeUnits = timeUnits;
		}

		/// <summary>
		/// Appends one cell and returns whether more cells fit; false means the header was
		/// collapsed or the view width is reached.
		/// </summary>
		private bool AddTimeUnit(DateTime forTime, double unitWidth, TimeScaleType unitType, TimeUnits timeUnits,
			TimeScaleType scaleType, string defTextString, string defTTString, ref double cumWidth, ref double residue)
		{
			string textString = null;
			string toolTipString = null;
			string textFormat = null;
		
			if(RequireTimeUnitText)
			{
				// Custom text from the handler wins; a null Text from it falls through to the
				// format or default text, and a null tooltip falls back to defTTString.
				if (HeaderInfo.IsProvideCustomHeaderTextHandlerSet)
				{
					ProvideCustomHeaderTextEventArgs e = new ProvideCustomHeaderTextEventArgs(forTime);
					HeaderInfo.OnProvideCustomHeaderText(e);

					textString = e.Text;
					toolTipString = e.TooltipText;
				}

				if (textString == null)
				{
					if (string.IsNullOrEmpty(HeaderInfo.TextFormat))
						textString = defTextString;
					else
					{
						// A format containing '|' is kept on the cell as TextFormat with a
						// single-space Text instead of being applied here.
						if(HeaderInfo.TextFormat.Contains("|"))
						{
							textFormat = HeaderInfo.TextFormat;
							textString = " ";
						}
						else
						{
							// An invalid format throws inside ToString; the exception is swallowed
							// and Text stays null.
							try
							{
								textString = forTime.ToString(HeaderInfo.TextFormat);
							}
							catch
							{
								// Do nothing.
							}
						}
					}
				}
				if (toolTipString == null)
					toolTipString = defTTString;
			}

			// The step is converted from unitType to the header's base type and scaled to pixels;
			// with a factor of 1, 0.75 units at 25 px give 18.75 px.
			double adjustedWidth = TimeComputingUtils.ConvertToUnitsOfBaseType(HeaderInfo.BaseTimeScaleType, unitType, unitWidth) * BaseTimeUnitWidth;
			// Checked only when one cell exists: if it and the next are both below the minimum
			// width, the whole header collapses and nothing more is added.
			if (timeUnits.Count == 1)
			{
				if (timeUnits[0].Width < GC.MinTimeUnitWidthForHeaderVisibility && adjustedWidth < GC.MinTimeUnitWidthForHeaderVisibility)
				{
					Visibility = Visibility.Collapsed;
					return false;
				}
			}

			// Width is floored with the running residue, so fractional pixels move into the next
			// cell.
			timeUnits.Add(new TimeUnit()
			{
				Text = textString,
				TextFormat = textFormat,
				ToolTipText = toolTipString,
				Type = scaleType,
				Width = FloorWidth(adjustedWidth, ref residue),
				IsWorkingTime = TimeComputingUtils.IsWorkingTime(forTime, scaleType, GetWorkTimeSchedule()),
				Tag = forTime
			});

			TimeUnit lastUnit = timeUnits.Last();
			// A single cell is never wider than the view.
			if (lastUnit.Width > (GC.GanttChart.ViewWidth))
				lastUnit.Width = GC.GanttChart.ViewWidth;

			cumWidth += lastUnit.Width;
			// The cell crossing the view width is trimmed to what still fits and the walk ends;
			// with a 500 px view, 480 px already used and a 30 px cell, over is 10 and the cell
			// becomes 20 px.
			if (cumWidth >= GC.GanttChart.ViewWidth)
			{
				double over = cumWidth - GC.GanttChart.ViewWidth;
				double underlap = lastUnit.Width - over;
				if (underlap > 0)
				{
					lastUnit.Width = underlap;
				}
				return false;
			}
		    return true;
		}

		/// <summary>
		/// Keeps cells whole-pixel without drift: 18.75 three times gives 18, 19, 19 (residue 0.75,
		/// 0.5, 0.25), 56 px against 56.25.
		/// </summary>
		protected double FloorWidth(double width, ref double residue)
		{
			width = width + residue;
			double floor = Math.Floor(width);
			residue = width - floor;
			return floor;
		}
	}
}
