/*
 * Drives edge auto-scrolling of the Gantt chart while the pointer is tracked. The constructor
 * captures the chart viewport as a rectangle in GanttBase coordinates. Each MouseMovedTo call
 * stops any running scroll and re-tests the pointer against the edge bands; a matching band starts
 * a 50 ms DispatcherTimer that scrolls by lines on each tick. At a horizontal end, with paging
 * enabled, a circular progress popup runs first, and its completion pages the chart left or right
 * and adjusts a net paging count. StopTracking halts scrolling; EndTracking also detaches from
 * ScrollChanged and clears the count.
 */
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Media;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Controls.Primitives;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    internal class AutoScrollTracker
    {
        private DispatcherTimer scrollTimer = new DispatcherTimer();
        private CircularProgressPopup circularProgress = new CircularProgressPopup();
        private ScrollViewer HorzScrollElement;

        /// <summary>
        /// Horizontal scroll since the last MouseMovedTo call, or since construction if there was
        /// none, because StartXScrollPos is refreshed on every mouse move.
        /// </summary>
        public double GetOffsetDueToHScroll()
        {
            return GanttChart.ScrollViewerElement.HorizontalOffset - StartXScrollPos;
        }
        /// <summary>
        /// Vertical scroll since construction, since only the constructor assigns StartYScrollPos
        /// within this class.
        /// </summary>
        public double GetOffsetDueToVScroll()
        {
            return GanttChart.VerticalScrollViewerElement.VerticalOffset - StartYScrollPos;
        }

        /// <summary>
        /// Corners of the chart viewport in GanttBase coordinates. Points given to MouseMovedTo are
        /// compared against them, so they must be in that same space.
        /// </summary>
        Point topLeft, bottomRight;
        Point mouseCurPos;
        GanttBase GanttBase;
        GanttTableBase GridTable;
        GanttChart GanttChart;
        public double StartXScrollPos;
        public double StartYScrollPos;

        /// <summary>
        /// Net page count: each PageRight adds one and each PageLeft subtracts one, so one page
        /// left followed by one page right leaves HasPaged false.
        /// </summary>
        int pagingCount;
        public bool HasPaged
        {
            get { return pagingCount != 0; }
        }
        public enum AutoScrollModes { None, Left, Right, Up, Bottom }
        AutoScrollModes asMode;
        /// <summary>
        /// Set only by the two-argument constructor. Otherwise it stays None, which selects the
        /// 10-unit bands and allows vertical scrolling.
        /// </summary>
        private AutoScrollModes ValidateScrollMode;
        EventHandler<EventArgs> onScroll;
        bool enablePagingOnAutoScroll;
        public bool EnablePagingOnAutoScroll
        {
            get { return enablePagingOnAutoScroll; }
            set { enablePagingOnAutoScroll = value; }
        }

        public Delegate AdjustPopupPosition ;
        /// <summary>
        /// The inverse of the GanttBase-to-chart transform maps the chart origin into GanttBase
        /// space. X comes from the chart and Y from the vertical scroll viewer, and the viewport
        /// sizes give the opposite corner.
        /// </summary>
        public AutoScrollTracker(GanttBase ganttBase)
        {
            asMode = AutoScrollModes.None;
            GanttBase = ganttBase;
            GanttChart = ganttBase.GanttChart;
            HorzScrollElement = GanttChart.ScrollViewerElement;
            GridTable = ganttBase.GetGanttTable() as GanttTableBase;
            StartXScrollPos = GanttChart.ScrollViewerElement.HorizontalOffset;
            StartYScrollPos = GanttChart.VerticalScrollViewerElement.VerticalOffset;

            Point ganttChartTable_TL_pt_X = GanttBase.TransformToVisual(GanttChart).Inverse.Transform(new Point(0, 0));
            Point ganttChartTable_TL_pt_Y = GanttBase.TransformToVisual(GanttChart.VerticalScrollViewerElement).Inverse.Transform(new Point(0, 0));
            topLeft = new Point(ganttChartTable_TL_pt_X.X, ganttChartTable_TL_pt_Y.Y);
            bottomRight = new Point(topLeft.X + HorzScrollElement.ViewportWidth, topLeft.Y + GanttChart.VerticalScrollViewerElement.ViewportHeight);
            GanttChart.ScrollViewerElement.ScrollChanged += ScrollViewerElement_ScrollChanged;
            pagingCount = 0;
            enablePagingOnAutoScroll = true;

            // The popup opens at the mouse pointer, shifted by half its own width and height.
            circularProgress.Placement = PlacementMode.MousePoint;
            circularProgress.HorizontalOffset += (circularProgress.Width / 2);
            circularProgress.VerticalOffset += (circularProgress.Height / 2);
        }

        /// <summary>
        /// Subscribed in the constructor and detached only by EndTracking, so OnScroll subscribers
        /// hear each horizontal scroll change until then.
        /// </summary>
        private void ScrollViewerElement_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // this is for finding out the scrollchange done via PageLeft or PageRight
            if (onScroll != null)
                onScroll(this, EventArgs.Empty);
        }

        public AutoScrollTracker(GanttBase ganttBase, AutoScrollModes validateScrollMode)
            : this(ganttBase)
        {
            ValidateScrollMode = validateScrollMode;
        }

        public event EventHandler<EventArgs> OnScroll
        {
            add
            {
                onScroll += value;
            }
            remove
            {
                onScroll -= value;
            }
        }

        public void MouseMovedTo(Point pt)
        {
            MouseMovedTo(pt, false);
        }
        /// <summary>
        /// Clearing first means a pointer that has left every edge band stops scrolling. Because
        /// asMode becomes None, re-entering a band always restarts the timer through the
        /// AutoScrollMode setter.
        /// </summary>
        public void MouseMovedTo(Point pt, bool canVerticallyScroll)
        {
            StartXScrollPos = GanttChart.ScrollViewerElement.HorizontalOffset;
            removeScrollTimers();
            mouseCurPos = pt;
            CheckForScroll(canVerticallyScroll);
        }

        /// <summary>
        /// Horizontal edges are tested before vertical ones, so a corner scrolls horizontally. With
        /// a Left or Right validate mode the bands are 25 units wide and vertical scrolling is
        /// never chosen; e.g. topLeft.X 100 and pointer X 120 gives Left, since 120 &lt;= 125.
        /// Otherwise the bands are 10 units wide, and Up or Bottom is chosen only when chart
        /// virtualization is off and the caller allows vertical scrolling.
        /// </summary>
        private void CheckForScroll(bool canVerticallyScroll)
        {
            if (ValidateScrollMode == AutoScrollModes.Left)
            {

                if ((mouseCurPos.X <= topLeft.X + 25))
                {
                    AutoScrollMode = AutoScrollModes.Left;
                }
                else if ((mouseCurPos.X >= bottomRight.X - 25))
                {
                    AutoScrollMode = AutoScrollModes.Right;
                }
            }
            else if (ValidateScrollMode == AutoScrollModes.Right)
            {
                if ((mouseCurPos.X <= topLeft.X + 25))
                {
                    AutoScrollMode = AutoScrollModes.Left;
                }
                else if ((mouseCurPos.X >= bottomRight.X - 25))
                {
                    AutoScrollMode = AutoScrollModes.Right;
                }
            }
            else
            {
                if ((mouseCurPos.X <= topLeft.X + 10))
                {
                    AutoScrollMode = AutoScrollModes.Left;
                }
                else if ((mouseCurPos.X >= bottomRight.X - 10))
                {
                    AutoScrollMode = AutoScrollModes.Right;
                }
                else if ((!GanttChart.UseChartVirtualization && canVerticallyScroll))
                {
                    if ((mouseCurPos.Y <= topLeft.Y + 10))
                    {
                        AutoScrollMode = AutoScrollModes.Up;
                    }
                    else if ((mouseCurPos.Y >= bottomRight.Y - 10))
                    {
                        AutoScrollMode = AutoScrollModes.Bottom;
                    }
                }
            }
        }

        private AutoScrollModes AutoScrollMode
        {
            get { return asMode; }
            // removeScrollTimers resets asMode to None and detaches ScrollTick. The new value is
            // therefore stored afterwards, and the handler is attached once per start rather than
            // stacking.
            set
            {
                if (asMode != value)
                {
                    removeScrollTimers();
                    if ((value != AutoScrollModes.None))
                    {
                        scrollTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
                        scrollTimer.Tick += ScrollTick;
                        scrollTimer.Start();
                    }
                    asMode = value;
                }
            }
        }

        private void ScrollTick(System.Object sender, EventArgs e)
        {
            switch (AutoScrollMode)
            {
                case AutoScrollModes.Left:
                    ScrollLeft();
                    break;
                case AutoScrollModes.Right:
                    ScrollRight();
                    break;
                case AutoScrollModes.Up:
                    // The vertical position is compared against 0 and 100. At or past 100 the grid
                    // is scrolled to 100 percent downward instead of by one step.
                    if (GridTable.GetVerticalScrollPosition() > 0)
                        GridTable.ScrollUp();
                    break;
                case AutoScrollModes.Bottom:
                    if (GridTable.GetVerticalScrollPosition() < 100)
                        GridTable.ScrollDown();
                    else
                        GridTable.ScrollToPercent(ScrollDirection.Down, 100);
                    break;
            }
        }

        /// <summary>
        /// At offset 0 a tick starts the paging popup if none is running and paging is enabled; if
        /// paging is disabled nothing happens. While the popup runs, ticks fall through to LineLeft
        /// instead of restarting it.
        /// </summary>
        private void ScrollLeft()
        {
            if (GanttChart.ScrollViewerElement.HorizontalOffset == 0)
            {
                if ((GanttChart.ScrollViewerElement.HorizontalOffset == 0 && !circularProgress.IsProgressing))
                {
                    if (enablePagingOnAutoScroll)
                    {
                        circularProgress.StartProgressing();
                        circularProgress.ProgressCompleted += pageLeft_ProgressCompleted;
                    }
                }
                else
                    GanttChart.ScrollContentPresenter.LineLeft();
            }
            else
                GanttChart.ScrollContentPresenter.LineLeft();
        }

        /// <summary>
        /// Detaching first keeps one completion from paging twice. The count goes down because the
        /// chart pages left.
        /// </summary>
        void pageLeft_ProgressCompleted(object sender, EventArgs e)
        {
            circularProgress.ProgressCompleted -= pageLeft_ProgressCompleted;
            pagingCount--;
            GanttChart.PageLeft();
        }

        /// <summary>
        /// Mirror of ScrollLeft for the right end, where the offset equals ScrollableWidth.
        /// Elsewhere, or while the popup is running, each tick scrolls one line right.
        /// </summary>
        private void ScrollRight()
        {
            if ((GanttChart.ScrollViewerElement.HorizontalOffset == GanttChart.ScrollViewerElement.ScrollableWidth && !circularProgress.IsProgressing))
            {
                if (enablePagingOnAutoScroll)
                {
                    circularProgress.StartProgressing();
                    circularProgress.ProgressCompleted += pageRight_ProgressCompleted;
                }
            }
            else
            {
                GanttChart.ScrollContentPresenter.LineRight();
            }
        }

        void pageRight_ProgressCompleted(object sender, EventArgs e)
        {
            circularProgress.ProgressCompleted -= pageRight_ProgressCompleted;
            pagingCount++;
            GanttChart.PageRight();
        }

        /// <summary>
        /// Both page handlers are detached before cancelling, so a cancelled popup never pages the
        /// chart. Resetting asMode lets the next mode change pass the setter's inequality check.
        /// </summary>
        private void removeScrollTimers()
        {
            scrollTimer.Stop();
            circularProgress.ProgressCompleted -= pageLeft_ProgressCompleted;
            circularProgress.ProgressCompleted -= pageRight_ProgressCompleted;
            circularProgress.CancelProgress();
            asMode = AutoScrollModes.None;
            scrollTimer.Tick -= ScrollTick;
        }

        public void StopTracking()
        {
            removeScrollTimers();
        }
        /// <summary>
        /// After this the tracker no longer raises OnScroll, and HasPaged reads false.
        /// </summary>
        public void EndTracking()
        {
            StopTracking();
            GanttChart.ScrollViewerElement.ScrollChanged -= ScrollViewerElement_ScrollChanged;
            pagingCount = 0;
        }
    }
}
