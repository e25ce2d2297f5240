/*
 * Shows custom date ranges as blocks behind the chart. UpdateTimeUnits merges the fixed ranges in
 * CustomChartBackgroundRanges.DiscreetCustomRanges with repeating ranges that an event supplies
 * for the current view. It keeps those that overlap the view and turns each into a
 * CustomRangeTimeUnit with a pixel width and left offset. The resulting list becomes the
 * ItemsSource, and each unit is hosted in a GanttCustomRangeBackground, which binds its Width and
 * Canvas.Left to the unit and keeps its height equal to this control's height. Replacing the
 * ranges object, or changing its fixed collection, rebuilds the list.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections.Specialized;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.View
{
    public class GanttChartCustomRangeBackground : GanttChartScaleBackground
    {
        public GanttChartCustomRangeBackground()
        {
            DefaultStyleKey = typeof(GanttChartCustomRangeBackground);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Rebuilds after the template is applied, in addition to the rebuilds triggered by
            // property and collection changes.
            UpdateTimeUnits();
        }

        public CustomRangesInfos CustomChartBackgroundRanges
        {
            get { return (CustomRangesInfos)GetValue(CustomChartBackgroundRangesProperty); }
            set { SetValue(CustomChartBackgroundRangesProperty, value); }
        }

        public static readonly DependencyProperty CustomChartBackgroundRangesProperty =
            DependencyProperty.Register("CustomChartBackgroundRanges", typeof(CustomRangesInfos), typeof(GanttChartCustomRangeBackground), new PropertyMetadata(null
                , new PropertyChangedCallback(CustomRangesChanged)));

        static void CustomRangesChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var gccr = (GanttChartCustomRangeBackground)sender;
            // The collection handler moves from the old object to the new one, so edits to a
            // replaced ranges object no longer trigger rebuilds here.
            if (args.OldValue != null)
                gccr.CustomRangeUnset(args.OldValue as CustomRangesInfos);

            if (args.NewValue != null)
                gccr.CustomRangeSet(args.NewValue as CustomRangesInfos);
            gccr.UpdateTimeUnits();
        }

        void CustomRangeUnset(CustomRangesInfos customRangesInfo)
        {
            customRangesInfo.DiscreetCustomRanges.CollectionChanged -= DiscreetCustomRanges_CollectionChanged;
        }

        void CustomRangeSet(CustomRangesInfos customRangesInfo)
        {
            customRangesInfo.DiscreetCustomRanges.CollectionChanged += DiscreetCustomRanges_CollectionChanged;
        }

        void DiscreetCustomRanges_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateTimeUnits();
        }

        public override void UpdateTimeUnits()
        {
            // Cleared first, so an empty or inverted view, or a missing ranges object, leaves no
            // blocks shown after the early return.
            ItemsSource = null;

            if(ViewEndTime <= ViewStartTime || CustomChartBackgroundRanges == null)
                return;

            List<CustomRangeTimeUnit> unavTimeUnits = new List<CustomRangeTimeUnit>();
            // Fixed ranges are copied into a new list, so the event-supplied ranges can be
            // appended without changing the bound collection.
            var rangeInfos = new List<CustomRangeInfo>();

            foreach(var ri in CustomChartBackgroundRanges.DiscreetCustomRanges)
            {
                var cr = ri;
                rangeInfos.Add(cr);
            }

            var eArgs = new CustomRangeInformationEventArgs(ViewStartTime, ViewEndTime);
            // Handlers receive the current view start and end and fill eArgs.CustomRanges; those
            // ranges are added after the fixed ones.
            CustomChartBackgroundRanges.RaiseProvideRepeatingCustomRanges(eArgs);
            foreach(var cr in eArgs.CustomRanges)
            {
                var crr = cr;
                rangeInfos.Add(crr);
            }

            foreach(var cr in rangeInfos)
            {
                // Take a view of 08:00 to 12:00 as an example. A range from 06:00 to 09:00 is kept
                // by the end test. A range from 06:00 to 08:00 is dropped, because its end must be
                // strictly after the view start.
                var rangeInfo = cr;
                // A range is kept if its start or end falls inside the view, or if it covers the whole view.
                if((rangeInfo.StartTime >= ViewStartTime && rangeInfo.StartTime < ViewEndTime) || (rangeInfo.EndTime > ViewStartTime && rangeInfo.EndTime <= ViewEndTime)
                    || (rangeInfo.StartTime < ViewStartTime && rangeInfo.EndTime > ViewEndTime))
                {
                    var ts = rangeInfo.EndTime - rangeInfo.StartTime;
                    var sType = TimeScaleType.Hours;

                    // The duration in hours is converted to base-scale units and multiplied by the
                    // unit width. If the conversion gives 3 units and BaseTimeUnitWidth is 20, the
                    // block is 60 pixels wide.
                    var baseRange = TimeComputingUtils.ConvertToUnitsOfBaseType(BaseTimeScaleType, sType, ts.TotalHours) * BaseTimeUnitWidth;
                    // The offset is measured from the view start, so a range that starts before
                    // the view gets a negative position and begins left of the visible area.
                    ts = rangeInfo.StartTime - ViewStartTime;
                    var basePos = TimeComputingUtils.ConvertToUnitsOfBaseType(BaseTimeScaleType, sType, ts.TotalHours) * BaseTimeUnitWidth;
                    unavTimeUnits.Add(new CustomRangeTimeUnit(baseRange, basePos, rangeInfo));
                }
            }

            ItemsSource = unavTimeUnits;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new GanttCustomRangeBackground(this);
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            if (item is GanttCustomRangeBackground)
                return true;
            return false;
        }
    }

    public class GanttCustomRangeBackground : ContentControl, ICanClearBindings
    {
        private GanttChartCustomRangeBackground _parent;

        /// <summary>
        /// The container binds to its item through DataContext: Width to the item's Width, and
        /// Canvas.Left to its CanvasLeft.
        /// </summary>
        public GanttCustomRangeBackground(GanttChartCustomRangeBackground parent)
        {
            _parent = parent;
            
            Binding bindWidth = new Binding("Width");

            this.SetBinding(Control.WidthProperty, bindWidth);
            
            Binding left = new Binding("CanvasLeft");
            this.SetBinding(Canvas.LeftProperty, left);

            // Height follows the parent's ActualHeight through SizeChanged; the handler is removed
            // again on Unloaded or in ClearBindings.
            parent.SizeChanged += new SizeChangedEventHandler(parent_SizeChanged);
            this.Unloaded += new RoutedEventHandler(GanttCustomRangeBackground_Unloaded);
        }

        void GanttCustomRangeBackground_Unloaded(object sender, RoutedEventArgs e)
        {
            _parent.SizeChanged -= new SizeChangedEventHandler(parent_SizeChanged);
        }

        void parent_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateHeight();
        }

        private void UpdateHeight()
        {
            this.Height = _parent.ActualHeight;
        }
        
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ContentPresenter cp = this.GetChild<ContentPresenter>(false);
            cp.VerticalAlignment = VerticalAlignment.Stretch;
            // Expects DataContext to be a CustomRangeTimeUnit, whose ContentTemplate decides how
            // the block is drawn. The presenter is stretched so that the template fills the full
            // height.
            this.ContentTemplate = ((CustomRangeTimeUnit)this.DataContext).ContentTemplate;
            UpdateHeight();
        }

        /// <summary>
        /// Removes both bindings and detaches the parent's size handler, so the container stops
        /// tracking the parent.
        /// </summary>
        public void ClearBindings()
        {
            this.ClearValue(Canvas.LeftProperty);
            this.ClearValue(WidthProperty);
            _parent.SizeChanged -= parent_SizeChanged;
        }
    }
}
