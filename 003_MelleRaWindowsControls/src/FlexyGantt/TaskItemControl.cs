/*
 * Draws one task as a bar inside a row list of a flexible Gantt chart and lets the user move it or
 * resize either end with thumbs from its template. Its start and end times are mirrored from the
 * bound content through per-item copies of the row container's time bindings. Any change to them,
 * or to the visible time range or unit width, leads to a recompute that turns the times into a
 * pixel left and width on the row canvas. Moves are handed to a shared shift tracker and resizes
 * to a per-drag resize tracker, and resize results are written back and reported to the
 * FlexyGantt. When overlapping tasks are drawn with shrunk heights, the overlap blocks touching
 * the bar are refreshed after each drag or recompute, and the row list sets the bar's vertical
 * slot through UpdateTaskItem.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using MelleRa.Windows.Controls;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.Model;


namespace MelleRa.Windows.Controls.FlexyGantt
{
	/// <summary>
	/// Represents a visual element that will be rendered on a container control for display. 
	/// </summary>
	public class TaskItemControl : System.Windows.Controls.ContentControl, IUIUpdateable, IDisposable
	{

		/// <summary>
		/// The row list passed to the constructor; it supplies the cue borders, the overlap blocks
		/// and the work schedule used for plotting.
		/// </summary>
		private TasksListControl _parent;
		private FlexyGanttChartRows _parentContainer;
		/// <summary>
		/// Gets the parent of this control
		/// </summary>
		public TasksListControl ParentListControl
		{
			get
			{
				return _parent;
			}
		}

		/// <summary>
		/// Found by walking up the visual tree on first access and cached; while no ancestor is
		/// found it stays null and is searched again on the next access.
		/// </summary>
		private FlexyGanttChartRows ParentContainer
		{
			get
			{
				if (_parentContainer == null)
					_parentContainer = this.FindAncestor<FlexyGanttChartRows>();
				return _parentContainer;
			}
		}

		private MelleRa.Windows.Controls.Gantt.GanttChart _ganttChart;
		/// <summary>
		/// Same lazy ancestor lookup as ParentContainer; OnRecomputeLocation returns early while it
		/// is null.
		/// </summary>
		internal MelleRa.Windows.Controls.Gantt.GanttChart GanttChart
		{
			get
			{
				if (_ganttChart == null)
					_ganttChart = this.FindAncestor<MelleRa.Windows.Controls.Gantt.GanttChart>();
				return _ganttChart;
			}
		}

		private FlexyGantt _flexyGantt;
		/// <summary>
		/// Lazily found ancestor. Reading it also fills _flexyGantt, which the resize completion
		/// handlers read directly; the drag start handlers read this property through
		/// ProcessLeftMouseDown before those handlers run.
		/// </summary>
		internal FlexyGantt FlexyGantt
		{
			get
			{
				if (_flexyGantt == null)
					_flexyGantt = this.FindAncestor<FlexyGantt>();
				return _flexyGantt;
			}
		}


		private Panel tasksPanel;

		/// <summary>
		/// Dependency property that defines BarWidth
		/// </summary>
		public static readonly System.Windows.DependencyProperty BarWidthProperty = System.Windows.DependencyProperty.Register("BarWidth", typeof(double), typeof(TaskItemControl), new PropertyMetadata(0.0));

        /// <summary>
        /// Pixel width of the drawn bar, written by OnRecomputeLocation after clipping, rounding
        /// and the milestone rule; the resize cue border copies it when a resize starts.
        /// </summary>
        public double BarWidth
        {
            get { return (double)GetValue(BarWidthProperty); }
            set { SetValue(BarWidthProperty, value); }
        }

        /// <summary>
        /// Unclipped pixel left and width from the last recompute, taken before off-view parking,
        /// render clipping, rounding and the one-pixel minimum; GetShiftRectBounds compares
        /// CanvasLeft against OriginalLeft.
        /// </summary>
        internal double OriginalLeft { get; private set; }
        internal double OriginalWidth { get; private set; }
        /// <summary>
        /// The dependency property that maps to the CanvasLeft property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty CanvasLeftProperty = System.Windows.DependencyProperty.Register("CanvasLeft", typeof(double), typeof(TaskItemControl), new PropertyMetadata(0.0));

        /// <summary>
        /// Pixel offset of the bar from the row's left edge, measured from ViewStartTime; bars
        /// outside the view are parked at -10.
        /// </summary>
        public double CanvasLeft
        {
            get { return (double)GetValue(CanvasLeftProperty); }
            set { SetValue(CanvasLeftProperty, value); }
        }

        /// <summary>
        /// The dependency property that maps to the CanvasTop property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty CanvasTopProperty = System.Windows.DependencyProperty.Register("CanvasTop", typeof(double), typeof(TaskItemControl), new PropertyMetadata(0.0));

        /// <summary>
        /// Vertical offset of the bar within the row: MarginForBars for a lone bar, or its slot
        /// position when overlapping bars share the row.
        /// </summary>
        public double CanvasTop
        {
            get { return (double)GetValue(CanvasTopProperty); }
            set { SetValue(CanvasTopProperty, value); }
        }

        /// <summary>
        /// The dependency property that represents the Height property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty InternalHeightProperty = System.Windows.DependencyProperty.Register("InternalHeight", typeof(double), typeof(TaskItemControl), new PropertyMetadata(0.0));

        /// <summary>
        /// Drawn bar height; bound in the constructor to Height minus twice CanvasTop, and assigned
        /// directly by UpdateTaskItem.
        /// </summary>
        public double InternalHeight
        {
            get { return (double)GetValue(InternalHeightProperty); }
            set { SetValue(InternalHeightProperty, value); }
        }


        /// <summary>
        /// The dependency property that maps to the AdornerTemplate property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty AdornerTemplateProperty = System.Windows.DependencyProperty.Register("AdornerTemplate", typeof(DataTemplate), typeof(TaskItemControl), new PropertyMetadata(null));
        /// <summary>
        /// Gets or sets a the DataTemplate that will be used in adorning this TaskItemControl
        /// </summary>
        /// <remarks>You can use this property to border display information about the underlying data with presentation hooks.</remarks>
        public DataTemplate AdornerTemplate
        {
            get { return (DataTemplate)GetValue(AdornerTemplateProperty); }
            set { SetValue(AdornerTemplateProperty, value); }
        }

#region ViewTimeScale

        /// <summary>
        /// firstMouseEnter makes HookupThumbs run only on the first mouse entry; isLoaded keeps
        /// recomputes that happen before Loaded from refreshing overlap blocks.
        /// </summary>
        private bool firstMouseEnter = true;
        private bool isLoaded = false;
        /// <summary>
        /// Construct TaskItemControl with a specified parent
        /// </summary>
        /// <param name="parent"></param>
        public TaskItemControl(TasksListControl parent)
        {
            // for wpf
            this.DefaultStyleKey = typeof(TaskItemControl);

            _parent = parent;
            // Takes the first visual child of the parent's ItemsPresenter as the tasks panel, so
            // the parent's template must already be applied and its presenter must have a child
            // when this constructor runs.
            ItemsPresenter tlins = parent.GetChild<System.Windows.Controls.ItemsPresenter>(false);
            tasksPanel = VisualTreeHelper.GetChild(tlins, 0) as Panel;

            this.Focusable = false;

            this.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
            this.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;

            // View start, end and base unit width follow the row container; a change to any of
            // them runs ViewTimeChangedCallback, which asks for a new pixel layout without
            // refreshing overlap blocks.
            Binding binding = new Binding("StartTime");
            binding.Source = _parent.ParentContainer;
            this.SetBinding(ViewStartTimeProperty, binding);

            binding = new Binding("EndTime");
            binding.Source = _parent.ParentContainer;
            this.SetBinding(ViewEndTimeProperty, binding);

            binding = new Binding("BaseTimeUnitWidth");
            binding.Source = _parent.ParentContainer;
            this.SetBinding(BaseTimeUnitWidthProperty, binding);

            binding = new Binding("Height");
            binding.Source = _parent;
            this.SetBinding(System.Windows.FrameworkElement.HeightProperty, binding);

            // CanvasTop is set before the InternalHeight binding because
            // HeightToInternalHeightConverter reads it; with the default margin of 2, a row height
            // of 24 gives an InternalHeight of 20.
            CanvasTop = MarginForBars;
            binding = new Binding("Height");
            binding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            binding.Converter = new HeightToInternalHeightConverter(this);
            this.SetBinding(InternalHeightProperty, binding);

            // Starts with an empty template; Loaded or a later recompute may replace it with a
            // binding to the FlexyGantt's TaskItemAdornerTemplate.
            AdornerTemplate = new DataTemplate();

            Loaded += new RoutedEventHandler(TaskItemControl_Loaded);
        }
        /// <summary>
        /// Detaches the Loaded handler and the thumb handlers that HookupThumbs attached; the two
        /// resize thumbs share TaskResizeThumb_DragStarted, so it is removed from both. Thumbs stay
        /// null if the mouse never entered, and then nothing is detached from them.
        /// </summary>
        void IDisposable.Dispose()
        {
            Loaded -= new RoutedEventHandler(TaskItemControl_Loaded);

            if (DragThumb != null)
            {
                DragThumb.DragStarted -= DragThumb_DragStarted;
                DragThumb.DragDelta -= DragThumb_DragDelta;
                DragThumb.DragCompleted -= DragThumb_DragCompleted;
            }
            if (TaskResizeThumb != null)
            {
                TaskResizeThumb.DragStarted -= TaskResizeThumb_DragStarted;
                TaskResizeThumb.DragDelta -= TaskResizeThumb_DragDelta;
                TaskResizeThumb.DragCompleted -= TaskResizeThumb_DragCompleted;
            }
            if (TaskStartResizeThumb != null)
            {
                TaskStartResizeThumb.DragStarted -= TaskResizeThumb_DragStarted;
                TaskStartResizeThumb.DragDelta -= TaskStartResizeThumb_DragDelta;
                TaskStartResizeThumb.DragCompleted -= TaskStartResizeThumb_DragCompleted;
            }
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            // The flag is cleared before the lookup, so a template without named thumbs is not
            // searched again on later entries.
            if (firstMouseEnter)
            {
                firstMouseEnter = false;
                HookupThumbs();
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
			ProcessLeftMouseDown();
		}

		/// <summary>
		/// Selects the DataContext of the parent row list, not this item's own data; mouse-down and
		/// every drag start go through here.
		/// </summary>
		private void ProcessLeftMouseDown()
		{
			FlexyGantt.SelectItem(ParentListControl.DataContext);
        }

        /// <summary>
        /// The three thumbs are set by HookupThumbs and stay null until the first mouse entry, or
        /// for good if the template lacks them.
        /// </summary>
        private Thumb DragThumb { get; set; }

        private Thumb TaskResizeThumb { get; set; }
        private Thumb TaskStartResizeThumb { get; set; }
        private ContentPresenter AdornerPresenter { get; set; }

        public override void OnApplyTemplate()
        {
            AdornerPresenter = GetTemplateChild("adornerPresenter") as ContentPresenter;
            base.OnApplyTemplate();
        }

        /// <summary>
        /// Binds the adorner to the FlexyGantt's template only while that template is null at load
        /// time; when it is set, OnRecomputeLocation makes the binding instead. isLoaded then lets
        /// later recomputes refresh overlap blocks.
        /// </summary>
        private void TaskItemControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.FlexyGantt != null && this.FlexyGantt.TaskItemAdornerTemplate == null)
                InitAdornerBinding();
            isLoaded = true;
        }

        /// <summary>
        /// Collects thumbs below this control and matches them by name without regard to case:
        /// dragthumb moves the bar, resizethumb drags its end and resizestartthumb its start. Other
        /// thumbs are ignored, and if a name occurs twice the last one found wins.
        /// </summary>
        private void HookupThumbs()
        {
            List<Thumb> thmbs = new List<Thumb>();
            this.GetChildren<Thumb>(ref thmbs, false, false);
            if (thmbs.Count > 0)
            {
                foreach (Thumb t in thmbs)
                {
                    if (t.Name.ToLower() == "dragthumb")
                        DragThumb = t;
                    else if (t.Name.ToLower() == "resizethumb")
                        TaskResizeThumb = t;
                    else if (t.Name.ToLower() == "resizestartthumb")
                        TaskStartResizeThumb = t;
                }

                if (DragThumb != null)
                {
                    DragThumb.DragStarted += DragThumb_DragStarted;
                    DragThumb.DragDelta += DragThumb_DragDelta;
                    DragThumb.DragCompleted += DragThumb_DragCompleted;
                }
                if (TaskResizeThumb != null)
                {
                    TaskResizeThumb.DragStarted += TaskResizeThumb_DragStarted;
                    TaskResizeThumb.DragDelta += TaskResizeThumb_DragDelta;
                    TaskResizeThumb.DragCompleted += TaskResizeThumb_DragCompleted;
                }
                if (TaskStartResizeThumb != null)
                {
                    // Both resize thumbs share one DragStarted handler, which tells them apart by
                    // comparing the sender with TaskResizeThumb.
                    TaskStartResizeThumb.DragStarted += TaskResizeThumb_DragStarted;
                    TaskStartResizeThumb.DragDelta += TaskStartResizeThumb_DragDelta;
                    TaskStartResizeThumb.DragCompleted += TaskStartResizeThumb_DragCompleted;
                }
            }
        }

        /// <summary>
        /// Bind the adorner template for this item to default TaskItemAdornerTemplate
        /// </summary>
        private void InitAdornerBinding()
        {
            // The FlexyGantt's TaskItemAdornerTemplate passes through DataTemplateConverter before
            // it becomes this item's AdornerTemplate.
            Binding bind = new Binding("TaskItemAdornerTemplate");
            bind.Source = FlexyGantt;
            bind.Converter = new DataTemplateConverter();
            this.SetBinding(AdornerTemplateProperty, bind); 
        }

        
        /// <summary>
        /// Popup owned by the GanttChart that shows the resize tracker's values during a resize;
        /// null while no GanttChart ancestor is found.
        /// </summary>
        private Popup ResizeInfoPopup
        {
            get
            {
                if (GanttChart != null)
                    return GanttChart.ResizeInfoPopup;
                return null;
            }
        }
        
        /// <summary>
        /// Border owned by the row list that previews the bar's bounds during a resize; null
        /// without a parent list.
        /// </summary>
        internal Border ResizeCueBorder
        {
            get
            {
                if (ParentListControl != null)
                    return ParentListControl.ResizeCueBorder;
                return null;
            }
        }

        /// <summary>
        /// Exists only between a resize thumb's DragStarted and DragCompleted; OnRecomputeLocation
        /// reads it to hold back overlap refreshes once a resize has changed the bar, and the
        /// completion handlers return at once when it is null.
        /// </summary>
        private FlexyTaskResizeTracker _resizeTracker;

        /// <summary>
        /// Starts a resize at either end. The tracker is created first because the popup is
        /// positioned from it, the cue border is sized to the bar's present bounds, and the overlap
        /// block under the bar is captured before anything moves.
        /// </summary>
        private void TaskResizeThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            ListenToEscape();
            ProcessLeftMouseDown();
            bool isRight = sender == TaskResizeThumb;
            _resizeTracker = new FlexyTaskResizeTracker(this, isRight);

            if (ResizeCueBorder != null)
            {
                ResizeCueBorder.Width = BarWidth;
                Canvas.SetLeft(ResizeCueBorder, CanvasLeft);
                Canvas.SetTop(ResizeCueBorder, CanvasTop);
                ResizeCueBorder.Height = InternalHeight;
            }

            // The popup is shown only when a GanttChart supplies one; its DataContext is the
            // tracker, so its contents follow the tracker's values.
            if (ResizeInfoPopup != null)
            {
                _resizeTracker.AdjustPopupPosition();
                ResizeInfoPopup.DataContext = _resizeTracker;
                ResizeInfoPopup.IsOpen = true;
            }
            currentDelta = 0;
            ParentListControl.ResizeCueVisibility = Visibility.Visible;
            Focus();

            BeginUpdateOverlapTasks();
        }

        private void TaskResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Passes the horizontal change to the tracker; StartTime and EndTime are not set here
            // but in the completion handlers.
            currentDelta = e.HorizontalChange;
            _resizeTracker.ResizeTo(currentDelta);
        }

        private void TaskStartResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            currentDelta = e.HorizontalChange;
            // Besides the change, the tracker gets the proposed new left edge, the current
            // CanvasLeft plus the change: for CanvasLeft 120 and a change of -30 that is 90.
            _resizeTracker.ResizeStartTo(currentDelta, CanvasLeft + currentDelta);
        }

        private double currentDelta = 0, currentDeltaY = 0;

        /// <summary>
        /// Ends an end-side resize. Unless cancelled, the tracker's ProposedEnd is assigned to
        /// EndTime only when the FlexyGantt's UpdateEndTimeOnMove is set, but it is reported
        /// through NotifyTimeChange in either case together with the unchanged StartTime.
        /// </summary>
        private void TaskResizeThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (_resizeTracker == null) return;
            StopListeningToEscape();
            if (!e.Canceled)
            {
                DateTime newEnd = _resizeTracker.ProposedEnd;

                if (_flexyGantt.UpdateEndTimeOnMove)
                    EndTime = newEnd;

                _flexyGantt.NotifyTimeChange(DataContext, StartTime, newEnd, TaskTimeChangingType.ResizeAtEnd);
            }
            
            // The popup and cue are hidden and the tracker is ended and released on cancel as well
            // as on success.
            if (ResizeInfoPopup != null)
                ResizeInfoPopup.IsOpen = false;
            ParentListControl.ResizeCueVisibility = Visibility.Collapsed;

            _resizeTracker.EndTracking();
            _resizeTracker = null;

            // The block captured at drag start has its time length updated before
            // EndUpdateOverlapTasks refreshes it along with any block now intersecting the bar.
            if (currentBlock != null)
            {
                currentBlock.UpdateTimeLength();
            }


            EndUpdateOverlapTasks();
        }

        private void TaskStartResizeThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (_resizeTracker == null) return;
            StopListeningToEscape();

            if (!e.Canceled)
            {
                // EndTime is read before StartTime changes and assigned back afterwards inside one
                // DelayUpdates scope, so the end stays where it was whatever setting the start
                // does to it.
                DateTime end = EndTime;
                using (new DelayUpdates())
                {
                    StartTime = _resizeTracker.ProposedStart;
                    EndTime = end;
                }
                
                // Unlike the end-side handler, the new start is always assigned here before being
                // reported.
                _flexyGantt.NotifyTimeChange(DataContext, StartTime, EndTime, TaskTimeChangingType.ResizeAtStart);
            }
            
            if (ResizeInfoPopup != null)
                ResizeInfoPopup.IsOpen = false;
            ParentListControl.ResizeCueVisibility = Visibility.Collapsed;

            _resizeTracker.EndTracking();
            _resizeTracker = null;

            if (currentBlock != null)
            {
                currentBlock.UpdateTimeLength();
            }

            EndUpdateOverlapTasks();
        }

		
        /// <summary>
        /// Escape marks the key handled only when a drag was in fact cancelled, so otherwise it
        /// still reaches other handlers.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                if (CancelDrag())
                    e.Handled = true;
            }

            base.OnKeyDown(e);    
        }

        /// <summary>
        /// Checks the thumbs in the order end resize, move, start resize, so if more than one
        /// reports IsDragging the later one in that order is cancelled. Cancelling raises
        /// DragCompleted with Canceled set, which the completion handlers use to discard the
        /// change.
        /// </summary>
        private bool CancelDrag()
        {
            Thumb activeThumb = null;
            if (TaskResizeThumb != null && TaskResizeThumb.IsDragging)
                activeThumb = TaskResizeThumb;
            if (DragThumb != null && DragThumb.IsDragging)
                activeThumb = DragThumb;
            if (TaskStartResizeThumb != null && TaskStartResizeThumb.IsDragging)
                activeThumb = TaskStartResizeThumb;

            if (activeThumb != null)
            {
                activeThumb.CancelDrag();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Starts a move through the single global ShiftTracker, which then owns the bar's position
        /// until DragCompleted.
        /// </summary>
        private void DragThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            ListenToEscape();            
			ProcessLeftMouseDown();
            Thumb thumb = sender as Thumb;
            // The thumb's origin is mapped into this control's coordinates and its Y added to the
            // vertical offset, so the tracker gets the grab point relative to the bar, not the
            // thumb: a thumb 4 pixels down grabbed 3 pixels into it gives 7.
            var yOffset = thumb.TransformToVisual(this).Transform(new Point(0,0));
            ShiftTracker.Global.StartTracking(this, e.HorizontalOffset, e.VerticalOffset+yOffset.Y);
            currentDelta = currentDeltaY = 0;
            Focus();
            BeginUpdateOverlapTasks();
        }

        /// <summary>
        /// Both changes go to the shift tracker; as with resizing, the times are not set here.
        /// </summary>
        private void DragThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            currentDelta = e.HorizontalChange;
            currentDeltaY = e.VerticalChange;
            ShiftTracker.Global.MouseMovedTo(currentDelta, currentDeltaY);
        }

        /// <summary>
        /// The shift tracker is told whether the drag was cancelled; unlike the resize handlers,
        /// nothing is written to StartTime or EndTime here.
        /// </summary>
        private void DragThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            StopListeningToEscape();
            ShiftTracker.Global.EndTracking(e.Canceled);
            EndUpdateOverlapTasks();
        }


        /// <summary>
        /// Only with ShrinkHeight rendering: remembers the overlap block the bar intersects when a
        /// drag or resize starts, so EndUpdateOverlapTasks can refresh it after the bar has left
        /// it.
        /// </summary>
        private void BeginUpdateOverlapTasks()
        {
            if (FlexyGantt.OverlappedTasksRenderingOptimization == OverlappedTasksRenderingOptimization.ShrinkHeight)
            {
                // Drag and resize can only affect the intersects, not the records under us
                currentBlock = _parent.GetIntersectingBlock(this);
            }
        }

        private OverlappingBlock currentBlock = null;

        /// <summary>
        /// Refreshes the block captured at drag start and then every block intersecting the bar at
        /// its new place, so both the region it left and the one it entered are recomputed; outside
        /// ShrinkHeight mode nothing happens.
        /// </summary>
        private void EndUpdateOverlapTasks()
        {
            if (FlexyGantt.OverlappedTasksRenderingOptimization == OverlappedTasksRenderingOptimization.ShrinkHeight)
            {
                if (currentBlock != null)
                {
                    _parent.BlockIntact(new OverlappingBlock[] { currentBlock });
                    currentBlock = null;
                }
                //Drag and resize have no effect on the blocks we are part of, just the ones that intersect us.
                List<OverlappingBlock> intersects = _parent.GetIntersectingBlocks(this);
                if (intersects != null && intersects.Count > 0)
                {
                    _parent.BlockIntact(intersects.ToArray());
                }
            }
        }
        /// <summary>
        /// Adds an Escape handler to the first visual ancestor that has keyboard focus within it;
        /// if no ancestor has focus, no handler is added.
        /// </summary>
        private void ListenToEscape()
        {

            for (UIElement visParent = VisualTreeHelper.GetParent(this) as UIElement;
              visParent != null;
              visParent = VisualTreeHelper.GetParent(visParent) as UIElement)
            {
                if (visParent.IsKeyboardFocusWithin)
                {
                    visParent.PreviewKeyDown += visualParent_PreviewKeyDown;
                    break;
                }

            }
        }

        private void visualParent_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) CancelDrag();
        }

        /// <summary>
        /// Removes the handler from the first ancestor that has keyboard focus within it at drag
        /// end, which is the same ancestor ListenToEscape used only while focus has stayed within
        /// it.
        /// </summary>
        private void StopListeningToEscape()
        {

            for (UIElement visParent = VisualTreeHelper.GetParent(this) as UIElement;
              visParent != null;
              visParent = VisualTreeHelper.GetParent(visParent) as UIElement)
            {
                if (visParent.IsKeyboardFocusWithin)
                {
                    visParent.PreviewKeyDown -= visualParent_PreviewKeyDown;
                    break;
                }

            }
        }


#endregion             




        /// <summary>
        /// Rebuilds the time bindings for new content, except for the disconnected placeholder
        /// item, whose bindings would point at no real data.
        /// </summary>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);

            if (IsItemDisconnected(newContent))
                return;

            UpdateBindings();
        }


        /// <summary>
        /// WPF passes an instance of its internal MS.Internal.NamedObject type as content when an
        /// item container is disconnected; it is recognised by type name because the type is not
        /// public.
        /// </summary>
        private bool IsItemDisconnected(object item)
            {
                if (item.GetType().FullName.Equals("MS.Internal.NamedObject"))
                    return true;

                return false;
            }


        /// <summary>
        /// Template bindings taken from the row container, for plain tasks or for parent rows;
        /// their Mode decides whether edits through StartTime and EndTime are written back.
        /// </summary>
        private Binding _stSourceBinding;
        private Binding _etSourceBinding;

        /// <summary>
        /// For ordinary rows both task time bindings must be set on the container or an exception
        /// is thrown; for parent-type rows the parent bindings are used and may be null, in which
        /// case no binding is made and the times keep their last values.
        /// </summary>
        private void UpdateBindings()
        {
            if (!_parent.IsParentTypeRow)
            {
                if (_parent.ParentContainer.TaskStartTimeBinding == null)
                    throw new Exception("TaskStartTimeBinding is not set.");
                if (_parent.ParentContainer.TaskEndTimeBinding == null)
                    throw new Exception("TaskEndTimeBinding is not set.");

                _stSourceBinding = _parent.ParentContainer.TaskStartTimeBinding;
                _etSourceBinding = _parent.ParentContainer.TaskEndTimeBinding;
            }
            else
            {
                _stSourceBinding = _parent.ParentContainer.ParentTaskStartTimeBinding;
                _etSourceBinding = _parent.ParentContainer.ParentTaskEndTimeBinding;
            }



            // Delay screen updates until binding has been made
            using (DelayUpdates du = new DelayUpdates())
            {

                if (_stSourceBinding != null)
                {
                    // A new Binding is built for this item because its Source must be this item's
                    // Content; only Path, Converter and Mode are copied, so other settings on the
                    // configured binding, such as a converter parameter, are not carried over.
                    Binding stBinding = new Binding();
                    stBinding.Path = _stSourceBinding.Path;
                    stBinding.Converter = _stSourceBinding.Converter;
                    stBinding.Source = Content;
                    stBinding.Mode = _stSourceBinding.Mode;
                    this.SetBinding(BoundStartTimeProperty, stBinding);
                }
                if (_etSourceBinding != null)
                {
                    Binding etBinding = new Binding();
                    etBinding.Path = _etSourceBinding.Path;
                    etBinding.Converter = _etSourceBinding.Converter;
                    etBinding.Source = Content;
                    etBinding.Mode = _etSourceBinding.Mode;
                    this.SetBinding(BoundEndTimeProperty, etBinding);
                }
            }
        }

        /// <summary>
        /// True when edits made through StartTime should reach the data, that is for OneWayToSource
        /// or TwoWay; OneWay and the default mode, which is OneWay for BoundStartTime, leave the
        /// data alone.
        /// </summary>
        private bool IsStartTimeTwoWayBinding()
        {
            if (_stSourceBinding != null && (_stSourceBinding.Mode == BindingMode.OneWayToSource || _stSourceBinding.Mode == BindingMode.TwoWay))
                return true;
            return false;
        }

        private bool IsEndTimeTwoWayBinding()
        {
            if (_etSourceBinding != null && (_etSourceBinding.Mode == BindingMode.OneWayToSource || _etSourceBinding.Mode == BindingMode.TwoWay))
                return true;

            return false;
        }



        /// <summary>
        /// Gets or sets the ViewStartTime
        /// </summary>
        public DateTime ViewStartTime
        {
          get
          {
            return (DateTime)GetValue(ViewStartTimeProperty);
          }
          set
          {
            SetValue(ViewStartTimeProperty, value);
          }
        }

        /// <summary>
        /// Gets or sets the ViewEndTime
        /// </summary>
        public DateTime ViewEndTime
        {
          get
          {
            return (DateTime)GetValue(ViewEndTimeProperty);
          }
          set
          {
            SetValue(ViewEndTimeProperty, value);
          }
        }

        /// <summary>
        /// Gets or sets the BaseTimeUnitWidth
        /// </summary>
        public double BaseTimeUnitWidth
        {
          get
          {
            return (double)GetValue(BaseTimeUnitWidthProperty);
          }
          set
          {
            SetValue(BaseTimeUnitWidthProperty, value);
          }
        }


        /// <summary>
        /// The backing store of ViewStartTimeProperty DP
        /// </summary>
        public static readonly DependencyProperty ViewStartTimeProperty =
          DependencyProperty.Register("ViewStartTime", typeof(DateTime), typeof(TaskItemControl), new PropertyMetadata(DateTime.UtcNow, new PropertyChangedCallback(ViewTimeChangedCallback)));

        /// <summary>
        /// The backing store of ViewEndTimeProperty DP
        /// </summary>
        public static readonly DependencyProperty ViewEndTimeProperty =
          DependencyProperty.Register("ViewEndTime", typeof(DateTime), typeof(TaskItemControl), new PropertyMetadata(DateTime.UtcNow, new PropertyChangedCallback(ViewTimeChangedCallback)));

        /// <summary>
        /// The backing store of BaseTimeUnitWidthProperty DP
        /// </summary>
        public static readonly DependencyProperty BaseTimeUnitWidthProperty =
          DependencyProperty.Register("BaseTimeUnitWidth", typeof(double), typeof(TaskItemControl), new PropertyMetadata(0.0, new PropertyChangedCallback(ViewTimeChangedCallback)));

        /// <summary>
        /// The local start time that layout uses. Assigning a different value stores it, writes it
        /// back only when the start binding is OneWayToSource or TwoWay, to IActivity content
        /// through PreferredStartTime and StartTime and otherwise through BoundStartTime, then asks
        /// for a recompute and moves the row's cue. When that changes BoundStartTime,
        /// TimeChangedCallback also runs and calls OnTimeChanged again.
        /// </summary>
        public DateTime StartTime
        {
            get { return _localStartTime; }
            set 
            {
                if (_localStartTime != value)
                {
                    DateTime old = _localStartTime;
                    _localStartTime = value;

                    if (IsStartTimeTwoWayBinding())
                    {
                        if (Content is IActivity)
                        {
                            ((IActivity)Content).PreferredStartTime = value;
                            ((IActivity)Content).StartTime = value;
                        }
                        else
                            this.SetValue(BoundStartTimeProperty, value);
                    }
                    OnTimeChanged(true, _localStartTime, old);
                }
            }
        }

        /// <summary>
        /// Bound to the content's start time by UpdateBindings; changes from the data overwrite the
        /// local start time in TimeChangedCallback.
        /// </summary>
        public DateTime BoundStartTime
        {
            get { return (DateTime)GetValue(BoundStartTimeProperty); }
            set { SetValue(BoundStartTimeProperty, value); }
        }

        /// <summary>
        /// Works like StartTime, except that IActivity content gets no special case and the row cue
        /// is not moved.
        /// </summary>
        public DateTime EndTime
        {
            get { return _localEndTime; }
            set
            {
                if (_localEndTime != value)
                {
                    DateTime old = _localEndTime;
                    _localEndTime = value;

                    if (IsEndTimeTwoWayBinding())
                    {
                        this.SetValue(BoundEndTimeProperty, value);
                    }

                    OnTimeChanged(false, _localEndTime, old);
                }
            }
        }

        public DateTime BoundEndTime
        {
            get { return (DateTime)GetValue(BoundEndTimeProperty); }
            set { SetValue(BoundEndTimeProperty, value); }
        }

        /// <summary>
        /// Both default to DateTime.MinValue, the same starting value as the local times, so an
        /// item without bindings keeps MinValue at both ends.
        /// </summary>
        public static readonly DependencyProperty BoundStartTimeProperty = DependencyProperty.Register("BoundStartTime", typeof(DateTime), typeof(TaskItemControl), new PropertyMetadata(DateTime.MinValue, new PropertyChangedCallback(TimeChangedCallback)));
        public static readonly DependencyProperty BoundEndTimeProperty = DependencyProperty.Register("BoundEndTime", typeof(DateTime), typeof(TaskItemControl), new PropertyMetadata(DateTime.MinValue, new PropertyChangedCallback(TimeChangedCallback)));

        /// <summary>
        /// Called when the view start/end time or the base time unit width changes
        /// </summary>
        /// <param name="source"></param>
        /// <param name="args"></param>
        private static void ViewTimeChangedCallback(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            // needBlockUpdate is cleared so the recompute that follows a view change refreshes no
            // overlap blocks; TotalUpdate sets it back to true after any recompute.
            TaskItemControl tic = (TaskItemControl)source;
            tic.needBlockUpdate = false;
            DelayUpdateUtil.TryDelayedUpdate(tic, null);
        }

        /// <summary>
        /// Called when the underlying content is modified
        /// </summary>
        /// <param name="source"></param>
        /// <param name="args"></param>
        private static void TimeChangedCallback(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            TaskItemControl tic = (TaskItemControl)source;

            // Copies the changed bound value into the matching local field, so a change in the
            // data replaces any local edit, then reacts as a local change would.
            if (args.Property == BoundStartTimeProperty)
                tic._localStartTime = (DateTime)args.NewValue;
            if (args.Property == BoundEndTimeProperty)
                tic._localEndTime = (DateTime)args.NewValue;
            tic.OnTimeChanged((args.Property == BoundStartTimeProperty), (DateTime)args.NewValue, (DateTime)args.OldValue);
        }

        /// <summary>
        /// Asks for a recompute; a start change also tells the row list to move the cue for this
        /// row's DataContext from the old start to the new one.
        /// </summary>
        private void OnTimeChanged(bool startTime, DateTime newvalue, DateTime oldvalue)
        {
            DelayUpdateUtil.TryDelayedUpdate(this, null);
            if (startTime)
                ParentListControl.UpdateItemForCue(this.DataContext, newvalue, oldvalue);
        }

        /// <summary>
        /// Raised at the end of every recompute that gets past the DataContext and GanttChart
        /// checks.
        /// </summary>
        public event EventHandler LocationRecomputed;

        /// <summary>
        /// Width in pixels used for every item whose start equals its end; it is static, so
        /// changing it affects all items. Defaults to 14.
        /// </summary>
        public static double MilestoneWidth
        {
            get
            {
                return _milestoneWidth;
            }
            set
            {
                _milestoneWidth = value;
            }
        }

        /// <summary>
        /// Turns the times into pixels, using the chart's render time scale, unit width and the
        /// row's work schedule. Nothing happens without a DataContext or a GanttChart.
        /// </summary>
        private void OnRecomputeLocation()
        {
            if (this.DataContext == null || (GanttChart == null))
                return;
            FlexyGanttChartRows container = _parent.ParentContainer;
            var timeScaleToRenderAgainst = container.GC.GetBTSTToRenderAgainst();
            var baseTimeUnitWidthToRenderAgainst = container.GC.GetBTUWToRenderAgainst();
            WorkTimeSchedule WTS = ParentListControl.GetScheduleToPlotWith();
            // Left is the schedule-aware number of base units from ViewStartTime to StartTime
            // times the unit width, and width the units from StartTime to EndTime times the same:
            // with a unit width of 30, a start 2 units into the view and a 3-unit task, left is 60
            // and width 90.
            double left = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(timeScaleToRenderAgainst, ViewStartTime, StartTime, WTS) * baseTimeUnitWidthToRenderAgainst;
            double width = 0;
            // A task ending before it starts gets width 0 here; if it is visible, the one-pixel
            // minimum below still raises it to 1.
            if (EndTime < StartTime)
                width = 0;
            else
                width = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(timeScaleToRenderAgainst, StartTime, EndTime, WTS) * baseTimeUnitWidthToRenderAgainst;
            OriginalLeft = left;
            OriginalWidth = width;
            //Precompute rendering optimizations here
            if ((OriginalLeft + OriginalWidth < 0) || OriginalLeft > GanttChart.ViewWidth)   //left and right side clipping..
            {
                // Render off-area items to a fixed position outside the panel's bounds
                left = -10;
                width = 0;
            }
            else
            {
                // For visible bars the chart may report a narrower render range; when either end
                // differs and the clipped range is not empty, left and width are recomputed from
                // the clipped times.
                DateTime crs = GanttChart.GetBarRenderStartTime(StartTime);
                DateTime cre = GanttChart.GetBarRenderEndTime(EndTime);
                if ((crs != StartTime || cre != EndTime) && crs < cre)
                {
                    width = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(timeScaleToRenderAgainst, crs, cre, WTS) * baseTimeUnitWidthToRenderAgainst;//clipped;
                    left = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(timeScaleToRenderAgainst, ViewStartTime, crs, WTS) * baseTimeUnitWidthToRenderAgainst;//clipped;
                }

                // Must be at least 1 pixel in length
                if (width < 1)
                    width = 1;
            }
            // Rounds both edges when layout rounding is on. For left 10.4 and width 20.3, the
            // rounded left is 10 and rounding left plus width gives 31 instead of 30, so the width
            // becomes 21; when both ways agree, as for left 10.6 and width 20, left and width keep
            // their fractional values.
            if (UseLayoutRounding)
            {
                //This should make the line smoother
                double roundLeft = Math.Round(left);
                double roundRight = Math.Round(roundLeft + width);
                double doubleLeft = Math.Round(left + width);
                if (doubleLeft != roundRight)
                {
                    left = roundLeft;
                    width = doubleLeft - left;
                }
            }

            // A zero-length task becomes a milestone of MilestoneWidth centred on its start: with
            // the default 14 the left edge moves 7 pixels left. This runs after clipping and
            // rounding and replaces their width.
            if (StartTime == EndTime)
            {
                width = MilestoneWidth;
                left -= MilestoneWidth / 2.0;
            }

            CanvasLeft = left;
            BarWidth = width;

            // Overlap blocks are refreshed only after Loaded, when the recompute was not caused by
            // a view change, when this item is not the one the global shift tracker is moving,
            // and, during a resize, only while the tracker reports no change; the drag and resize
            // end handlers refresh the blocks instead.
            bool doRealBlockUpdate = true;
            if (ShiftTracker.Global.IsShifting && ShiftTracker.Global.TrackingTaskItemControl == this)
                doRealBlockUpdate = false;
            if (_resizeTracker != null)
            {
                doRealBlockUpdate = !_resizeTracker.HasChanged;
            }

            doRealBlockUpdate &= needBlockUpdate;
            if (isLoaded && doRealBlockUpdate)
            {
                List<OverlappingBlock> intersects = _parent.GetIntersectingBlocks(this);
                if (intersects != null)
                {
                    _parent.BlockIntact(intersects.ToArray());
                }
            }

            // Whenever the FlexyGantt has an item adorner template, the local value is cleared and
            // the binding to that template is made again on each recompute.
            if (this.FlexyGantt.TaskItemAdornerTemplate != null)
            {
                this.ClearValue(AdornerTemplateProperty);
                InitAdornerBinding();
            }

            if (LocationRecomputed != null)
                LocationRecomputed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Local copies of the times; layout reads these, not the bound properties, so an assigned
        /// time stays in effect even when the data is not bound two-way.
        /// </summary>
        private DateTime _localStartTime = DateTime.MinValue;
        private DateTime _localEndTime = DateTime.MinValue;
        /// <summary>
        /// False only between a view-time change and the end of the next recompute.
        /// </summary>
        private bool needBlockUpdate = true;
        private static double _milestoneWidth = 14;
        /// <summary>
        /// Turns the row height into the bar height by subtracting the top margin twice, once above
        /// and once below; CanvasTop is read when the conversion runs, so a later change to
        /// CanvasTop alone does not update the result.
        /// </summary>
        private class HeightToInternalHeightConverter : System.Windows.Data.IValueConverter
        {
            private TaskItemControl TIC { get; set; }
            public HeightToInternalHeightConverter(TaskItemControl tic)
            {
                TIC = tic;
            }
            #region IValueConverter Members

            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                double dvalue = (double)value;
                return dvalue - TIC.CanvasTop * 2;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }

            #endregion
        }

		#region IUIUpdateable Members

		/// <summary>
		/// The tag is ignored; a partial update recomputes everything.
		/// </summary>
		void IUIUpdateable.PartialUpdate(object tag)
		{
			((IUIUpdateable)this).TotalUpdate();
		}

		/// <summary>
		/// needBlockUpdate is reset in finally so a recompute that throws does not leave block
		/// refreshes off for later updates.
		/// </summary>
		void IUIUpdateable.TotalUpdate()
		{
			try
			{
                OnRecomputeLocation();
			}
			finally
			{
				needBlockUpdate = true;
			}
		}
		#endregion



        /// <summary>
        /// Shared by every item; the setter ignores values outside 0 to 5, so setting 6 keeps the
        /// previous margin.
        /// </summary>
        private static double marginForBars = 2.0;

        /// <summary>
        /// Gets or sets the margin around bars in the list (total margin is twice this property)
        /// </summary>
        /// <value>The margin in pixels, between 0 and 5.</value>
        /// <remarks>Defaults to 2 pixels</remarks>
        public static double MarginForBars
        {
            get
            {
                return marginForBars;
            }
            set
            {
                if (value < 0.0 || value > 5.0)
                    return;
                marginForBars = value;
            }
        }

        /// <summary>
        /// Called with the bar's slot in its overlap group. A lone bar gets the margin above and
        /// below; an overlapping bar is placed index times itemHeight plus the margin down and
        /// clamped to the row height: index 2 with itemHeight 8 and margin 2 gives 18, which a
        /// 16-pixel row clamps to 16. Data implementing ISupportsOverlapInfo is told the result,
        /// and setting InternalHeight here replaces the constructor's binding with a local value.
        /// </summary>
        internal void UpdateTaskItem(int index, double itemHeight, bool isOverlapping)
        {
            if (!isOverlapping)
            {
				CanvasTop = MarginForBars;
				InternalHeight = this.Height - MarginForBars * 2;
                var isOverlappingObject = this.DataContext as ISupportsOverlapInfo;
                if (isOverlappingObject != null)
                {
                    isOverlappingObject.IsOverlapping = false;
                }
			}
			else
			{                
                double proposedCanvasTop = (index * itemHeight) + MarginForBars;
                if (proposedCanvasTop < this.Height)
                {
                    CanvasTop = proposedCanvasTop;
                }
                else
                {                   
                    CanvasTop = this.Height;
                }
				InternalHeight = itemHeight;
                var isOverlappingObject = this.DataContext as ISupportsOverlapInfo;
                if (isOverlappingObject != null)
                {
                    isOverlappingObject.IsOverlapping = true;
                }
			}
        }


        /// <summary>
        /// Copies the shift bounds into the row list's connector cue border and makes it visible.
        /// </summary>
        internal void InitCueBorderBounds()
        {
            Rect bounds = GetShiftRectBounds();

            ParentListControl.CueBorderCanvasLeft = bounds.X;
            ParentListControl.CueBorderWidth = bounds.Width;
            ParentListControl.CueBorderCanvasTop = bounds.Y;
            ParentListControl.CueBorderHeight = bounds.Height;
            ParentListControl.ConnectorCueBorderVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Builds a rectangle spanning from where the bar was laid out to where it is now. When the
        /// bar sits right of OriginalLeft, the left edge is pulled back by that distance, capped at
        /// the chart's ActualWidth, and the width grows by the same amount: OriginalLeft 100,
        /// CanvasLeft 150 and width 40 give left 100 and width 90. Past ViewWidth the width grows
        /// again by the overflow, also capped: with ViewWidth 180 it becomes 100.
        /// </summary>
        internal Rect GetShiftRectBounds()
        {
            double newleft = CanvasLeft;
            double newwidth = BarWidth;
            double displacement = 0;

            if (CanvasLeft > OriginalLeft) // moving right, clamp the displacement to the visible width
            {
                displacement = CanvasLeft - OriginalLeft;
                if (displacement > GanttChart.ActualWidth)
                {
                    displacement = GanttChart.ActualWidth;
                }
                newleft -= displacement;
                newwidth += displacement;
            }
            if (newleft + newwidth > GanttChart.ViewWidth) // moving right off the end canvas area
            {
                displacement = (newleft + newwidth) - GanttChart.ViewWidth;
                if (displacement > GanttChart.ActualWidth) displacement = GanttChart.ActualWidth;
                newwidth += displacement;
            }
            return new Rect(){ Width = newwidth, X = newleft, Y = CanvasTop, Height = InternalHeight };
        }
    }
}
