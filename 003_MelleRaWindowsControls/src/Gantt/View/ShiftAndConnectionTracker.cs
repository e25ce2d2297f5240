/*
 * Tracks one mouse drag on a Gantt task bar and turns it into either a horizontal shift of the
 * task or a new dependency link to another bar. StartTracking records the bar, its ancestor
 * controls, its original times and its row offset, and creates an AutoScrollTracker whose OnScroll
 * event recomputes the proposed times and moves the popups. MouseMovedTo is then called on each
 * move with deltas from the drag start; after a short threshold it picks connecting or shifting
 * and keeps that mode until EndTracking. EndTracking records a dependency or start-time action
 * through the control's ActionManager unless cancelled, then clears all per-drag state.
 * StartTracking must run before MouseMovedTo, because the items control, renderer and auto-scroll
 * tracker used there are only set in StartTracking.
 */
namespace MelleRa.Windows.Controls.Gantt.View
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using System.Windows.Media;
  using MelleRa.Windows.Controls.Gantt.Model;
  using MelleRa.Windows.Controls.Gantt.Utils;
  using MelleRa.Windows.Controls.FlexyGantt;
    /// <summary>
    /// Track the user's shifting or connecting actions that are executed by the mouse.
    /// </summary>
    public class ShiftAndConnectionTracker : INotifyPropertyChanged
    {
        private bool _isConnecting = false;
        private bool _isShifting = false;
        private string _connectingInfoFromTaskText;
        private string _connectingInfoToTaskText;

        private GanttChart _gcView;
        private GanttControl _ganttControl;
        /// <summary>
        /// Created lazily by Global and shared by every bar, so only one drag can be tracked at a
        /// time.
        /// </summary>
        private static ShiftAndConnectionTracker _global;
        private GanttTaskItemBar _renderer;
        private GanttTaskItemsControl _itemsControl;
        private GanttTaskItemBar _currentDropTarget;
        private double _originalLeft = 0;
        /// <summary>
        /// Vertical offset of the dragged bar's row inside the items control, subtracted from
        /// pointer positions before they go to the auto-scroll tracker.
        /// </summary>
        private double _topInParent = 0;
        private DateTime _originalStart;
        private DateTime _originalEnd;
        internal AutoScrollTracker asTracker;
        /// <summary>
        /// Mouse position at drag start, relative to the bar's row; adding the deltas to it gives
        /// the current pointer position.
        /// </summary>
        private double _startX = 0;
        private double _startY = 0;
        /// <summary>
        /// Horizontal delta of the last shift move; read by CalculateProposedStartAndEnd only on
        /// mouse-driven calls.
        /// </summary>
        private double deltaX = 0;
        /// <summary>
        /// Canvas left computed on the last mouse-driven call, kept so an auto-scroll tick can
        /// reuse it with only the new scroll offset added.
        /// </summary>
        private double calculatedX;
        private bool _preventShifting = false;
        /// <summary>
        /// Counts MouseMovedTo calls since StartTracking; the first five are ignored.
        /// </summary>
        private int totalMouseMoves = 0;

        /// <summary>
        /// Gets or sets the text explaining which task will act as the 
        /// source during the connection process.
        /// </summary>
        public string ConnectingInfoFromTaskText
        {
            get
            {
                return _connectingInfoFromTaskText;
            }
            set
            {
                if (_connectingInfoFromTaskText != value)
                {
                    _connectingInfoFromTaskText = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("ConnectingInfoFromTaskText"));
                }
            }
        }

        /// <summary>
        /// Gets or sets the text explaining which task will act as the 
        /// destination during the connection process.
        /// </summary>
        public string ConnectingInfoToTaskText
        {
            get
            {
                return _connectingInfoToTaskText;
            }
            set
            {
                if (_connectingInfoToTaskText != value)
                {
                    _connectingInfoToTaskText = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("ConnectingInfoToTaskText"));
                }
            }
        }

        /// <summary>
        /// Gets the global singleton instance of this class.
        /// </summary>
        public static ShiftAndConnectionTracker Global
        {
            get
            {
                // Created on first access; every later access returns that same instance.
                if (_global == null)
                    _global = new ShiftAndConnectionTracker();
                return _global;
            }
        }

        /// <summary>
        /// Gets whether a tracking operation is currently in progress.
        /// This includes shifting and connecting.
        /// </summary>
        public bool IsTracking
        {
            get
            {
                return this.IsConnecting || this.IsShifting;
            }
        }

        /// <summary>
        /// Gets whether the tracking operation is a shift one.
        /// </summary>
        public bool IsShifting
        {
            get
            {
                return _isShifting;
            }
            set
            {
                // Unlike IsConnecting, changing this raises no PropertyChanged and touches no
                // visuals.
                if (_isShifting != value)
                {
                    _isShifting = value;
                }
            }
        }

        /// <summary>
        /// Gets the proposed task end time. This takes into consideration
        /// rounding to closest gantt time unit.
        /// </summary>
        public DateTime ProposedEndTime { get; set; }

        /// <summary>
        /// Gets the proposed task start time. This takes into consideration
        /// rounding to closest gantt time unit.
        /// </summary>
        public DateTime ProposedStartTime { get; set; }

        /// <summary>
        /// Gets whether the user has changed or is in the process of changing the task start, end, 
        /// or connections.
        /// </summary>
        public bool HasChanged
        {
            get
            {
                // Only the start is compared; there is no setter, so listeners learn of changes
                // from the explicit notification in CalculateProposedStartAndEnd.
                return _originalStart != ProposedStartTime;
            }
        }

        /// <summary>
        /// Gets whether a connection operation is currently in progress.
        /// </summary>
        public bool IsConnecting
        {
            get
            {
                return _isConnecting;
            }
            set
            {
                // The setter writes to _renderer, so it must only change value while a renderer is
                // set; StartTracking and EndTracking both set it while _renderer is still
                // assigned.
                if (_isConnecting != value)
                {
                    _isConnecting = value;
                    if (value)
                        _renderer.ConnectorCueVisibility = Visibility.Visible;
                    else
                        _renderer.ConnectorCueVisibility = Visibility.Collapsed;

                    OnIsConnectingChanged();
                }
            }
        }

        private void OnIsConnectingChanged()
        {
            // Only the source name is set here; the destination text follows CurrentDropTarget.
            if (this.IsConnecting)
            {
                this.ConnectingInfoFromTaskText = _renderer.ActivityView.Activity.ActivityName;
            }
        }

        /// <summary>
        /// Gets the target renderer that is the potential destination of connection.
        /// </summary>
        public GanttTaskItemBar CurrentDropTarget
        {
            get
            {
                return _currentDropTarget;
            }
            set
            {
                // The previous target's cue is hidden and the destination text cleared before the
                // new target's cue is shown, so at most one bar shows the connector cue border;
                // assigning null just clears.
                if (_currentDropTarget != value)
                {
                    if (_currentDropTarget != null)
                    {
                        _currentDropTarget.ConnectorCueBorderVisibility = Visibility.Collapsed;
                        this.ConnectingInfoToTaskText = string.Empty;
                    }
                    _currentDropTarget = value;
                    if (_currentDropTarget != null)
                    {
                        _currentDropTarget.ConnectorCueBorderVisibility = Visibility.Visible;
                        this.ConnectingInfoToTaskText = _currentDropTarget.ActivityView.Activity.ActivityName;
                    }
                    OnPropertyChanged(new PropertyChangedEventArgs("CurrentDropTarget"));
                }
            }
        }

        /// <summary>
        /// Starts the tracking operation.
        /// </summary>
        /// <param name="renderer">The involved renderer.</param>
        /// <param name="x">The X-coordinate of the original mouse location,
        /// relative to the original task row.</param>
        /// <param name="y">The Y-coordinate of the original mouse location,
        /// relative to the original task row.</param>
        public void StartTracking(GanttTaskItemBar renderer, double x, double y)
        {
            // Resetting the counter makes the five-move threshold apply to each new drag.
            this.totalMouseMoves = 0;
            // A drag still in progress is cancelled first, so its proposed changes are discarded
            // rather than saved.
            if (_renderer != null)
                this.EndTracking(true);
            _ganttControl = renderer.FindAncestor<GanttControl>();
            _gcView = renderer.FindAncestor<GanttChart>();
            _startX = x;
            _startY = y;
            _renderer = renderer;
            _itemsControl = renderer.FindAncestor<GanttTaskItemsControl>();
            _originalStart = _renderer.ActivityView.Activity.StartTime;
            _originalEnd = _renderer.ActivityView.Activity.EndTime;
            _originalLeft = _renderer.CueBorderCanvasLeft;


            // The cue line starts as a single point at the press position; adding OriginalLeft
            // turns the row-relative x into a canvas x.
            if (renderer.ConnectorCueLine != null)
            {
                renderer.ConnectorCueLine.X1 = x + _renderer.OriginalLeft;
                renderer.ConnectorCueLine.Y1 = y;
                renderer.ConnectorCueLine.X2 = renderer.ConnectorCueLine.X1;
                renderer.ConnectorCueLine.Y2 = renderer.ConnectorCueLine.Y1;
            }

            // Set only after _renderer is assigned, because the setter updates the renderer's
            // connector cue.
            this.IsConnecting = false;

            renderer.ConnectorCueBorderVisibility = Visibility.Visible;

            List<GanttTaskItemBar> l = new List<GanttTaskItemBar>();
            // The row offset is the bar's index among all bars in the items control times the row
            // height, e.g. the fourth bar with 24-pixel rows gives 3 * 24 = 72.
            _itemsControl.GetChildren<GanttTaskItemBar>(ref l, false, true);
            _topInParent = l.IndexOf(_renderer) * _itemsControl.RowHeight;
            _preventShifting = !_renderer.CanShiftTask();
            // A fresh auto-scroll tracker is made per drag; the previous one is ended in
            // EndTracking.
            this.asTracker = new AutoScrollTracker(this.GC);
            this.asTracker.OnScroll += new EventHandler<EventArgs>(asTracker_OnScroll);
        }

        void asTracker_OnScroll(object sender, EventArgs e)
        {
            // Passing true keeps calculatedX from the last mouse move, so scrolling alone changes
            // only the scroll offset added to it.
            this.CalculateProposedStartAndEnd(true);
            this.AdjustPopupPosition();
        }

        /// <summary>
        /// Signals that the mouse is being moved with certain X and Y delta.
        /// This will implicitly enable the shift operation when applicable.
        /// </summary>
        /// <param name="xDelta">The change in the X-coordinate since
        /// the start of the tracking operation.</param>
        /// <param name="yDelta">The change in the Y-coordinate since
        /// the start of the tracking operation.</param>
        public void MouseMovedTo(double xDelta, double yDelta)
        {
            totalMouseMoves++;
            // Calls one to five return early, so a plain click with slight jitter does not start a
            // drag; the sixth call is the first one handled.
            if (totalMouseMoves < 6)
                return;
            // The mode is chosen once per drag. The vertical test runs first, so xDelta 10 with
            // yDelta 5 starts connecting when dependency lines are editable; shifting needs a
            // shiftable bar, |xDelta| above 4, editable start times, and either a non-parent bar
            // or summary times not auto-calculated.
            if (!this.IsConnecting && !this.IsShifting)
            {
                // Connect starts only on down-up, shift starts only on left-right
                if (Math.Abs(yDelta) > 4 && _itemsControl.IsDepLinesReadOnly == false)
                    this.IsConnecting = true;
                else
                    if (!_preventShifting &&
                        (!_renderer.IsParent || !_ganttControl.AutoCalculateSummaryTaskTimes) &&
                        Math.Abs(xDelta) > 4 &&
                        _itemsControl.IsStartTimesReadOnly == false)
                        this.IsShifting = true;
            }
            if (this.IsConnecting)
            { // Identify the destination task of connection while we are at it.
                if (_renderer.ConnectingInfoPopup != null)
                {
                    Popup popup = _renderer.ConnectingInfoPopup;
                    this.AdjustPopupPosition();
                    popup.DataContext = this;
                    popup.IsOpen = true;
                }

                // The current pointer, taken relative to the bar, is mapped into items-control
                // coordinates and offset by OriginalLeft before hit testing.
                Point pt = new Point(_startX + xDelta, _startY + yDelta);
                System.Diagnostics.Debug.WriteLine(string.Format("Renderer Coords: {0}", pt));
                pt = _renderer.TransformToVisual(_itemsControl).Transform(pt);
                
                pt.X += _renderer.OriginalLeft;
                System.Diagnostics.Debug.WriteLine(string.Format("ItemsControl Coords: {0}", pt));

                // A hit becomes a candidate only through its enclosing task bar, and only if that
                // bar is not the source and not read-only.
                HitTestResult htr = VisualTreeHelper.HitTest(_itemsControl, pt);
                GanttTaskItemBar dest = null;

                if (htr != null && htr.VisualHit != null && htr.VisualHit is UIElement)
                {
                    UIElement e = htr.VisualHit as UIElement;
                    GanttTaskItemBar eBar = e.FindAncestor<GanttTaskItemBar>();
                    if (eBar != null && eBar != _renderer && eBar.IsTaskReadOnly == false)
                    {
                        dest = eBar;
                    }
                }
                // Validity is checked only when the candidate differs from the current target, so
                // a target already accepted is not re-checked on each move; a rejected candidate
                // becomes null and clears the target cue.
                if (dest != null && CurrentDropTarget != dest)
                {
                    IActivity sourceActivity = _renderer.ActivityView.Activity;
                    IActivity destActivity = dest.ActivityView.Activity;
                    bool isValidDest = GC.Model.CanAddNewDependency(sourceActivity,
                        destActivity,
                        NewDependencyAddScenarioType.UserDragOver);
                    if (!isValidDest)
                        dest = null;
                }
                this.CurrentDropTarget = dest;
                // The row offset is removed before the point is mapped to the GanttControl for
                // auto-scrolling; the extra true argument is passed only in the connecting branch.
                pt.Y = pt.Y - _topInParent;
                Point ptConnect = _renderer.TransformToVisual(this.GC).Transform(pt);
                this.asTracker.MouseMovedTo(ptConnect, true);
                
            }
            else if (this.IsShifting)
            {
                if (_renderer.MovingInfoPopup != null)
                {
                    Popup popup = _renderer.MovingInfoPopup;
                    this.AdjustPopupPosition();
                    popup.DataContext = this;
                    popup.IsOpen = true;
                }
                // Stored for CalculateProposedStartAndEnd, which reads deltaX instead of taking a
                // parameter.
                deltaX = xDelta;
                this.CalculateProposedStartAndEnd(false);
                Point pt = new Point(_startX + xDelta, _startY + yDelta);
                pt.X += _renderer.CanvasLeft;
                pt.Y = pt.Y - _topInParent;
                // The inverse of the control-to-bar transform maps the point from bar coordinates
                // into GanttControl coordinates for the auto-scroll tracker.
                Point ptShift = this.GC.TransformToVisual(_renderer).Inverse.Transform(pt);
                    asTracker.MouseMovedTo(ptShift);
                    return;
                
            }
        }

        /// <summary>
        /// Turns the bar's new canvas left into a proposed start and end, rounds them, notifies
        /// listeners and, while shifting, moves the cue border.
        /// </summary>
        void CalculateProposedStartAndEnd(bool isAutoScroll)
        {
            double offsetByHScroll = this.asTracker.GetOffsetDueToHScroll();
            double offsetByVScroll = this.asTracker.GetOffsetDueToVScroll();
            double originalLeft = _renderer.OriginalLeft;
            if (!isAutoScroll)
            {
                // if the renderer is paged to view, we don't need to offset deltaX with the original left.
                    if (asTracker.HasPaged)
                        calculatedX = deltaX;
                    else
                        calculatedX = originalLeft + deltaX;
                    
            }
            // For example, OriginalLeft 120, deltaX 30 and a horizontal scroll offset of 40 give
            // an absolute left of 190.
            double newCanvasLeftAbsolute = calculatedX + offsetByHScroll;
            DateTime unadjustedNewStart = DateTime.MaxValue;
            DateTime end = DateTime.MinValue;
            // With duration adjusted on assignment, each assigned resource's schedule gives a
            // candidate start snapped to its next working time and the earliest one wins; the end
            // is updated only when a resource lowers the start, and then only if that resource's
            // end is later.
            if (GC.Model.AdjustDurationOnAssignment && _renderer.ActivityView.Activity.Assignments.Count > 0)
            {
                IActivity activity = _renderer.ActivityView.Activity;

                foreach (ResourceAssignment ra in activity.Assignments)
                {
                    // Resources without a schedule are skipped; if all are skipped, the start
                    // stays at MaxValue and the fallback below runs.
                    if (ra.Resource.Schedule == null)
                        continue;
                    DateTime unAdjustedStart = TimeComputingUtils.ConvertToEndTimeInBaseScaleType(
                        _renderer.BaseTimeScaleType, _renderer.StartTime,
                        _renderer.GetStartTimeCanvasLeft() / _ganttControl.BaseTimeUnitWidth,
                        (newCanvasLeftAbsolute) / _ganttControl.BaseTimeUnitWidth,
                        ra.Resource.Schedule
                        );
                    unAdjustedStart = ra.Resource.Schedule.ConvertToNextWorkingTime(unAdjustedStart);
                    if (unadjustedNewStart > unAdjustedStart)
                    {
                        unadjustedNewStart = unAdjustedStart;
                        DateTime unAdjustedEnd = BaseGanttModel.ComputeEndTime(unadjustedNewStart, _renderer.ActivityView.Activity.Effort, ra.Resource.Schedule);
                        if (end < unAdjustedEnd)
                            end = unAdjustedEnd;
                    }

                }
            }
            // MaxValue is the marker that no assignment produced a start, so the bar's own
            // plotting schedule is used instead.
            if (unadjustedNewStart == DateTime.MaxValue)
            {
                WorkTimeSchedule sch = _renderer.GetScheduleToPlotWith();
                unadjustedNewStart = TimeComputingUtils.ConvertToEndTimeInBaseScaleType(
                _renderer.BaseTimeScaleType,
                _renderer.StartTime,
                _renderer.GetStartTimeCanvasLeft()/ _ganttControl.BaseTimeUnitWidth,
                newCanvasLeftAbsolute / _ganttControl.BaseTimeUnitWidth,
                sch);
                if (sch != null)
                    unadjustedNewStart = sch.ConvertToNextWorkingTime(unadjustedNewStart);
                    // This end computation runs whether or not sch is null; only the snap to
                    // working time depends on it.
                    end = BaseGanttModel.ComputeEndTime(unadjustedNewStart, _renderer.ActivityView.Activity.Effort, sch);
            }

            // Both values are rounded to the control's time unit; EndTracking rounds the start
            // once more before saving.
            this.ProposedStartTime = _ganttControl.RoundUp(unadjustedNewStart);
            this.ProposedEndTime = _ganttControl.RoundUp(end);
            // The proposed times are auto-properties without notification, so all three changes
            // are raised here on every call, changed or not.
            OnPropertyChanged(new PropertyChangedEventArgs("ProposedStartTime"));
            OnPropertyChanged(new PropertyChangedEventArgs("ProposedEndTime"));
            OnPropertyChanged(new PropertyChangedEventArgs("HasChanged"));
            double w;
            // The cue border's width is read before its left is moved and written back after, so
            // the cue keeps its size while it slides.
            if (this.IsShifting)
            {
                w = _renderer.CueBorderWidth;
                _renderer.CueBorderCanvasLeft = newCanvasLeftAbsolute;
                _renderer.CueBorderWidth = w;
            }
        }

        /// <summary>
        /// Places the connecting popup to the left of the bar and the moving popup just below it,
        /// both adjusted for scrolling and nudged back when they would sit too far left of the
        /// chart.
        /// </summary>
        private void AdjustPopupPosition()
        {
            double offsetByHScroll = this.asTracker.GetOffsetDueToHScroll();
            double offsetByVScroll = this.asTracker.GetOffsetDueToVScroll();
            double y, x, popupWidth;
            if (this.IsConnecting)
            {

                // Move the popup to the left bottom corner of the renderer.
                if (_renderer.ConnectingInfoPopup != null)
                {
                    Popup popup = _renderer.ConnectingInfoPopup;
                    y = _renderer.Height - 100+offsetByVScroll;
                    popupWidth = 250;
                    x = _renderer.CanvasLeft - popupWidth + offsetByHScroll;
                    Point pt = new Point();
                    pt = _renderer.TransformToVisual(_renderer.GanttChart).Transform(new Point(x, y));
                    y = pt.Y;
                    // For the connecting popup, a negative chart-relative y is clamped to 0; if
                    // the chart-relative x is -400, the right edge -400 + 250 = -150 is below
                    // -100, so x moves right by 300 and the left edge lands at -100.
                    if (y < 0)
                        y = 0;
                    if (pt.X + popupWidth < -100)
                        x += -(pt.X) - 100;
                    popup.HorizontalOffset = x;
                    popup.VerticalOffset = y;
                }
            }
            else
            {
                Popup popup = _renderer.MovingInfoPopup;
                if (popup == null)
                    return;
                x = _renderer.CanvasLeft + offsetByHScroll;
                y = _renderer.Height + 10;
                Point pt = _renderer.TransformToVisual(_renderer.GanttChart).Transform(
                    new Point(x, y)
                    );
                // If the moving popup would start more than 50 pixels left of the chart, it is
                // shifted right by that amount so its left edge sits at the chart's left.
                if (pt.X < -50)
                    x += -pt.X;
                popup.HorizontalOffset = x;
                popup.VerticalOffset = pt.Y;
            }
        }

        /// <summary>
        /// Inside this class the name GC means this property, not System.GC.
        /// </summary>
        GanttControl GC
        {
            get
            {
                return _ganttControl;
            }
        }

        /// <summary>
        /// Signals that the tracking operation has to stop.
        /// </summary>
        /// <param name="cancel">Whether the tracking operation should be cancelled
        /// or saved.</param>
        public void EndTracking(bool cancel)
        {
            // The auto-scroll tracker is stopped even when no drag is in progress.
            if (this.asTracker != null)
            {
                asTracker.EndTracking();
            }
            if (_renderer == null)
                return;

            if (this.IsConnecting)
            {

                // The drop is re-validated with the drag-drop scenario before the dependency
                // action is recorded.
                if (!cancel && CurrentDropTarget != null)
                {
                    IActivity from = _renderer.ActivityView.Activity;
                    IActivity to = _currentDropTarget.ActivityView.Activity;
                    if (GC.Model.CanAddNewDependency(from, to, NewDependencyAddScenarioType.UserDragDrop))
                    {
                        CreateNewDependencyAction action = new CreateNewDependencyAction(GC.Model, from, to, false);
                        GC.ActionManager.RecordAction(action);
                    }
                }
                // Hide the popup
                if (_renderer.ConnectingInfoPopup != null)
                    _renderer.ConnectingInfoPopup.IsOpen = false;
            }
            else if (this.IsShifting)
            {
                if (!cancel)
                {
                     DateTime newStart =_ganttControl.RoundUp(ProposedStartTime);
                     SetStartTimeAction action = new SetStartTimeAction(_ganttControl, _renderer.ActivityView.Activity, newStart, false);
                     _ganttControl.ActionManager.RecordAction(action);
                }

                // Hide the popup
                if (_renderer.MovingInfoPopup != null)
                    _renderer.MovingInfoPopup.IsOpen = false;
                // Resets the bar's cue border after a shift, whether it was saved or cancelled.
                _renderer.InitCueBorderBounds();
            }
            _ganttControl = null;
            _gcView = null;
            deltaX = 0;
            // These resets and the target clearing must run before _renderer is set to null,
            // because the IsConnecting and CurrentDropTarget setters update renderer visuals.
            this.IsConnecting = false;
            this.IsShifting = false;
            _renderer.ConnectorCueVisibility = Visibility.Collapsed;
            _renderer.ConnectorCueBorderVisibility = Visibility.Collapsed;
            _preventShifting = false;

            this.CurrentDropTarget = null;
            _renderer = null;
            _itemsControl = null;

        }

        #region INotifyPropertyChanged Members

        protected void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, args);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
