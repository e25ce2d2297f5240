/*
 * Turns SpecialLineInfos into TimeUnits whose Width is the distance in pixels from ViewStartTime
 * to each line's LineDateTime. Each unit's Tag keeps its SpecialLineInfo. The units are rebuilt
 * when the collection is replaced, when its contents change, when WorkTimeSchedule changes, and
 * whenever UpdateTimeUnits is called from elsewhere. BaseTimeScaleType decides how the distance is
 * measured. Minutes, hours, days and weeks use elapsed time, while months and years use calendar
 * differences in year and month numbers.
 */
using System;
using System.Windows;
using System.Collections.ObjectModel;
using MelleRa.Windows.Controls.Gantt.Utils;
using System.Collections.Specialized;
using System.Windows.Input;

namespace MelleRa.Windows.Controls.Gantt.View
{
    public class SpecialLines : ScaleRendererBase
    {
        public SpecialLines()
        {
            DefaultStyleKey = typeof(SpecialLines);
            Unloaded += SpecialLines_Unloaded;
        }

        public ObservableCollection<SpecialLineInfo> SpecialLineInfos
        {
            get { return (ObservableCollection<SpecialLineInfo>)GetValue(SpecialLineInfosProperty); }
            set { SetValue(SpecialLineInfosProperty, value); }
        }
        public static readonly DependencyProperty SpecialLineInfosProperty =
            DependencyProperty.Register("SpecialLineInfos", typeof(ObservableCollection<SpecialLineInfo>), typeof(SpecialLines), new PropertyMetadata(null, new PropertyChangedCallback(SpecialLineInfosChanged)));

        static void SpecialLineInfosChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((SpecialLines)sender).UpdateSpecialLinesInfo(args);
        }

