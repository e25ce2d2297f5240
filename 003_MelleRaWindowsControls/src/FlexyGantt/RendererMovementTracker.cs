/*
 * Tracks mouse drags on Gantt task bars and turns pixel movement into proposed task times.
 * ShiftTracker is one shared instance (Global) that moves a bar sideways or, when enabled, drags
 * it vertically between rows. FlexyTaskResizeTracker is created per resize to drag a bar's start
 * or end edge. Both capture the bar's original times, the chart's scale settings and the row's
 * schedule when a drag begins, so the pixel-to-time mapping stays fixed during the drag. Both
 * create an AutoScrollTracker whose scroll offset is folded into each recalculation and whose
 * OnScroll event recomputes while the view scrolls without pointer movement. DataTemplateConverter
 * swaps a null template for an empty DataTemplate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    #region ShiftTracker
    /// <summary>
    /// Holds the state of one drag at a time; StartTracking on a new bar first cancels any
    /// unfinished drag through EndTracking(true).
    /// </summary>
    public class ShiftTracker : INotifyPropertyChanged
    {

        #region Fields

        /// <summary>
        /// Created on first read and then reused, so every caller that reads Global shares one set
        /// of drag state.
        /// </summary>
        private static ShiftTracker _global; public static ShiftTracker Global {
            get {
                if (_global == null) _global = new ShiftTracker();
                return _global;
            }
        }

        /// <summary>
        /// The bar being dragged, or null when no drag is active; EndTracking uses null to skip the
        /// bar-specific cleanup.
        /// </summary>
        private TaskItemControl _renderer;
        private TasksListControl _tasksListControl;
        /// <summary>
        /// Rows container used as the coordinate space for the vertical hit test and for
        /// _topInParent.
        /// </summary>
        private FlexyGanttChartRows _itemsControl;
        /// <summary>
        /// Top of the starting row within _itemsControl, measured in StartTracking; added to the
        /// pointer Y for vertical hit testing and subtracted for the shift auto-scroll point.
        /// </summary>
        private double _topInParent = 0;
        /// <summary>
        /// Pointer position relative to the bar when the drag began; the deltas passed to
        /// MouseMovedTo are added to these.
        /// </summary>
        private double _startX = 0;
        private double _startY = 0;
        private double deltaX = 0;
        private double deltaY = 0;
        private double _originalLeft = 0;
        private bool _isShifting = false;
        private bool _isVerticallyMoving = false;
        private DateTime _originalStart;
        private DateTime _originalEnd;
        /// <summary>
        /// Counts MouseMovedTo calls since StartTracking; with vertical support on, the first five
        /// calls are ignored so a mode is not chosen from initial jitter.
        /// </summary>
        private int totalMouseMoves = 0;
        

        //these store the values when the moving was initiated
        private TimeScaleType tstToRenderWith;
        /// <summary>
        /// Pixel positions are divided by this before being handed to TimeComputingUtils with
        /// tstToRenderWith.
        /// </summary>
        private double btuwToRenderWith;
        /// <summary>
        /// Row schedule captured at drag start; when null, durations are plain end minus start,
        /// otherwise the schedule's effort.
        /// </summary>
        private WorkTimeSchedule wtsToRenderWith;
        #endregion

        #region Constructor

        /// <summary>
        /// By default vertical dragging is off, and a vertical drag needs |deltaY| above 4 before
        /// it can start.
        /// </summary>
        public ShiftTracker()
        {
            
            IncludeVerticalMovingSupport = false;
            MinDeltaYValue = 4;
        }        

        #endregion

        #region Properties

        public TaskItemControl TrackingTaskItemControl {
            get { return _renderer; }
        }

        public TasksListControl CurrentStartRow {
            get { return _tasksListControl; }
        }		 		

        public double StartX {
            get { return _startX; }
        }

        public double StartY {
            get {
                return _startY;
            }
        }

        public double DeltaX {
            get { return deltaX; }            
        }

        public double DeltaY {
            get { return deltaY; }
        }

   
        /// <summary>
        /// Threshold on |deltaY| in MouseMovedTo; the horizontal threshold is fixed at 4.
        /// </summary>
        public double MinDeltaYValue {
            get;set;
        }

        /// <summary>
        /// Builds the drop cue point in the tracked bar's coordinates as (CanvasLeft + StartX +
        /// DeltaX, StartY + DeltaY) and maps it into uielement; e.g. CanvasLeft 100, StartX 12,
        /// DeltaX 30 gives x 142 before the transform. It reads Global rather than this instance
        /// and needs a bar to be tracked.
        /// </summary>
        public Point GetDropCueLocationIn(UIElement uielement)
        {
            double x = Global.TrackingTaskItemControl.CanvasLeft + Global.StartX + Global.DeltaX;
            double y = Global.StartY + Global.DeltaY ;
           
           return Global.TrackingTaskItemControl.TransformToVisual(uielement).Transform(new Point(x, y));
        }

        /// <summary>
        /// Becomes true only once MouseMovedTo has chosen a mode, not merely after StartTracking.
        /// </summary>
        public bool IsTracking {
            get { return this.IsVerticallyMoving || this.IsShifting; }
        }

        public bool IsShifting {
            get { return _isShifting; }
            set { 
                if(_isShifting != value) {
                    _isShifting = value;
                }
            }
        }

        public bool IncludeVerticalMovingSupport {
            get;set;
        }

        /// <summary>
        /// Set true only in MouseMovedTo, after CanBeginVerticalDrag approves; cleared by
        /// EndTracking.
        /// </summary>
        private bool IsVerticallyMoving {
            get { return _isVerticallyMoving; }
            set { 
                if(_isVerticallyMoving != value) {
                    _isVerticallyMoving = value;
                }
            }
        }        

        #endregion

        #region Event Handling

        public event EventHandler<System.ComponentModel.CancelEventArgs> BeginVerticalDrag;

        /// <summary>
        /// With no handlers the vertical drag is allowed. All handlers share one args object, so a
        /// later handler can overwrite Cancel set by an earlier one.
        /// </summary>
        private bool CanBeginVerticalDrag()
        {
            if (BeginVerticalDrag != null)
            {
                CancelEventArgs args = new CancelEventArgs(false);
                BeginVerticalDrag(this, args);
                return !args.Cancel;
            }
            else return true;            
        }

        /// <summary>
        /// Raised on each vertical move after the proposed times and CurrentDropRow are updated, so
        /// handlers can read both.
        /// </summary>
        public event EventHandler VerticalDragOver;

        private void OnVerticalDragOver()
        {
            if (VerticalDragOver != null)
            {
                VerticalDragOver(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raised from EndTracking for a vertical drag; Cancel carries whether the drag was
        /// cancelled, and the args are not read back.
        /// </summary>
        public event EventHandler<CancelEventArgs> VerticalDragDrop;

        private void OnVerticalDragDrop(bool cancel)
        {
            if (VerticalDragDrop != null)
            {
                VerticalDragDrop(this, new CancelEventArgs(cancel));
            }
        }
#endregion
        /// <summary>
        /// Set by CalculateProposedStartAndEnd from the validated times; the moving popup gets this
        /// tracker as its DataContext to display them.
        /// </summary>
        public DateTime ProposedEndTime {
            get;set;
        }

        public DateTime ProposedStartTime {
            get;set;
        }        

        /// <summary>
        /// Compares only the proposed start with the start captured in StartTracking.
        /// </summary>
        public bool HasChanged {
            get {
                return _originalStart != ProposedStartTime;
            }
        }

        /// <summary>
        /// Row under the pointer during a vertical drag, or null when the hit test found no
        /// TasksListControl.
        /// </summary>
        private TasksListControl _curDropRow;

        public TasksListControl CurrentDropRow
        {
            get { return _curDropRow;   }
            set {
                if (_curDropRow != value)
                {
                    _curDropRow = value;
                }
            }
        }        
         
        #region Methods

        /// <summary>
        /// Order matters: any earlier drag is ended before _renderer is replaced, the originals,
        /// scale settings and schedule are captured, the cue border is reset, the row top is
        /// measured, and only then is the AutoScrollTracker built, because GC reads _renderer. x
        /// and y are the pointer position relative to the bar.
        /// </summary>
        public void StartTracking(TaskItemControl renderer, double x, double y)
        {
            
            totalMouseMoves = 0;
            // Cancels the old drag, which resets the old bar's cue border or raises
            // VerticalDragDrop with cancel set.
            if (_renderer != null) EndTracking(true);
            _startX = x;
            _startY = y;
            _renderer = renderer;
            _tasksListControl = renderer.FindAncestor<TasksListControl>();
            _itemsControl = renderer.FindAncestor<FlexyGanttChartRows>();          

            _originalStart = _renderer.StartTime;
            _originalEnd = _renderer.EndTime;            
            FlexyGanttChartRows itemsControl = _renderer.ParentListControl.ParentContainer;
            tstToRenderWith = itemsControl.GC.GetBTSTToRenderAgainst();                        

            btuwToRenderWith = itemsControl.GC.GetBTUWToRenderAgainst();            

            wtsToRenderWith =  _renderer.ParentListControl.GetScheduleToPlotWith();
            
            IsVerticallyMoving = false;
            _renderer.InitCueBorderBounds();
            _originalLeft = _renderer.ParentListControl.CueBorderCanvasLeft;
            List<TasksListControl> rows = new List<TasksListControl>();                                    
                        
            _itemsControl.GetChildren<TasksListControl>(ref rows, false, true);
            // Mapping the starting row's origin into _itemsControl gives that row's top offset.
            Point p = _tasksListControl.TransformToVisual(_itemsControl).Transform(new Point(0, 0));
            _topInParent = p.Y;
            // A fresh auto-scroll tracker per drag; its OnScroll keeps the popup and proposed
            // times in step while the view scrolls.
            asTracker = new AutoScrollTracker(GC);
            asTracker.OnScroll += new EventHandler<EventArgs>(asTracker_OnScroll);            
        }

        /// <summary>
        /// Repositions the popup for the active mode, then recomputes with isAutoScroll true, which
        /// keeps the last calculatedX and applies only the new scroll offset.
        /// </summary>
        void asTracker_OnScroll(object sender, EventArgs e)
        {
            if (IsVerticallyMoving)
            {
                AdjustVerticalPopupPosition();
            }
            else AdjustPopupPosition();

            //the following will not adjust for validity
            CalculateProposedStartAndEnd(true);
        }

        AutoScrollTracker asTracker = null;
        /// <summary>
        /// Deltas are total offsets since the drag began, replacing deltaX/deltaY rather than
        /// adding to them. The mode is chosen once and stays until EndTracking: vertical is checked
        /// first, so with vertical support on, deltaY 6 and deltaX 10 (MinDeltaYValue 4) start a
        /// vertical drag; otherwise |deltaX| above 4 starts shifting unless start times are
        /// read-only.
        /// </summary>
        public void MouseMovedTo(double xDelta, double yDelta)
        {
            totalMouseMoves++;
            if (totalMouseMoves < 6 && IncludeVerticalMovingSupport) return;
            deltaX = xDelta;
            deltaY = yDelta;
            if (!IsVerticallyMoving && !IsShifting)
            {
                if (System.Math.Abs(deltaY) > MinDeltaYValue && IncludeVerticalMovingSupport && CanBeginVerticalDrag())
                    IsVerticallyMoving = true;
                else if (System.Math.Abs(deltaX) > 4 && !GanttChart.IsStartTimesReadOnly)
                    IsShifting = true;
            }
            
            if (IsVerticallyMoving)
            {
                if (GanttChart.MovingInfoPopup != null)
                {
                    Popup p = GanttChart.MovingInfoPopup;
                    AdjustVerticalPopupPosition();
                    p.DataContext = this;
                    p.IsOpen = true;
                }
                // Pointer position in _itemsControl space: bar left plus start plus delta for X,
                // row top plus start plus delta for Y.
                Point p2 = new Point(TrackingTaskItemControl.CanvasLeft + _startX + deltaX, _topInParent + _startY + deltaY);                

                p2 = _itemsControl.TransformToVisual(GC).Transform(p2);

                // The drop row is the nearest TasksListControl ancestor of the hit visual.
                HitTestResult result = VisualTreeHelper.HitTest(GC, p2);

                TasksListControl foundList = null;
                if (result != null && result.VisualHit != null && result.VisualHit is UIElement)
                {
                    UIElement element = result.VisualHit as UIElement;
                    TasksListControl list = element.FindAncestor<TasksListControl>();
                    if (list != null)
                    {                        
                        foundList = list;
                    }
                }

                // Recomputed before VerticalDragOver so handlers see current proposed times.
                CalculateProposedStartAndEnd(false);

                CurrentDropRow = foundList;
                OnVerticalDragOver();   
                double px = TrackingTaskItemControl.CanvasLeft + _startX + deltaX;
                double py = _renderer.CanvasTop + _startY + deltaY;
                 
                
                // TransformToVisual(_renderer) maps GC to the bar, so its inverse maps the
                // bar-space point into GC space for the auto-scroll tracker.
                Point p3 = GC.TransformToVisual(_renderer).Inverse.Transform(new Point(px, py));
                asTracker.MouseMovedTo(p3, IsVerticallyMoving);

            }
            else if (!IsShifting && !IncludeVerticalMovingSupport)
            {
                if (!GanttChart.IsStartTimesReadOnly) IsShifting = true;
            }

            if (IsShifting)
            {                
                
                if (GanttChart.MovingInfoPopup != null)
                {
                    Popup p = GanttChart.MovingInfoPopup;
                    AdjustPopupPosition();
               
                    p.DataContext = this;
                    p.IsOpen = true;
                }

                CalculateProposedStartAndEnd(false);
                // Start plus delta, shifted by the bar's canvas left and by minus the row top,
                // then mapped from bar space into GC space for auto-scrolling.
                Point p3 = new Point(_startX + xDelta, _startY + yDelta);
                p3.X += _renderer.CanvasLeft;
                p3.Y -= _topInParent;
                p3 = GC.TransformToVisual(_renderer).Inverse.Transform(p3);
                asTracker.MouseMovedTo(p3, IsVerticallyMoving);
                
            }

 
        }
        /// <summary>
        /// Last pointer-derived left edge before the scroll offset; kept between calls so
        /// scroll-only updates reuse it.
        /// </summary>
        double calculatedX = 0;

        /// <summary>
        /// newRight is calculatedX plus the horizontal scroll offset; the pixel span from
        /// OriginalLeft to newRight, divided by btuwToRenderWith, is converted into a new start
        /// from the bar's start, rounded by GC.RoundUp, then validated with the bar's duration.
        /// Example: OriginalLeft 200, deltaX 50, no paging, offset 0 gives calculatedX and newRight
        /// 250.
        /// </summary>
        void CalculateProposedStartAndEnd(bool isAutoScroll)
        {
            double offset = asTracker.GetOffsetDueToHScroll();
            double offsetY = asTracker.GetOffsetDueToVScroll();
            double originalLeft = _renderer.OriginalLeft;

            if (!isAutoScroll)
            {

                // Once the auto-scroll tracker has paged, deltaX alone is taken as the new left;
                // otherwise it is added to OriginalLeft.
                if (asTracker.HasPaged)
                    calculatedX = deltaX;
                else calculatedX = originalLeft + deltaX;
            }
            double newRight = calculatedX + offset;
 
            DateTime st;
            DateTime et;
            
            DateTime start = TimeComputingUtils.ConvertToEndTimeInBaseScaleType(
                tstToRenderWith, 
                _renderer.StartTime, (originalLeft) / btuwToRenderWith, (newRight ) / btuwToRenderWith, wtsToRenderWith);
            DateTime end = DateTime.MaxValue;
            start = GC.RoundUp(start);

            end = _renderer.EndTime;
            
            // Kept duration is the plain span without a schedule, or the schedule's effort between
            // start and end.
            TimeSpan toMove = wtsToRenderWith == null ? _renderer.EndTime - _renderer.StartTime
                : wtsToRenderWith.GetEffort(_renderer.StartTime, _renderer.EndTime); 

            // ConvertToValidTimes may adjust both times; its outputs, not the raw start, become
            // the proposed times.
            GC.ConvertToValidTimes(_renderer.DataContext, start, toMove , out st, out et, TaskTimeChangingType.Move, wtsToRenderWith);

            ProposedStartTime = st;
            ProposedEndTime = et;

            // Only a sideways shift moves the cue border; a vertical drag leaves it in place.
            if (IsShifting)
            {
                _renderer.ParentListControl.CueBorderCanvasLeft = newRight;               

            }

           
            // Notifications are raised by hand because the proposed times are auto-properties, and
            // HasChanged depends on ProposedStartTime.
            OnPropertyChanged(new PropertyChangedEventArgs("ProposedStartTime"));
            OnPropertyChanged(new PropertyChangedEventArgs("ProposedEndTime"));
            OnPropertyChanged(new PropertyChangedEventArgs("HasChanged"));
        }

        /// <summary>
        /// X is the bar's canvas left plus the scroll offset, raised to at least the scroll
        /// viewer's horizontal offset; Y is 10 below the bar's height, and only Y is converted into
        /// GanttChart coordinates.
        /// </summary>
        private void AdjustPopupPosition()
        {
            Popup popup = GanttChart.MovingInfoPopup;
            if (popup == null) return;

            double offset = asTracker.GetOffsetDueToHScroll();
            double x = _renderer.CanvasLeft + offset;
            double y = _renderer.ActualHeight + 10;

            if (x < GanttChart.ScrollViewerElement.HorizontalOffset)
                x = GanttChart.ScrollViewerElement.HorizontalOffset;

            Point ndim = _renderer.TransformToVisual(GanttChart).Transform(new Point(x, y));
            popup.HorizontalOffset = x;
            popup.VerticalOffset = ndim.Y;
        }

        /// <summary>
        /// Y follows the drop cue: its location in bar space minus StartY gives the bar's top under
        /// the pointer, plus ActualHeight puts the popup below it; X is clamped as in
        /// AdjustPopupPosition and then shifted by DeltaX.
        /// </summary>
        private void AdjustVerticalPopupPosition()
        {
            Popup popup = GanttChart.MovingInfoPopup;
            if (popup == null) return;

            Point p2 = ShiftTracker.Global.GetDropCueLocationIn(_renderer);
            double offset = asTracker.GetOffsetDueToHScroll();
            double x = _renderer.CanvasLeft + offset;

            double y = p2.Y - StartY + _renderer.ActualHeight;
            
            if (x < GanttChart.ScrollViewerElement.HorizontalOffset)
                x = GanttChart.ScrollViewerElement.HorizontalOffset;

            Point ndim = _renderer.TransformToVisual(GanttChart).Transform(new Point(x, y));
            popup.HorizontalOffset = x + DeltaX;
            popup.VerticalOffset = ndim.Y;
        }

        /// <summary>
        /// GC and GanttChart are read through _renderer, so they can be used only while a bar is
        /// tracked.
        /// </summary>
        private FlexyGantt GC {
            get { return _renderer.FlexyGantt; }
        }

        private  GanttChart GanttChart {
            get { return _renderer.GanttChart; }
        }

        /// <summary>
        /// Auto-scroll stops first. With no bar, only the flags and deltaX are reset. A vertical
        /// drag raises VerticalDragDrop and closes the popup without writing times. A shift writes
        /// rounded times unless cancelled, then always closes the popup and snaps the cue border to
        /// the bar. _renderer is cleared last because every earlier step reads it.
        /// </summary>
        public void EndTracking(bool cancel)
        {
            if (asTracker != null)
            {
                asTracker.EndTracking();
            }

            if (_renderer == null)
            {
                deltaX = 0;
                IsShifting = false;
                IsVerticallyMoving = false;                
         
                return;
            } 
            if (IsVerticallyMoving)
            {
                OnVerticalDragDrop(cancel);                
                if (GanttChart.MovingInfoPopup != null) GanttChart.MovingInfoPopup.IsOpen = false;

            }
            else if (IsShifting)
            {
                if (!cancel)
                {
                    /*to handle started before minute goal issue,
                    have to round up in all cases. not round down earlier approach as if 08:21 and want 08:45, round down will do 0830 only;                     
                     */
                    _renderer.StartTime = GC.RoundUp(ProposedStartTime);

                    // The end time is written only when UpdateEndTimeOnMove is set; otherwise the
                    // bar keeps its end.
                    if (GC.UpdateEndTimeOnMove)
                        _renderer.EndTime = GC.RoundUp(ProposedEndTime);
                    // Notifies with the values now on the bar, after both writes.
                    GC.NotifyTimeChange(_renderer.DataContext, _renderer.StartTime, _renderer.EndTime, TaskTimeChangingType.Move);

                }
                
                if (GanttChart.MovingInfoPopup != null) GanttChart.MovingInfoPopup.IsOpen = false;
                // After a commit this reflects the new position; after a cancel it restores the
                // original cue position.
                _renderer.ParentListControl.CueBorderCanvasLeft = _renderer.CanvasLeft;
                _renderer.ParentListControl.CueBorderWidth = _renderer.BarWidth;
            }

            deltaX = 0;            
            _renderer.ParentListControl.ConnectorCueBorderVisibility = System.Windows.Visibility.Collapsed;
            IsShifting = false;           
            IsVerticallyMoving = false;
            _renderer = null;
        }

        #endregion


        protected void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            if (PropertyChanged != null)
            {                
                PropertyChanged(this, args);
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
    #endregion ShiftTracker

    #region Set TAnchor Resize tracker
    /// <summary>
    /// Created per resize with the edge being dragged; ResizeTo drives the end edge, ResizeStartTo
    /// the start edge, and EndTracking stops auto-scrolling. Unlike ShiftTracker it has no shared
    /// instance.
    /// </summary>
    public class FlexyTaskResizeTracker : System.ComponentModel.INotifyPropertyChanged    
    {
       
        private TaskItemControl _renderer;        
        private DateTime originalEnd;
        private DateTime origianlStart;
        private double originalWidth;
        private double originalLeft;
        /// <summary>
        /// Effort under the schedule when present, otherwise end minus start; ProposedDuration's
        /// HasChanged check compares against it.
        /// </summary>
        private TimeSpan originalDuration;
        private FlexyGantt _ganttControl;       

        //these store the values when the move was initiated
        private TimeScaleType tstToRenderWith;
        private double btuwToRenderWith;
        private WorkTimeSchedule wtsToRenderWith;

        #region Properties 

        /// <summary>
        /// Set by whichever of ProposedDuration or ProposedStart changed last, each comparing only
        /// its own value with its original.
        /// </summary>
        public bool HasChanged {
            get { return _hasChanged; }
            private set {
                if (_hasChanged != value) {
                    _hasChanged = value;
                    OnPropertyChanged("HasChanged");
                }
            }
        }

        private TimeSpan _proposedDuration;        
        
        /// <summary>
        /// Also notifies the derived end and string properties, since they are computed from this
        /// value.
        /// </summary>
        public TimeSpan ProposedDuration {
            get { return _proposedDuration; }
            private set {
                if(_proposedDuration != value) {
                    _proposedDuration = value;
                    OnPropertyChanged("ProposedDuration");
                    OnPropertyChanged("ProposedDurationString");
                    OnPropertyChanged("ProposedEnd");
                    OnPropertyChanged("ProposedEndString");
                    HasChanged = _proposedDuration != originalDuration;
                }
            }
        }

        private DateTime _proposedStart;

        public DateTime ProposedStart {
            get { return _proposedStart; }
            set {
                if (_proposedStart != value)
                {
                    _proposedStart = value;
                    OnPropertyChanged("ProposedStart");
                    OnPropertyChanged("ProposedStartString");
                    HasChanged = _proposedStart != origianlStart;
                }
            }
        }

        /// <summary>
        /// Without a schedule this is start plus duration (08:00 plus 2 h gives 10:00); with one,
        /// the schedule's GetEnd lays the duration over working time.
        /// </summary>
        public DateTime ProposedEnd
        {
            get
            {
                return wtsToRenderWith == null ? ProposedStart + ProposedDuration 
                    :wtsToRenderWith.GetEnd(ProposedStart, ProposedDuration);
            }
        }

        internal AutoScrollTracker asTracker;
        private bool isStartResizeTracking;

        #region Properties - Text type
        /// <summary>
        /// Formatted with the gantt control's round-to option.
        /// </summary>
        public string ProposedDurationString {
            get {
                return ToStringType.FromTimeSpan(ProposedDuration, _ganttControl.GetActualRoundToOption());
            }
        }

        public string ProposedStartString {
            get {
                return MelleRa.Windows.Controls.Gantt.ValueConverters.DateTimeToTextConverter.ToText(ProposedStart);
            }
        }

        public string ProposedEndString {
            get {
                return MelleRa.Windows.Controls.Gantt.ValueConverters.DateTimeToTextConverter.ToText(ProposedEnd);
            }
        }
        #endregion
        #endregion

        private bool _hasChanged = false;
        #region Constructor

        /// <summary>
        /// Originals are captured before the proposed values are set to them, so HasChanged begins
        /// false.
        /// </summary>
        public FlexyTaskResizeTracker(TaskItemControl renderer, bool isEndResizing) {
            _renderer = renderer;
            wtsToRenderWith = _renderer.ParentListControl.GetScheduleToPlotWith();
            this.origianlStart = renderer.StartTime;
            this.originalEnd = renderer.EndTime;
            originalDuration = wtsToRenderWith == null ? renderer.EndTime - renderer.StartTime :
                wtsToRenderWith.GetEffort(renderer.StartTime, renderer.EndTime);
            this.originalWidth = renderer.OriginalWidth; 
            this.originalLeft = renderer.OriginalLeft;
            ProposedDuration = originalDuration;
            ProposedStart = origianlStart;
            _ganttControl = renderer.FindAncestor<FlexyGantt>();

            //if moving to end, extend scrollable region. else to start keep the previous region
            isStartResizeTracking = !isEndResizing;

            // An end-edge drag auto-scrolls right, a start-edge drag left.
            if (isEndResizing)
                asTracker = new AutoScrollTracker(_ganttControl, AutoScrollTracker.AutoScrollModes.Right);
            else asTracker = new AutoScrollTracker(_ganttControl, AutoScrollTracker.AutoScrollModes.Left);
            
            asTracker.OnScroll += new EventHandler<EventArgs>(asTracker_OnScroll);
            tstToRenderWith = _ganttControl.GetBTSTToRenderAgainst();            
            btuwToRenderWith =  _ganttControl.GetBTUWToRenderAgainst();
        }

        /// <summary>
        /// Repositions the popup, then recomputes for the edge being dragged with isAutoScroll
        /// true, keeping calculatedX and applying only the new offset.
        /// </summary>
        void asTracker_OnScroll(object sender, EventArgs e)
        {
            AdjustPopupPosition();
            if (isStartResizeTracking)
                CalculateStartAndEnd(true);
            else CalculatStartAndEndForEndResize(true);
        }

        #endregion

        /// <summary>
        /// Places the popup 100 left of the dragged edge plus the scroll offset and 10 below the
        /// bar; e.g. end edge, CanvasLeft 300, BarWidth 80, offset 0 gives x 280.
        /// </summary>
        public void AdjustPopupPosition()
        {
            Popup popup = _ganttControl.GanttChart.ResizeInfoPopup;
            if (popup == null) return;

            double offset = asTracker.GetOffsetDueToHScroll();
            double x = 0;
            if (isStartResizeTracking)
                x = TaskItemControl.CanvasLeft - 100;
            else x = TaskItemControl.CanvasLeft + TaskItemControl.BarWidth - 100;
            x += offset;

            double y = TaskItemControl.ActualHeight + 10;
            Point ndim =
                        TaskItemControl.TransformToVisual(_ganttControl.GanttChart).Transform(new Point(x, y));
            popup.HorizontalOffset = x;            
            popup.VerticalOffset = ndim.Y ;
        }

        #region Methods
        
        /// <summary>
        /// Writes nothing to the bar; the result lives only in the proposed values.
        /// </summary>
        public void EndTracking()
        {
            isStartResizeTracking = false;
            deltaX = calculatedX = 0;

            if (asTracker != null)
            {
                asTracker.EndTracking();
            }
        }
        #endregion       

        #region INotifyPropertyChanged Events

        protected virtual void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        
        #endregion
        double deltaX = 0;

        /// <summary>
        /// currentDelta is the total pointer offset since the resize began; auto-scroll is fed only
        /// while the computed width is positive.
        /// </summary>
        public void ResizeTo(double currentDelta)
        {
            deltaX = currentDelta;
            double offset = asTracker.GetOffsetDueToHScroll();
            CalculatStartAndEndForEndResize(false);            

            //if nothing could be updated as area over constraints met,
            //dont try to scroll
            if (calculatedWidth > 0)
            {
                // calculatedX is based on the bar's OriginalLeft; the inverse transform maps it
                // into gantt control space.
                Point p3 = _ganttControl.TransformToVisual(_renderer).Inverse.Transform(new Point(calculatedX, 0));                
                asTracker.MouseMovedTo(p3);
            }
        }

        public TaskItemControl TaskItemControl {
            get { return _renderer; }
        }

        /// <summary>
        /// Start-edge counterpart of ResizeTo, with the same positive-width gate on auto-scrolling.
        /// </summary>
        public void ResizeStartTo(double currentDelta, double newLeft)
        {
            deltaX = currentDelta;
            CalculateStartAndEnd(false);
            //if nothing could be updated as area over constraints met,
            //dont try to scroll
            if (calculatedWidth > 0)
            {
                Point p3 = _ganttControl.TransformToVisual(_renderer).Inverse.Transform(new Point(calculatedX, 0));                
                asTracker.MouseMovedTo(p3);
            }
        }        

        /// <summary>
        /// Without paging the right edge is originalLeft + originalWidth + deltaX and the scroll
        /// offset is dropped; on the auto-scroll path calculatedX is kept and the offset added.
        /// Example: left 100, width 60, delta 20 gives newRight 180 and width 80. A negative width
        /// stops auto-scroll and leaves the proposed values unchanged.
        /// </summary>
        void CalculatStartAndEndForEndResize(bool isAutoScroll)
        {
            double offset = asTracker.GetOffsetDueToHScroll();
            double offsetY = asTracker.GetOffsetDueToVScroll();
            double originalLeft = _renderer.OriginalLeft;

            if (!isAutoScroll)
            {
                if (asTracker.HasPaged)
                {
                    // After paging, a negative OriginalLeft means the bar's left lies before the
                    // canvas origin, so the delta is taken relative to the bar width or alone.
                    if (originalLeft < 0)
                    {
                        if (deltaX < 0) calculatedX = _renderer.BarWidth + deltaX;
                        else calculatedX = deltaX;
                    }
                    else calculatedX = originalLeft + _renderer.BarWidth + deltaX;
                }
                else calculatedX = originalLeft + deltaX + originalWidth;
                offset = 0;
            }
            double newRight = calculatedX + offset;
            calculatedWidth = (newRight - originalLeft); 
             
            if (calculatedWidth < 0)
            {
                asTracker.StopTracking();
                return;
            }

            double hours = (TimeComputingUtils.ConvertUnitsInBaseScaleTypeToDurationInHours(
                tstToRenderWith, origianlStart, (originalLeft ) / btuwToRenderWith, (newRight) / btuwToRenderWith, wtsToRenderWith));
            // Hours from left to new right, rounded, become the requested duration before
            // validation as a resize at the end.
            TimeSpan ts = _ganttControl.RoundUp(TimeSpan.FromHours(hours));

            DateTime st = origianlStart;
            DateTime et = origianlStart;

            _ganttControl.ConvertToValidTimes(_renderer.DataContext, origianlStart, ts, out st, out et, TaskTimeChangingType.ResizeAtEnd, wtsToRenderWith);
            // Duration is measured from the original start to the validated end, as schedule
            // effort when a schedule exists.
            TimeSpan modifiedDuration = wtsToRenderWith == null ? et - origianlStart : wtsToRenderWith.GetEffort(origianlStart, et);
                                                                        
            ProposedDuration = modifiedDuration;
            // The cue keeps its left at originalLeft and takes the computed width.
            if (_renderer.ResizeCueBorder != null)
            {
                _renderer.ResizeCueBorder.Width = calculatedWidth;
                Canvas.SetLeft(_renderer.ResizeCueBorder, (originalLeft));
            }
        }

        /// <summary>
        /// newLeft is calculatedX plus the scroll offset, and the width is the original right edge
        /// minus newLeft (left 100, width 60, delta -20 gives newLeft 80, width 80). The new start
        /// comes from the pixel span between originalLeft and newLeft applied to the original
        /// start; the hours from newLeft to the right edge are then rounded and validated anchored
        /// on the original end.
        /// </summary>
        void CalculateStartAndEnd(bool isAutoScroll)
        {
            double offset = asTracker.GetOffsetDueToHScroll();
            double offsetY = asTracker.GetOffsetDueToVScroll();
            double originalLeft = _renderer.OriginalLeft; 
 
            if (!isAutoScroll)
            {
                if (asTracker.HasPaged)
                    calculatedX = deltaX;
                else calculatedX = originalLeft + deltaX;               
            }

            double newLeft = calculatedX + offset;


            calculatedWidth = (originalLeft + originalWidth - newLeft) ;

            if (calculatedWidth < 0)
            {
                asTracker.StopTracking();
                return;
            }

            DateTime newStart = TimeComputingUtils.ConvertToEndTimeInBaseScaleType(
                tstToRenderWith, 
                this.origianlStart,  (originalLeft)/ btuwToRenderWith,( newLeft  )/btuwToRenderWith, wtsToRenderWith);
            
            //now lets find out the distance
            double hours = TimeComputingUtils.ConvertUnitsInBaseScaleTypeToDurationInHours(
                tstToRenderWith, newStart, 
                (newLeft ) / btuwToRenderWith, (_renderer.OriginalLeft + originalWidth) / btuwToRenderWith, wtsToRenderWith); 

            TimeSpan ts = _ganttControl.RoundUp(TimeSpan.FromHours(hours));

            //this is actually the extreme left of the new cue. becz we recalclating start
            DateTime st = this.originalEnd;
            DateTime et = this.originalEnd;

            // The first out value lands in et and the second in st; st becomes ProposedStart and
            // the duration is measured from st to et.
            _ganttControl.ConvertToValidTimes(_renderer.DataContext, originalEnd, ts, out et, out st, TaskTimeChangingType.ResizeAtStart, wtsToRenderWith);            
            this.ProposedStart = st;
            TimeSpan modifiedDuration = wtsToRenderWith == null ? et - st : wtsToRenderWith.GetEffort(st, et);

            ProposedDuration = modifiedDuration;

            // Unlike the end resize, the cue's left moves to newLeft.
            if (_renderer.ResizeCueBorder != null)
            {
                _renderer.ResizeCueBorder.Width = calculatedWidth;
                Canvas.SetLeft(_renderer.ResizeCueBorder, newLeft);
            }
        }

        /// <summary>
        /// Shared by both edge calculations; calculatedWidth above zero gates auto-scrolling in
        /// ResizeTo and ResizeStartTo.
        /// </summary>
        double calculatedX = 0, calculatedWidth = 0;

    }
    #endregion

    #region RendererMovementTrackerConverters

    /// <summary>
    /// Turns a null value into a new empty DataTemplate and passes every other value through
    /// unchanged; ConvertBack throws, so it suits one-way bindings only.
    /// </summary>
    class DataTemplateConverter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return new DataTemplate();
            else return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
    #endregion
}
