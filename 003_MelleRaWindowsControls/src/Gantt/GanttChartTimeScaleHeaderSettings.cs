/*
 * Holds the time scale header options for a gantt and pushes them onto a GanttBase when BoundGantt
 * is set. Setting BoundGantt unhooks the earlier gantt's Zoomed and CanAllowBTUW handlers, then
 * validates the options and copies the selected headers onto the new gantt. It also derives the
 * minimum, maximum and default base time unit widths from the header widths, and hooks zoom
 * handling that keeps at most MaximumTimeScaleHeadersCount viewable headers. Dispose detaches by
 * clearing BoundGantt. The selection lives in the checked list source exposed by HeadersList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt
{
    public class GanttChartTimeScaleHeaderSettings : IDisposable
    {
        /// <summary>
        /// All header definitions that can be chosen.
        /// </summary>
        private TimeScaleHeaderDefinitions _hdrs;
        /// <summary>
        /// Holds which of the headers are selected; SelectedHeaders reads from it.
        /// </summary>
        private CheckedListBoxSourceList<TimeScaleHeaderDefinition> _chckdLstItmsSrc;
        /// <summary>
        /// The gantt that receives the settings and whose events are handled here.
        /// </summary>
        private GanttBase _boundGantt;

        public GanttChartTimeScaleHeaderSettings(TimeScaleHeaderDefinitions headers)
            : this(headers, null)
        {
        }

        /// <summary>
        /// DefaultBottomHeaderWidth of -1 means the width is chosen from the base time scale type
        /// in GetDefaultBottomHeaderWidth; ResizeToFit starts false.
        /// </summary>
        public GanttChartTimeScaleHeaderSettings(TimeScaleHeaderDefinitions headers, List<TimeScaleHeaderDefinition> selHeaders)
        {
            AutoHidingTimeScaleHeaders = true;
            MaximumTimeScaleHeadersCount = 2;
            DefaultBottomHeaderWidth = -1;
            BottomHeaderMaxWidth = 35;
            TopHeaderMinWidth = 40;
            _chckdLstItmsSrc = new CheckedListBoxSourceList<TimeScaleHeaderDefinition>(headers, selHeaders);
            TimeScaleHeaders = headers;
        }

        /// <summary>
        /// Goes through the BoundGantt setter so the gantt's event handlers are removed.
        /// </summary>
        public void Dispose()
        {
            BoundGantt = null;
        }

        bool _autoHideHdrs;
        public bool AutoHidingTimeScaleHeaders
        {
            get { return _autoHideHdrs; }
            set { _autoHideHdrs = value; }
        }

        int _maxHdrsCnt;
        /// <summary>
        /// Limit on viewable headers kept by UpdateHeadersOnZoom; must be at least 1 when a gantt
        /// is bound.
        /// </summary>
        public int MaximumTimeScaleHeadersCount
        {
            get { return _maxHdrsCnt; }
            set { _maxHdrsCnt = value; }
        }

        double _botWd;
        /// <summary>
        /// Width limit for one unit of the last selected header, between 10 and 200 when a gantt is
        /// bound; it sets the maximum base time unit width.
        /// </summary>
        public double BottomHeaderMaxWidth
        {
            get { return _botWd; }
            set { _botWd = value; }
        }

        double _topWd;
        /// <summary>
        /// Width wanted for one unit of the first selected header, between 10 and 400 when a gantt
        /// is bound; it sets the minimum base time unit width.
        /// </summary>
        public double TopHeaderMinWidth
        {
            get { return _topWd; }
            set { _topWd = value; }
        }

        double _defBotWd;
        /// <summary>
        /// Width for one unit of the last selected header, from -1 to 100; -1 picks a width from
        /// the base time scale type.
        /// </summary>
        public double DefaultBottomHeaderWidth
        {
            get { return _defBotWd; }
            set { _defBotWd = value; }
        }

        bool _szToFit;
        public bool ResizeToFit
        {
            get { return _szToFit; }
            set { _szToFit = value; }
        }

        public TimeScaleHeaderDefinitions TimeScaleHeaders
        {
            get
            {
                return _hdrs;
            }
            set
            {
                _hdrs = value;
            }
        }

        /// <summary>
        /// The width calculations read the first item as the top header and the last as the bottom
        /// one.
        /// </summary>
        public List<TimeScaleHeaderDefinition> SelectedHeaders
        {
            get { return _chckdLstItmsSrc.SelectedItems; }
        }

        /// <summary>
        /// The clone shares the same TimeScaleHeaders object, gets a new selection source built
        /// from the current selection, and is not bound to any gantt.
        /// </summary>
        public GanttChartTimeScaleHeaderSettings Clone()
        {
            GanttChartTimeScaleHeaderSettings clone = new GanttChartTimeScaleHeaderSettings(TimeScaleHeaders, SelectedHeaders);
            clone.AutoHidingTimeScaleHeaders = AutoHidingTimeScaleHeaders;
            clone.BottomHeaderMaxWidth = BottomHeaderMaxWidth;
            clone.DefaultBottomHeaderWidth = DefaultBottomHeaderWidth;
            clone.MaximumTimeScaleHeadersCount = MaximumTimeScaleHeadersCount;
            clone.TopHeaderMinWidth = TopHeaderMinWidth;
            clone.ResizeToFit = ResizeToFit;
            return clone;
        }

        /// <summary>
        /// Compares by value: every option, the header collections with !=, and the selections as
        /// sets (same count, and each left item found in the right list, order ignored).
        /// </summary>
        public static bool operator ==(GanttChartTimeScaleHeaderSettings left, GanttChartTimeScaleHeaderSettings right)
        {
            // Cast to object so the null checks do not call this operator again.
            object o1 = left, o2 = right;
            if (o1 == null && o2 == null) return true;
            if (o1 == null || o2 == null) return false;
            if (left.AutoHidingTimeScaleHeaders != right.AutoHidingTimeScaleHeaders) return false;
            if (left.BottomHeaderMaxWidth != right.BottomHeaderMaxWidth) return false;
            if (left.DefaultBottomHeaderWidth != right.DefaultBottomHeaderWidth) return false;
            if (left.MaximumTimeScaleHeadersCount != right.MaximumTimeScaleHeadersCount) return false;
            if (left.TopHeaderMinWidth != right.TopHeaderMinWidth) return false;
            if (left.ResizeToFit != right.ResizeToFit) return false;
            if (left.TimeScaleHeaders != right.TimeScaleHeaders) return false;
            if (left.SelectedHeaders.Count != right.SelectedHeaders.Count) return false;
            foreach (TimeScaleHeaderDefinition hdr in left.SelectedHeaders)
            {
                if (right.SelectedHeaders.IndexOf(hdr) == -1) return false;
            }
            return true;
        }

        public static bool operator !=(GanttChartTimeScaleHeaderSettings left, GanttChartTimeScaleHeaderSettings right)
        {
            return !(left == right);
        }

        [System.Xml.Serialization.XmlIgnore]
        public CheckedListBoxSourceList<TimeScaleHeaderDefinition> HeadersList { get { return _chckdLstItmsSrc; } }

        [System.Xml.Serialization.XmlIgnore]
        public GanttBase BoundGantt
        {
            get
            {
                return _boundGantt;
            }
            set
            {
                // A new gantt is hooked only after the old one is unhooked, so one settings object
                // never handles events from two gantts.
                if (BoundGantt != value)
                {
                    if (BoundGantt != null) ClearGanttBinding(BoundGantt);
                    _boundGantt = value;
                    if (BoundGantt != null) ApplySettingsOnGantt();
                }
            }
        }

        /// <summary>
        /// Throws before changing the gantt if an option is out of range, TimeScaleHeaders is null
        /// or nothing is selected.
        /// </summary>
        private void ApplySettingsOnGantt()
        {
            GanttBase gantt = BoundGantt;
            if (MaximumTimeScaleHeadersCount < 1) throw new Exception("MaximumTimeScaleHeadersCount cannot be less than 2.");
            if (BottomHeaderMaxWidth < 10 || BottomHeaderMaxWidth > 200) throw new Exception("BottomHeaderMaxWidth cannot be less than 10 or greater than 200.");
            if (TopHeaderMinWidth < 10 || TopHeaderMinWidth > 400) throw new Exception("TopHeaderMinWidth cannot be less than 10 or greater than 400.");
            if (DefaultBottomHeaderWidth < -1 || DefaultBottomHeaderWidth > 100) throw new Exception("DefaultBottomHeaderWidth cannot be less than -1 or greater than 100.");
            if (TimeScaleHeaders == null) throw new Exception("TimeScaleHeaders in GanttChartTimeScaleHeaderSettings cannot be null when BoundGantt property is set.");
            if (SelectedHeaders.Count == 0) throw new Exception("There are no selected TimeScaleHeaders to apply on the gantt in the call to ApplySettingsOnGantt.");

            // The gantt changes below run inside one update session when no session is already
            // open, so queued refreshes run once at the end.
            using (DelayUpdates du = new DelayUpdates())
            {
                ApplyTimeScaleHeaderSettings();
                // The minimum must be set first because GetPreferredMaximumBaseTimeUnitWidth
                // raises the maximum to the gantt's current minimum.
                gantt.BaseTimeUnitWidthMinimum = GetPreferredMinimumBaseTimeUnitWidth();
                gantt.BaseTimeUnitWidthMaximum = GetPreferredMaximumBaseTimeUnitWidth();
                double wd = GetDefaultBaseTimeUnitWidth();
                // The default width is clamped into the range just set.
                if (wd < gantt.BaseTimeUnitWidthMinimum) wd = gantt.BaseTimeUnitWidthMinimum;
                if (wd > gantt.BaseTimeUnitWidthMaximum) wd = gantt.BaseTimeUnitWidthMaximum;
                gantt.BaseTimeUnitWidth = wd;
                // When the chart part does not exist yet, ResizeToFit is applied once the template
                // is applied.
                if (gantt.GanttChart != null) gantt.GanttChart.ResizeToFit = ResizeToFit;
                else gantt.TemplateApplied += (o,a)=>gantt.GanttChart.ResizeToFit = ResizeToFit;
                if (AutoHidingTimeScaleHeaders)
                {
                    gantt.Zoomed += new ZoomedEventHandler(gantt_Zoomed);
                }
                // ClearGanttBinding removes both handlers; removing the Zoomed handler when it was
                // never added has no effect.
                gantt.CanAllowBTUW += new CanAllowUserSettingBTUWEventHandler(gantt_CanAllowBTUW);
                // Trims the headers once for the current zoom.
                UpdateHeadersOnZoom(gantt);
            }
        }

        /// <summary>
        /// Vetoes a new base time unit width when the first selected header is not on the gantt and
        /// would be too narrow to show. Example: if GetCurrentTimeUnitsForBaseType returns 7 and
        /// the new width is 3, the header spans 21, and the change is allowed only if
        /// MinTimeUnitWidthForHeaderVisibility is 21 or less.
        /// </summary>
        void gantt_CanAllowBTUW(object sender, CanAllowBTUWEventArgs args)
        {
            double wd = args.NewBTUW;
            List<TimeScaleHeaderDefinition> selHeaders = SelectedHeaders;
            if (this._boundGantt.TimeScaleHeaders.IndexOf(selHeaders.First()) != -1) return;            
            double tu = _boundGantt.GetCurrentTimeUnitsForBaseType(selHeaders.First());
            double totTu = tu * wd;
            args.Allow = totTu >= _boundGantt.MinTimeUnitWidthForHeaderVisibility;
        }

        /// <summary>
        /// Replaces the gantt's headers with the selection; InsertInOrder decides their order on
        /// the gantt.
        /// </summary>
        public void ApplyTimeScaleHeaderSettings()
        {
            GanttBase gantt = BoundGantt;
            gantt.TimeScaleHeaders.Clear();
            foreach (TimeScaleHeaderDefinition hdr in SelectedHeaders)
            {
                gantt.TimeScaleHeaders.InsertInOrder(hdr);
            }
        }

        private void ClearGanttBinding(GanttBase gantt)
        {
            gantt.Zoomed -= new ZoomedEventHandler(gantt_Zoomed);
            gantt.CanAllowBTUW -= new CanAllowUserSettingBTUWEventHandler(gantt_CanAllowBTUW);
        }

        void gantt_Zoomed(object sender, ZoomedEventArgs args)
        {
            GanttBase gantt = sender as GanttBase;
            UpdateHeadersOnZoom(gantt);
        }

        /// <summary>
        /// Walks the selection from last to first, making sure each header is on the gantt, and
        /// counts those viewable at the current base scale; once the limit is counted, the earlier
        /// headers are removed. Example: 4 selected, limit 2, last one not viewable: the last three
        /// stay and only the first is removed. Nothing changes when the selection is within the
        /// limit.
        /// </summary>
        private void UpdateHeadersOnZoom(GanttBase gantt)
        {
            List<TimeScaleHeaderDefinition> selHeaders = SelectedHeaders;
            if (selHeaders.Count == 0) return;
            TimeScaleHeaderDefinition biggestHdr = selHeaders.Last();
            if (biggestHdr == null || selHeaders.Count <= MaximumTimeScaleHeadersCount) return;            
            int cnt = 0;
            for (int i = selHeaders.Count - 1; i >= 0; i--)
            {                
                if (cnt < MaximumTimeScaleHeadersCount)
                {
                    if (gantt.TimeScaleHeaders.IndexOf(selHeaders[i]) == -1) gantt.TimeScaleHeaders.InsertInOrder(selHeaders[i]);
                    if (gantt.IsHeaderViewable(selHeaders[i], gantt.BaseTimeScaleType)) cnt++;
                } else
                {
                    gantt.TimeScaleHeaders.Remove(selHeaders[i]);
                }
            }
        }

        /// <summary>
        /// Converts TopHeaderMinWidth from the first header's unit to the base unit. Example: base
        /// Days, first header Months, 40 gives 40 / 30, about 1.33.
        /// </summary>
        private double GetPreferredMinimumBaseTimeUnitWidth()
        {
            List<TimeScaleHeaderDefinition> selHeaders = SelectedHeaders;
            if (selHeaders.Count == 0) return 20;
            TimeScaleType tp = selHeaders.Last().BaseTimeScaleType;
            tp = GanttBase.AdjustBaseScaleType(tp);
            TimeScaleType tp2 = selHeaders.First().Type;
            return ConvertWidths(tp, tp2, TopHeaderMinWidth);
        }

        /// <summary>
        /// Converts BottomHeaderMaxWidth from the last header's unit to the base unit. Example:
        /// base Days, last header Weeks, 35 gives 5; it is never less than the gantt's current
        /// minimum.
        /// </summary>
        private double GetPreferredMaximumBaseTimeUnitWidth()
        {
            List<TimeScaleHeaderDefinition> selHeaders = SelectedHeaders;
            if (selHeaders.Count == 0) return 40;
            TimeScaleType tp = selHeaders.Last().BaseTimeScaleType;
            tp = GanttBase.AdjustBaseScaleType(tp);
            TimeScaleType tp2 = selHeaders.Last().Type;
            double wd = ConvertWidths(tp, tp2, BottomHeaderMaxWidth);
            if (wd < _boundGantt.BaseTimeUnitWidthMinimum) wd = _boundGantt.BaseTimeUnitWidthMinimum;
            return wd;
        }

        /// <summary>
        /// Same conversion as the maximum, applied to the default bottom header width.
        /// </summary>
        private double GetDefaultBaseTimeUnitWidth()
        {
            List<TimeScaleHeaderDefinition> selHeaders = SelectedHeaders;
            if (selHeaders.Count == 0) return GetDefaultBottomHeaderWidth();
            TimeScaleType tp = selHeaders.Last().BaseTimeScaleType;
            tp = GanttBase.AdjustBaseScaleType(tp);
            TimeScaleType tp2 = selHeaders.Last().Type;
            return ConvertWidths(tp, tp2, GetDefaultBottomHeaderWidth());
        }

        /// <summary>
        /// For -1 the width comes from the last header's BaseTimeScaleType, as given and without
        /// AdjustBaseScaleType: 25 for minutes, hours, days and unknown types, 65 for weeks, 50 for
        /// months, 100 for years.
        /// </summary>
        private double GetDefaultBottomHeaderWidth()
        {
            if (DefaultBottomHeaderWidth == -1)
            {
                TimeScaleType tp = TimeScaleType.Days;
                if (SelectedHeaders.Count > 0) tp = SelectedHeaders.Last().BaseTimeScaleType;
                switch (tp)
                {
                    case TimeScaleType.Minutes:
                        return 25;
                    case TimeScaleType.Hours:
                        return 25;
                    case TimeScaleType.Days:
                        return 25;
                    case TimeScaleType.Weeks:
                        return 65;
                    case TimeScaleType.Months:
                        return 50;
                    case TimeScaleType.Years:
                        return 100;
                    default:
                        return 25;
                }                
            }
            return DefaultBottomHeaderWidth;
        }

        /// <summary>
        /// Turns a width per unit of type into a width per unit of baseType by dividing by how many
        /// base units fit in one unit, with fixed lengths: 365-day year, 30-day month, 7-day week.
        /// Example: base Hours, type Days, 48 gives 2.
        /// </summary>
        private double ConvertWidths(TimeScaleType baseType, TimeScaleType type, double width)
        {
            if (baseType == type) return width;
            switch (baseType)
            {
                case TimeScaleType.Minutes:
                    // 525600, 43200 and 10080 are minutes in 365 days, 30 days and 7 days; any
                    // other type here is treated as hours.
                    if (type == TimeScaleType.Years) return width / 525600;
                    else if (type == TimeScaleType.Months) return width / 43200;
                    else if (type == TimeScaleType.Weeks) return width / 10080;
                    else if (type == TimeScaleType.Days) return width / (24 * 60);
                    else return width / 60;
                case TimeScaleType.Hours:
                    // 8760 is hours in 365 days; any other type here is treated as days.
                    if (type == TimeScaleType.Years) return width / 8760;
                    else if (type == TimeScaleType.Months) return width / (30 * 24);
                    else if (type == TimeScaleType.Weeks) return width / (24 * 7);
                    else return width / 24;
                case TimeScaleType.Days:
                    if (type == TimeScaleType.Years) return width / 365;
                    else if (type == TimeScaleType.Months) return width / 30;
                    else return width / 7;
                // Base types of Weeks or larger return the width unchanged.
                default:
                    return width;
            }
        }
    }
}