        private void UpdateSpecialLinesInfo(DependencyPropertyChangedEventArgs args)
        {
            // Unsubscribing the old collection before subscribing the new one keeps edits to a
            // replaced collection from rebuilding this control.
            if (args.OldValue != null)
            {
                ObservableCollection<SpecialLineInfo> spLines = args.OldValue as ObservableCollection<SpecialLineInfo>;
                spLines.CollectionChanged -= new NotifyCollectionChangedEventHandler(spLines_CollectionChanged);
            }
            if (args.NewValue != null)
            {
                ObservableCollection<SpecialLineInfo> spLines = args.NewValue as ObservableCollection<SpecialLineInfo>;
                spLines.CollectionChanged += new NotifyCollectionChangedEventHandler(spLines_CollectionChanged);
            }
            UpdateTimeUnits();
        }
        /// <summary>
        /// Detaches from the collection assigned at unload time, so its changes no longer drive
        /// rebuilds of this control.
        /// </summary>
        void SpecialLines_Unloaded(object sender, RoutedEventArgs e)
        {
            if (SpecialLineInfos != null)
            {
                SpecialLineInfos.CollectionChanged -= new NotifyCollectionChangedEventHandler(spLines_CollectionChanged);
            }
        }
        void spLines_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateTimeUnits();
        }

        protected override WorkTimeSchedule GetWorkTimeSchedule()
        {
            return WorkTimeSchedule;
        }
        public WorkTimeSchedule WorkTimeSchedule
        {
            get { return (WorkTimeSchedule)GetValue(WorkTimeScheduleProperty); }
            set { SetValue(WorkTimeScheduleProperty, value); }
        }

        public static readonly DependencyProperty WorkTimeScheduleProperty =
            DependencyProperty.Register("WorkTimeSchedule", typeof(WorkTimeSchedule), typeof(SpecialLines), new PropertyMetadata(null, new PropertyChangedCallback(WorkTimeScheduleChangedCallback)));

        static void WorkTimeScheduleChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((SpecialLines)sender).UpdateTimeUnits();
        }

        public override void UpdateTimeUnits()
        {
            // The existing collection is emptied first, so an early return for an empty or
            // inverted view leaves no lines. When the view is valid, a new collection replaces it
            // at the end.
            if (TimeUnits != null)
                TimeUnits.Clear();

            if (ViewEndTime <= ViewStartTime)
                return;

            TimeUnits timeUnits = new TimeUnits();

            if (SpecialLineInfos != null)
            {
                foreach (SpecialLineInfo spLineInfo in SpecialLineInfos)
                {
                    TimeSpan ts = spLineInfo.LineDateTime - ViewStartTime;
                    // Lines before ViewStartTime are skipped. No upper bound is checked, so lines
                    // after ViewEndTime get widths past the view.
                    if (ts < TimeSpan.Zero) continue;
                    TimeUnit endTimeUnit = new TimeUnit();
                    endTimeUnit.Tag = spLineInfo;
                    // A BaseTimeScaleType with no case here leaves the new unit's Width unchanged,
                    // and the unit is still added.
                    switch (this.BaseTimeScaleType)
                    {
                        case TimeScaleType.Minutes:
                            endTimeUnit.Type = TimeScaleType.Minutes;
                            endTimeUnit.Width = TimeComputingUtils.ConvertToUnitsOfBaseType(this.BaseTimeScaleType, TimeScaleType.Minutes, ts.TotalMinutes) * this.BaseTimeUnitWidth;
                            break;
                        case TimeScaleType.Hours:
                            endTimeUnit.Type = TimeScaleType.Hours;
                            endTimeUnit.Width = TimeComputingUtils.ConvertToUnitsOfBaseType(this.BaseTimeScaleType, TimeScaleType.Hours, ts.TotalHours) * this.BaseTimeUnitWidth;
                            break;
                        case TimeScaleType.Days:
                            endTimeUnit.Type = TimeScaleType.Days;
                            endTimeUnit.Tag = spLineInfo;
                            endTimeUnit.Width = TimeComputingUtils.ConvertToUnitsOfBaseType(this.BaseTimeScaleType, TimeScaleType.Days, ts.TotalDays) * this.BaseTimeUnitWidth;
                            break;
                        case TimeScaleType.Weeks:
                            endTimeUnit.Type = TimeScaleType.Weeks;
                            endTimeUnit.Tag = spLineInfo;
                            endTimeUnit.Width = TimeComputingUtils.ConvertToUnitsOfBaseType(this.BaseTimeScaleType, TimeScaleType.Weeks, (int)(ts.TotalDays / 7d)) * this.BaseTimeUnitWidth;
                            break;
                        case TimeScaleType.Months:
                            endTimeUnit.Type = TimeScaleType.Months;
                            endTimeUnit.Tag = spLineInfo;
                            // Only Year and Month take part, so day and time are ignored. A line
                            // later in the same month as ViewStartTime gets width zero. A line in
                            // February after a November view start gets 12 + (2 - 11) = 3 months.
                            int diffInMonths = (spLineInfo.LineDateTime.Year - ViewStartTime.Year) * 12;
                            int temp = spLineInfo.LineDateTime.Month - ViewStartTime.Month;
                            // A zero or negative month difference is added as well. For March to
                            // March of the next year this gives 12 + 0 = 12.
                            diffInMonths += temp;

                            // The month count is already in units of the base scale, as is the
                            // year count below.
                            endTimeUnit.Width = diffInMonths * this.BaseTimeUnitWidth;

                            break;
                        case TimeScaleType.Years:
                            endTimeUnit.Type = TimeScaleType.Years;
                            endTimeUnit.Tag = spLineInfo;
                            // Only the year numbers are subtracted, so every line in the same
                            // calendar year as ViewStartTime has width zero.
                            endTimeUnit.Width = (spLineInfo.LineDateTime.Year - ViewStartTime.Year) * this.BaseTimeUnitWidth;
                            break;

                    }
                    timeUnits.Add(endTimeUnit);
                }
            }
            // TimeUnits is replaced only after every line has been processed.
            this.TimeUnits = timeUnits;
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Ctrl+Left is marked handled before the base handler runs.
            if (e.Key == Key.Left && Keyboard.Modifiers == ModifierKeys.Control)
            {
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }
    }
}
