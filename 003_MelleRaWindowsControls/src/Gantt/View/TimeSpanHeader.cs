/*
 * Renders one row of time-scale header cells, with its height following HeaderInfo.HeaderHeight.
 * Each rebuild clears and then refills HeaderInfo.TimeUnitsCache for the current view range.
 * GanttChartScaleBackground reads that cache, so the background can reuse the header's units for
 * the same range. Changes to WorkTimeSchedule or TextFormat trigger a rebuild. The item template
 * and header background are set up once the control has loaded.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Data;

namespace MelleRa.Windows.Controls.Gantt.View
{
    public class TimeSpanHeader : ScaleRendererBase
    {
        public TimeSpanHeader()
        {
            DefaultStyleKey = typeof(TimeSpanHeader);
            // RelativeSource Self makes the path resolve against this control's own HeaderInfo
            // rather than against its DataContext.
            Binding bindingHeaderHeight = new Binding("HeaderInfo.HeaderHeight");
            bindingHeaderHeight.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            this.SetBinding(TimeSpanHeader.HeightProperty, bindingHeaderHeight);
            this.Loaded += new RoutedEventHandler(TimeSpanHeader_Loaded);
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
            DependencyProperty.Register("WorkTimeSchedule", typeof(WorkTimeSchedule), typeof(TimeSpanHeader), new PropertyMetadata(null, new PropertyChangedCallback(WorkTimeScheduleChangedCallback)));

        static void WorkTimeScheduleChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((TimeSpanHeader)sender).UpdateTimeUnits();
        }

        public override void UpdateTimeUnits()
        {
            // The old entry is cleared first, so if the base produces no units, nothing stale
            // stays cached for this range.
            if (HeaderInfo != null)
                HeaderInfo.TimeUnitsCache.ClearTimeUnitsCacheForRange(ViewStartTime, ViewEndTime);

            base.UpdateTimeUnits();

            // Empty results are not cached, so a cache reader gets nothing for this range and
            // falls back to its own computation.
            if (HeaderInfo != null
                && TimeUnits != null && TimeUnits.Count > 0)
            {
                HeaderInfo.TimeUnitsCache.SetTimeUnitsCacheForRange(ViewStartTime, ViewEndTime, TimeUnits);
            }
        }

        void TimeSpanHeader_Loaded(object sender, RoutedEventArgs e)
        {
            SetupTemplates();
        }

        private void SetupTemplates()
        {
            // Also bound through RelativeSource Self, so GC is resolved on this control itself.
            Binding bindingBorderBrush = new Binding("GC.GanttChartHeaderBackground");
            bindingBorderBrush.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            SetBinding(TimeSpanHeader.HeaderBackgroundProperty, bindingBorderBrush);


            // The row's template comes from its TimeScaleHeaderDefinition DataContext. Without
            // one, or without a TimeUnitTemplate, the current ItemTemplate stays in place.
            var shd = this.DataContext as TimeScaleHeaderDefinition;
            if (shd != null && shd.TimeUnitTemplate != null)
                ItemTemplate = shd.TimeUnitTemplate;
        }
        public Brush HeaderBackground
        {
            get { return (Brush)GetValue(HeaderBackgroundProperty); }
            set { SetValue(HeaderBackgroundProperty, value); }
        }

        public string TextFormat
        {
            get { return (string)GetValue(TextFormatProperty); }
            set { SetValue(TextFormatProperty, value); }
        }

        public static readonly DependencyProperty HeaderBackgroundProperty =
            DependencyProperty.Register("HeaderBackground", typeof(Brush), typeof(TimeSpanHeader), new PropertyMetadata(null));


        /// <summary>
        /// Defaults to an empty string; any change rebuilds the units.
        /// </summary>
        public static readonly DependencyProperty TextFormatProperty =
                DependencyProperty.Register("TextFormat", typeof(string), typeof(TimeSpanHeader), new PropertyMetadata(string.Empty, new PropertyChangedCallback(TextFormatChangedCallback)));


        static void TextFormatChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ScaleRendererBase)d).UpdateTimeUnits();
        }
    }
}
