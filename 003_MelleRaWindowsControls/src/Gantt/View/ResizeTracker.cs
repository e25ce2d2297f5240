namespace MelleRa.Windows.Controls.Gantt.View
{
  using System;
  using System.Windows;
  using System.Windows.Media;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using System.ComponentModel;
  using MelleRa.Windows.Controls.Gantt.Model;
  using MelleRa.Windows.Controls.Gantt.Utils;
  using MelleRa.Windows.Controls.Gantt.ValueConverters;
  using MelleRa.Windows.Controls.FlexyGantt;
    /// <summary>
    /// Provides that change tracking functionality needed for the resize operation.
    /// </summary>
    public abstract class BaseResizeTracker : INotifyPropertyChanged
    {
        /// <summary>
        /// The activity being resized.
        /// </summary>
        protected GanttTaskItemBar _renderer;
        /// <summary>
        /// The original end time of the activity when resizing started.
        /// </summary>
        protected DateTime originalEnd;
        /// <summary>
        /// The original start time of the activity when resizing started.
        /// </summary>
        protected DateTime origianlStart;
        /// <summary>
        /// The original width of the activity when the resizing started.
        /// </summary>
        protected double originalWidth;
        /// <summary>
        /// The original X-coordinate of the activity when the resizing started.
        /// </summary>
        protected double originalLeft;
        /// <summary>
        /// The original duration of the activity when reszing started.
        /// </summary>
        protected TimeSpan originalDuration;
        /// <summary>
        /// The gantt control in use.
        /// </summary>
        protected GanttControl _ganttControl;

        /// <summary>
        /// The current proposed duration.
        /// </summary>
        public abstract TimeSpan ProposedDuration { get; }

        /// <summary>
        /// The current proposed string representation of the duration.
        /// </summary>
        public string ProposedDurationString
        {
            get
            {
                return ToStringType.FromTimeSpan(ProposedDuration, _ganttControl.GetActualRoundToOption());
            }
        }

        /// <summary>
        /// The start time in string format.
        /// </summary>
        public string ProposedStartString
        {
            get
            {
                // Always shows the original start, since a resize only moves the end.
                return DateTimeToTextConverter.ToText(origianlStart);
            }
        }

        /// <summary>
        /// The proposed end time of the activity.
        /// </summary>
        public abstract DateTime ProposedEnd { get; }

        /// <summary>
        /// Gets the proposed end time in string format.
        /// </summary>
        public string ProposedEndString
        {
            get
            {
                return DateTimeToTextConverter.ToText(ProposedEnd);
            }
        }

        /// <summary>
        /// Gets whether the activity is being changed and will result
        /// in the need to update the data model.
        /// </summary>
        public bool HasChanged
        {
            get
            {
                return _hasChanged;
            }
            protected set
            {
                if (_hasChanged != value)
                {
                    _hasChanged = value;
                    OnPropertyChanged("HasChanged");
                }
            }
        }

        private bool _hasChanged = false;

        /// <summary>
        /// Initializes a new instance of the <b>BaseResizeTracker</b>.
        /// </summary>
        /// <param name="renderer">The renderer of the activity to resize.</param>
        public BaseResizeTracker(GanttTaskItemBar renderer)
        {
            _renderer = renderer;
            origianlStart = renderer.ActivityView.Activity.StartTime;
            originalEnd = renderer.ActivityView.Activity.EndTime;
            originalWidth = renderer.OriginalWidth;
            originalLeft = renderer.OriginalLeft;
            _ganttControl = renderer.FindAncestor<GanttControl>();
        }

        /// <summary>
        /// Gets the activity being resized.
        /// </summary>
        public IActivity Activity
        {
            get
            {
                return _renderer.ActivityView.Activity;
            }
        }

        /// <summary>
        /// Raises the <b>PropertyChanged</b> event.
        /// </summary>
        /// <param name="name">The property name to fire the event for.</param>
        protected virtual void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Fires when one of the properties defined in the <b>BaseResizeTracker</b>
        /// changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

    }

    /// <summary>
    /// Tracks dragging a bar's right edge; the proposal is a duration measured from the unchanged
    /// start.
    /// </summary>
    public class TaskResizeTracker : BaseResizeTracker
    {
        private TimeSpan _proposedDuration;

        internal AutoScrollTracker asTracker;

        public override TimeSpan ProposedDuration
        {
            get
            {
                bool durationAdjusted = false;
                // The proposed value is treated as effort and converted to the displayed duration,
                // which can differ when assignments adjust duration.
                return BaseGanttModel.ConvertEffortToDuration(this.Activity,_proposedDuration, _ganttControl.Model.AdjustDurationOnAssignment,ref durationAdjusted);
            }
        }

        public override DateTime ProposedEnd
        {
            get
            {
                DateTime end = BaseGanttModel.ComputeEndTime(this.Activity, 
                    _proposedDuration, 
                    _renderer.GetScheduleToPlotWith(),
                    _ganttControl.Model.AdjustDurationOnAssignment,
                    _ganttControl.Model.AutoCalculateSummaryTaskTimes);
                return end;
            }
        }

        private void SetProposedDuration(TimeSpan value)
        {
            if (_proposedDuration != value)
            {
                _proposedDuration = value;
                OnPropertyChanged("ProposedDuration");
                OnPropertyChanged("ProposedDurationString");
                OnPropertyChanged("ProposedEnd");
                OnPropertyChanged("ProposedEndString");
                // Set after the notifications, so the change flag follows the newly raised end
                // time.
                HasChanged = ProposedEnd != this.originalEnd;
            }
        }

        public TaskResizeTracker(GanttTaskItemBar renderer)
            : base(renderer)
        {
            this.originalDuration = renderer.ActivityView.Activity.Duration;
            this.asTracker = new AutoScrollTracker(this._ganttControl, AutoScrollTracker.AutoScrollModes.Right);
            this.asTracker.OnScroll += new EventHandler<EventArgs>(asTracker_OnScroll);
            // Starting with zero delta fills in the proposal and sizes the cue border before the
            // first mouse move.
            this.ResizeTo(0);
        }

        void asTracker_OnScroll(object sender, EventArgs e)
        {
            AdjustPopupPosition();
            this.CalculateStartAndEnd(true);
        }

        public void AdjustPopupPosition()
        {
            Popup popup = _renderer.ResizeInfoPopup;
            double width = _renderer.CanvasRight - _renderer.CanvasLeft;
            double x = 0;
            // Bars wider than 200 pixels get the popup at 200 pixels before their right end;
            // narrower ones get it at their left edge.
            if (width > 200)
                x = _renderer.CanvasRight - 200;
            else
                x = _renderer.CanvasLeft;
            x = x + asTracker.GetOffsetDueToHScroll();
            double y = _renderer.Height + 10;
            Point pt = _renderer.TransformToVisual(_ganttControl.GanttChart).Transform(
                new Point(x, y)
                );
            popup.HorizontalOffset = x;
            popup.VerticalOffset = pt.Y;
        }

        /// <summary>
        /// Resize originalWidth untill the supplied deltaX + original width. 
        /// You need to call this for every mouse move step.
        /// </summary>
        /// <param name="currentDelta">Dragged Delta from the start</param>
        public void ResizeTo(double currentDelta)
        {
            deltaX = currentDelta;
            
            this.CalculateStartAndEnd(false);
            // A negative width means the edge was dragged past the start; auto-scroll has already
            // been stopped then.
            if (calculatedWidth > 0)
            {
                Point pt = _ganttControl.TransformToVisual(_renderer).Inverse.Transform(new Point(calculatedX, 0));
                this.asTracker.MouseMovedTo(pt);
            }
        }

        private double deltaX; private double calculatedX; private double calculatedWidth;
        private void CalculateStartAndEnd(bool isAutoScroll)
        {
            double offsetByHScroll = this.asTracker.GetOffsetDueToHScroll();
            double offsetByVScroll = this.asTracker.GetOffsetDueToVScroll();
            double originalLeft = _renderer.OriginalLeft;
            if (!isAutoScroll)
            {
                if (asTracker.HasPaged)
                {
                    if (originalLeft < 0)
                    {
                        // we need to be extra careful not to mess beyond the leftmost boundary of gantt chart.
                        if (deltaX<0)
                            calculatedX = _renderer.BarWidth + deltaX;
                        else
                            calculatedX = deltaX;
                    }
                    else
                        calculatedX = originalLeft + _renderer.BarWidth + deltaX;
                }
                else
                    calculatedX = originalLeft + deltaX + originalWidth;
                // For mouse moves the scroll offset is not added, while scroll callbacks keep the
                // last calculatedX and add the offset.
                offsetByHScroll = 0;
            }
            double canvasRigthAbsolute = calculatedX + offsetByHScroll;
            // Width is measured from the original left, so the start never moves during a resize.
            calculatedWidth = canvasRigthAbsolute - originalLeft;
            if (calculatedWidth < 0)
            {
                asTracker.StopTracking();
                return;
            }
            WorkTimeSchedule sch = _renderer.GetScheduleToPlotWith();
            double newDurationInHours =
                TimeComputingUtils.ConvertUnitsInBaseScaleTypeToDurationInHours(_renderer.BaseTimeScaleType, origianlStart,
                    originalLeft / _ganttControl.BaseTimeUnitWidth, canvasRigthAbsolute / _ganttControl.BaseTimeUnitWidth,
                    sch);

            TimeSpan newDurationInTimeSpan = TimeSpan.FromHours(
                newDurationInHours
                );

            // The duration is rounded to the control's time unit before being proposed.
            TimeSpan roundedTime = _ganttControl.RoundUp(newDurationInTimeSpan);
            SetProposedDuration(roundedTime);

            _renderer.ResizeCueBorder.Width = calculatedWidth;
            Canvas.SetLeft(
                _renderer.ResizeCueBorder,
                originalLeft
                );
        }

        public void EndTracking()
        {
            if (this.asTracker != null)
            {
                asTracker.EndTracking();
            }
        }

    }
}
