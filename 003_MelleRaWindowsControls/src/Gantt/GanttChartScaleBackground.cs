/*
 * Draws the background strip for one header level of the chart's time scale. When HeaderInfo is
 * set, UpdateTimeUnits first reuses the TimeUnits that TimeSpanHeader stored in
 * HeaderInfo.TimeUnitsCache for the same view range. It falls back to the base computation only
 * when that cache has nothing for the range. Each time unit is shown in a GanttTimeUnitBackground
 * container created for this control. Changes to the scale times are passed to DelayUpdateUtil
 * instead of being rebuilt at once.
 */
using System.Windows;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.View;

namespace MelleRa.Windows.Controls.Gantt
{
    public class GanttChartScaleBackground : ScaleRendererBase
    {
        private GanttChart _ganttChart;
        public GanttChart GanttChart
        {
            get
            {
                // The ancestor is looked up on first access and kept for later calls; a null
                // result is not stored, so the lookup repeats until a GanttChart is found.
                if (_ganttChart == null)
                {
                    _ganttChart = this.FindAncestor<GanttChart>();
                }
                return _ganttChart;
            }
        }

        public GanttChartScaleBackground()
        {
            DefaultStyleKey = typeof(GanttChartScaleBackground);
        }

        protected override WorkTimeSchedule GetWorkTimeSchedule()
        {
            return WorkTimeSchedule;
        }

        protected override bool RequireTimeUnitText { get { return false; } }

        public int Level
        {
            get { return (int)GetValue(LevelProperty); }
            set { SetValue(LevelProperty, value); }
        }
        /// <summary>
        /// Stays at -1 until a HeaderInfo is assigned and OnHeaderInfoChanged sets it from the
        /// header definition index.
        /// </summary>
        public static readonly DependencyProperty LevelProperty =
                    DependencyProperty.Register("Level", typeof(int), typeof(GanttChartScaleBackground), new PropertyMetadata(-1));

        public WorkTimeSchedule WorkTimeSchedule
        {
            get { return (WorkTimeSchedule)GetValue(WorkTimeScheduleProperty); }
            set { SetValue(WorkTimeScheduleProperty, value); }
        }

        public static readonly DependencyProperty WorkTimeScheduleProperty =
            DependencyProperty.Register("WorkTimeSchedule", typeof(WorkTimeSchedule), typeof(GanttChartScaleBackground), new PropertyMetadata(null, new PropertyChangedCallback(CalendarChangedCallback)));

        static void CalendarChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((GanttChartScaleBackground)sender).UpdateTimeUnits();
        }

        protected override void OnHeaderInfoChanged()
        {
            // Level is set before the base handler runs; a null HeaderInfo leaves the previous
            // Level as it was.
            if (HeaderInfo != null)
                Level = BottomTwoHeaderDefinitions.GetIndex(HeaderInfo);
            base.OnHeaderInfoChanged();
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new GanttTimeUnitBackground(this);
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items that already are a GanttTimeUnitBackground are shown directly; any other item
            // gets a new container from GetContainerForItemOverride.
            if (item is GanttTimeUnitBackground)
                return true;
            return false;
        }

        public override void UpdateTimeUnits()
        {
            // There are three outcomes. A cache hit is assigned and returns early. A cache miss
            // leaves TimeUnits untouched and lets the base recompute them. A missing HeaderInfo
            // clears TimeUnits before the base runs.
            if (HeaderInfo != null)
            {
                TimeUnits tus = HeaderInfo.TimeUnitsCache.GetTimeUnitsCacheForRange(ViewStartTime, ViewEndTime);
                if (tus != null)
                {
                    this.TimeUnits = tus;
                    return;
                }
            }
            else
                this.TimeUnits = null;
            base.UpdateTimeUnits();
        }

        protected override void OnUpdatedScaleTimes()
        {
            DelayUpdateUtil.TryDelayedUpdate(this, null, typeof(TimeSpanHeader));
        }
    }
}
