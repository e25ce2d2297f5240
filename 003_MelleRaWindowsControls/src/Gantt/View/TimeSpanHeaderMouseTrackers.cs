/*
 * Turns a mouse drag on the time span headers into chart panning or zooming. A subclass's
 * StartDragging records the starting X position relative to the chart and sets IsDragging, which
 * captures the mouse on the headers; MouseMovedTo then pans or zooms while the drag lasts. Setting
 * IsDragging to false releases capture and calls OnDoneDragging, where both trackers refresh the
 * chart's computed start time. A static flag records drag state across all trackers.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using MelleRa.Windows.Controls.Gantt.Utils;
using System.Windows.Media.Media3D;

namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// The trackers does not inherit from a common interface because it does not work
    /// in Silverlight to call IMouseTracker members, neither by exposing the tracker as a tracker
    /// or as an IMouseTracker object.
    /// </summary>
    internal abstract class TimeSpanHeaderMouseTracker
    {
        TimeSpanHeaders _headers;

        public TimeSpanHeaderMouseTracker(TimeSpanHeaders headers)
        {
            _headers = headers;
        }

        protected TimeSpanHeaders Headers
        {
            get { return _headers; }
        }

        /// <summary>
        /// X position relative to the chart: the last move for the scroll tracker, the drag start
        /// for the zoom tracker.
        /// </summary>
        double xLatestPos = 0;

        protected double LatestPos
        {
            get { return xLatestPos; }
            set { xLatestPos = value; }
        }

        bool _isDragging = false;

        public bool IsDragging
        {
            get { return _isDragging; }
            set
            {
                // Acting only on a real change means capture and OnDoneDragging happen once per
                // transition, not on repeated sets of the same value.
                if (_isDragging != value)
                {
                    _isDragging = value;
                    // Static, so shared by all tracker instances; it reflects whichever tracker
                    // changed state last.
                    IsDraggingGlobal = value;


                    if (_isDragging)
                    {
                        // Mouse captures seems to disable right-click context menu on the chart?
                        bool cm = _headers.CaptureMouse();
                    }
                    else
                    {
                        _headers.ReleaseMouseCapture();
                        OnDoneDragging();
                    }
                }
            }
        }

        protected abstract void OnDoneDragging();

        static bool _isDraggingGlobal;

        public static bool IsDraggingGlobal
        {
            get { return _isDraggingGlobal; }
            private set { _isDraggingGlobal = value; }
        }
    }

    internal class TimeSpanHeaderScrollTracker : TimeSpanHeaderMouseTracker
    {
        public TimeSpanHeaderScrollTracker(TimeSpanHeaders headers)
            : base(headers)
        {

        }

        public bool StartDragging(MouseButtonEventArgs args, bool leftButtonDown)
        {
            LatestPos = args.GetPosition(Headers.GanttChart).X;
            IsDragging = true;
            Headers.GanttChart.StartPanning();

            return true;
        }

        public void MouseMovedTo(MouseEventArgs args)
        {
            if (IsDragging)
            {
                double pos = args.GetPosition(Headers.GanttChart).X;
                // The delta is taken from the previous move, so scrolling is incremental: moving
                // from 100 to 90 scrolls by +10 and LatestPos becomes 90.
                double dX = LatestPos - pos;
                LatestPos = pos;

                Headers.GanttChart.ScrollBy(dX);
            }
        }

        protected override void OnDoneDragging()
        {
            Headers.GanttChart.RefreshComputedStartTime();
        }
    }

    internal class TimeSpanHeaderZoomTracker : TimeSpanHeaderMouseTracker
    {
        public TimeSpanHeaderZoomTracker(TimeSpanHeaders headers)
            : base(headers)
        {

        }

        private double StartBTUW { get; set; }

        public bool StartDragging(MouseButtonEventArgs args, bool leftButtonDown)
        {
            LatestPos = args.GetPosition(Headers.GanttChart).X;
            // Width at drag start, the base for every width computed during this drag.
            StartBTUW = Headers.GanttBase.BaseTimeUnitWidth;
            IsDragging = true;

            return true;
        }

        public void MouseMovedTo(MouseEventArgs args)
        {
            if (IsDragging)
            {
                double pos = args.GetPosition(Headers.GanttChart).X;
                // LatestPos is not updated here, so the delta is the total distance from the drag
                // start rather than from the last move.
                double dX = LatestPos - pos;

                // One width unit per 5 pixels: start width 20 and a drag 50 pixels right give dX
                // -50 and a new width of 30, which is handed to ValidateAndSetBaseTimeUnitWidth.
                double newBTUW = StartBTUW - dX / 5;

                Headers.GanttBase.ValidateAndSetBaseTimeUnitWidth(newBTUW);
            }
        }

        protected override void OnDoneDragging()
        {
            Headers.GanttChart.RefreshComputedStartTime();
        }
    }
}
