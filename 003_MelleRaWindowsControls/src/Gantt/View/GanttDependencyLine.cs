/*
 * Draws one dependency arrow between two Gantt bars as a polyline whose points are worked out from
 * the linked IDependencyView. Setting the control's content to an IDependencyView sets
 * DependencyView, which moves the VerticalPositionChanged subscription. Constructor bindings pull
 * start and end times, visibility and row height from that view and the chart. They also turn
 * PolylinePoints into line and arrow geometry through converters. Redraws go through OnUpdateUI
 * and the IUIUpdateable callbacks to OnRecomputeLocation, which queues at most one UpdatePosition
 * on the dispatcher and only after the template is applied. Hover and related-item changes flip
 * HighlightChanged so the highlight converter runs again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using MelleRa.Windows.Controls.Gantt.UIConverters;
using MelleRa.Windows.Controls.Gantt.ValueConverters;
using MelleRa.Windows.Controls.Gantt.Utils;
using System.Windows.Threading;


namespace MelleRa.Windows.Controls.Gantt.View
{
	public class GanttDependencyLine : GanttChartViewItemBase, IUIUpdateable
	{
		/// <summary>
		/// Filled by binding from IsHighlighted through BoolToHighlightEffectConverter, so it
		/// follows the highlight state without being set by hand.
		/// </summary>
		public static readonly DependencyProperty HighlightEffectProperty =
DependencyProperty.Register("HighlightEffect", typeof(Effect), typeof(GanttDependencyLine), new PropertyMetadata((PropertyChangedCallback)null));



		/// <summary>
		/// Its value carries no meaning. Each flip makes the binding to IsHighlighted run
		/// DepLineHighlightChangedToBoolConverter again, and that converter is given this line.
		/// </summary>
		public static readonly DependencyProperty HighlightChangedProperty =
		  DependencyProperty.Register("HighlightChanged", typeof(bool), typeof(GanttDependencyLine), new PropertyMetadata(true));


		public static readonly DependencyProperty IsHighlightedProperty =
			DependencyProperty.Register("IsHighlighted", typeof(bool), typeof(GanttDependencyLine), new PropertyMetadata(false));



		/// <summary>
		/// Bound to DependencyView.IsRelatedItemHighlighted; each change flips HighlightChanged so
		/// IsHighlighted is evaluated again.
		/// </summary>
		public static readonly DependencyProperty IsRelatedItemHighlightedProperty =
			DependencyProperty.Register("IsRelatedItemHighlighted", typeof(bool), typeof(GanttDependencyLine), new UIPropertyMetadata(false, IsRelatedItemHighlightedChanged));







		public static readonly DependencyProperty PathStyleProperty =
			DependencyProperty.Register("PathStyle", typeof(Style), typeof(GanttDependencyLine), new PropertyMetadata((PropertyChangedCallback)null));

		/// <summary>
		/// The default metadata holds one PointCollection shared by every instance, so the
		/// constructor gives each line its own. UpdatePosition assigns a fresh collection on every
		/// run instead of editing this one.
		/// </summary>
		public static readonly DependencyProperty PolylinePointsProperty =
			DependencyProperty.Register("PolylinePoints", typeof(PointCollection), typeof(GanttDependencyLine), new PropertyMetadata(new PointCollection()));

		/// <summary>
		/// Produced from PolylinePoints by PointsToArrowLinePathConverter; ArrowGeometry below
		/// comes from the same points through a different converter.
		/// </summary>
		public static readonly DependencyProperty PolylineGeometryProperty =
			DependencyProperty.Register("PolylineGeometry", typeof(Geometry), typeof(GanttDependencyLine), new PropertyMetadata((PropertyChangedCallback)null));

		public static readonly DependencyProperty ArrowGeometryProperty =
			DependencyProperty.Register("ArrowGeometry", typeof(Geometry), typeof(GanttDependencyLine), new PropertyMetadata((PropertyChangedCallback)null));

		public static readonly DependencyProperty RowHeightProperty =
			DependencyProperty.Register("RowHeight", typeof(double), typeof(GanttDependencyLine), new PropertyMetadata((double)0, PropertyChangedCallback));

		/// <summary>
		/// Changing the view unhooks VerticalPositionChanged from the old view and hooks it on the
		/// new one.
		/// </summary>
		public static readonly DependencyProperty DependencyViewProperty =
			DependencyProperty.Register("DependencyView", typeof(IDependencyView), typeof(GanttDependencyLine), new PropertyMetadata(null, DependencyViewChanged));

		private GanttDependenciesControl _gdc;
		private GanttDependenciesControl GDC
		{
			get { return _gdc; }
		}

		/// <summary>
		/// True between OnMouseEnter and OnMouseLeave.
		/// </summary>
		internal bool _mouseHover = false;

		/// <summary>
		/// Set on every mouse move and cleared after each right-button press; processUp becomes
		/// true when a right press follows a move.
		/// </summary>
		private bool processDown = false;
		private bool processUp = false;

		private int call = 0;

		/// <summary>
		/// The parent serves both as the dependencies control and, cast to GanttChartRows, as the
		/// source of the chart's row height. IsTemplateApplied starts false, which keeps
		/// OnRecomputeLocation from doing anything until OnApplyTemplate runs.
		/// </summary>
		public GanttDependencyLine(GanttDependenciesControl parent)
			: base(parent)
		{
			DefaultStyleKey = typeof(GanttDependencyLine);
			_gdc = parent;
			PolylinePoints = new PointCollection();

			// The parent's stroke is the fallback UpdateColors uses when no item-specific brush is
			// set.
			Binding binding2 = new Binding("DependencyLineBarStroke");
			binding2.Source = parent;
			SetBinding(DependencyLineBarStrokeProperty, binding2);

			Binding bindingForCustomColors = new Binding("DependencyLookBinding");
			bindingForCustomColors.Source = GanttBase;
			SetBinding(CustomColorBindingProperty, bindingForCustomColors);

			// Self-relative paths through DependencyView, so StartTime, EndTime, Visibility and
			// IsRelatedItemHighlighted follow whichever view is current and stay unset while it is
			// null.
			Binding binding3 = new Binding("DependencyView.StartTime");
			binding3.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
			SetBinding(StartTimeProperty, binding3);

			Binding binding4 = new Binding("DependencyView.EndTime");
			binding4.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
			SetBinding(EndTimeProperty, binding4);

			Binding binding5 = new Binding("RowHeight");
			binding5.Source = ((GanttChartRows)parent).GC;
			SetBinding(RowHeightProperty, binding5);

			Binding binding6 = new Binding("DependencyView.Visibility");
			binding6.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
			SetBinding(VisibilityProperty, binding6);

			// Both geometry bindings read the same PolylinePoints, so one assignment updates the
			// line and its arrowhead together.
			Binding binding7 = new Binding("PolylinePoints");
			binding7.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
			binding7.Converter = new PointsToArrowLinePathConverter();
			SetBinding(PolylineGeometryProperty, binding7);

			Binding binding8 = new Binding("PolylinePoints");
			binding8.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
			binding8.Converter = new PointsToArrowGeometryConverter();
			SetBinding(ArrowGeometryProperty, binding8);

			Binding binding9 = new Binding("HighlightChanged");
			binding9.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
			binding9.Converter = new DepLineHighlightChangedToBoolConverter(this);
			SetBinding(IsHighlightedProperty, binding9);

			Binding binding10 = new Binding("IsHighlighted");
			binding10.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
			binding10.Converter = new BoolToHighlightEffectConverter();
			SetBinding(HighlightEffectProperty, binding10);

			Binding binding11 = new Binding("DependencyView.IsRelatedItemHighlighted");
			binding11.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
			SetBinding(IsRelatedItemHighlightedProperty, binding11);

			IsTemplateApplied = false;

			// Run here and again in OnContentChanged. The color data source comes from
			// DependencyView, which is only known once content arrives.
			UpdateColorBinding();
		}

		protected override DependencyProperty GetItemSpecificLookProperty()
		{
			return DependencySpecificLookProperty;
		}

		/// <summary>
		/// Both the data source and the converter parameter are the view's DataSource, or null
		/// while no view is attached.
		/// </summary>
		protected override object GetDataSourceForColorBinding()
		{
			if (DependencyView == null)
				return null;
			return DependencyView.DataSource;
		}

		protected override object GetConverterParamForColorBinding()
		{
			if (DependencyView == null)
				return null;
			return DependencyView.DataSource;
		}

		public Effect HighlightEffect
		{
			get { return (Effect)GetValue(HighlightEffectProperty); }
			set { SetValue(HighlightEffectProperty, value); }
		}

		public bool HighlightChanged
		{
			get { return (bool)GetValue(HighlightChangedProperty); }
			set { SetValue(HighlightChangedProperty, value); }
		}

		public bool IsHighlighted
		{
			get { return (bool)GetValue(IsHighlightedProperty); }
			set { SetValue(IsHighlightedProperty, value); }
		}

		public bool IsRelatedItemHighlighted
		{
			get { return (bool)GetValue(IsRelatedItemHighlightedProperty); }
			set { SetValue(IsRelatedItemHighlightedProperty, value); }
		}


		/// <summary>
		/// The new value is ignored; the flip only forces the highlight converter to run again.
		/// </summary>
		private static void IsRelatedItemHighlightedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((GanttDependencyLine)d).HighlightChanged = !((GanttDependencyLine)d).HighlightChanged;
		}

		public Style PathStyle
		{
			get { return (Style)GetValue(PathStyleProperty); }
			set { SetValue(PathStyleProperty, value); }
		}


		public PointCollection PolylinePoints
		{
			get { return (PointCollection)GetValue(PolylinePointsProperty); }
			set { SetValue(PolylinePointsProperty, value); }
		}

		public Geometry PolylineGeometry
		{
			get { return (Geometry)GetValue(PolylineGeometryProperty); }
			set { SetValue(PolylineGeometryProperty, value); }
		}

		public Geometry ArrowGeometry
		{
			get { return (Geometry)GetValue(ArrowGeometryProperty); }
			set { SetValue(ArrowGeometryProperty, value); }
		}

		public double RowHeight
		{
			get { return (double)GetValue(RowHeightProperty); }
			set { SetValue(RowHeightProperty, value); }
		}

		public IDependencyView DependencyView
		{
			get { return (IDependencyView)GetValue(DependencyViewProperty); }
			set { SetValue(DependencyViewProperty, value); }
		}

		private static void DependencyViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (e.OldValue != null) ((GanttDependencyLine)d).UnsubscribeToEvents(e.OldValue as IDependencyView);
			if (e.NewValue != null) ((GanttDependencyLine)d).SubscribeToEvents(e.NewValue as IDependencyView);
		}

		/// <summary>
		/// Private property; its change callback, ItemSpecificColorsChanged, is expected to lead to
		/// UpdateColors.
		/// </summary>
		private static readonly DependencyProperty DependencySpecificLookProperty =
			DependencyProperty.Register("DependencySpecificLook", typeof(DependencySpecificLook), typeof(GanttDependencyLine), new PropertyMetadata(null, ItemSpecificColorsChanged));

		protected DependencySpecificLook DependencySpecificLook
		{
			get { return (DependencySpecificLook)GetValue(DependencySpecificLookProperty); }
			set { SetValue(DependencySpecificLookProperty, value); }
		}

		/// <summary>
		/// An item-specific LineBrush wins over the parent's DependencyLineBarStroke. When no item
		/// style is given, ClearValue removes any style set earlier instead of keeping it.
		/// </summary>
		protected override void UpdateColors()
		{
			if (DependencySpecificLook != null && DependencySpecificLook.LineBrush != null)
			{
				ResolvedBarStroke = DependencySpecificLook.LineBrush;
			}
			else
			{
				ResolvedBarStroke = DependencyLineBarStroke;
			}
			if (DependencySpecificLook != null && DependencySpecificLook.DependencyLinePathStyle != null)
			{
				PathStyle = DependencySpecificLook.DependencyLinePathStyle;
			}
			else
				ClearValue(PathStyleProperty);
		}

		private void SubscribeToEvents(IDependencyView view)
		{
			view.VerticalPositionChanged += view_VerticalPositionChanged;
		}
		private void UnsubscribeToEvents(IDependencyView view)
		{
			view.VerticalPositionChanged -= view_VerticalPositionChanged;
		}
		/// <summary>
		/// A vertical move of either linked item means the line's endpoints must be recomputed.
		/// </summary>
		void view_VerticalPositionChanged(object sender, EventArgs e)
		{
			OnUpdateUI();
		}

		/// <summary>
		/// DependencyView is set inside a DelayUpdates scope. Content that is not an
		/// IDependencyView clears it, which drops the event hook. The color binding is then rebuilt
		/// against the new DataSource.
		/// </summary>
		protected override void OnContentChanged(object oldContent, object newContent)
		{
			base.OnContentChanged(oldContent, newContent);
			using (new DelayUpdates())
			{
				if (newContent != null && newContent is IDependencyView)
					DependencyView = newContent as IDependencyView;
				else
					DependencyView = null;
			}
			UpdateColorBinding();
		}

		/// <summary>
		/// The view's highlight is set first, then HighlightChanged is flipped so the converter
		/// sees the new state.
		/// </summary>
		protected override void OnMouseEnter(MouseEventArgs e)
		{
			_mouseHover = true;
			base.OnMouseEnter(e);
			if (DependencyView != null)
				DependencyView.IsHighlighted = true;
			HighlightChanged = !HighlightChanged;
		}

		protected override void OnMouseLeave(MouseEventArgs e)
		{
			_mouseHover = false;
			base.OnMouseLeave(e);
			if (DependencyView != null)
				DependencyView.IsHighlighted = false;
			HighlightChanged = !HighlightChanged;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			processDown = true;
			base.OnMouseMove(e);
		}

		protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
		{
			try
			{
				if (processDown == true)
					processUp = true;
				// The right press is marked handled before base runs; processDown is cleared in
				// finally even if base throws.
				e.Handled = true;
				base.OnMouseRightButtonDown(e);
			}
			finally
			{
				processDown = false;
			}
		}

		private bool IsTemplateApplied
		{
			get;
			set;
		}

		/// <summary>
		/// The first moment a recompute is allowed; earlier calls to OnRecomputeLocation return
		/// early.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			IsTemplateApplied = true;
			OnUpdateUI();
		}

		/// <summary>
		/// Where an end task sits relative to the rows currently shown.
		/// </summary>
		private enum DepActivityVisState
		{
			Visible,
			ScrolledOutUp,
			ScrolledOutDown,
			Unknown,
		}
		/// <summary>
		/// Both ends default to Visible, so an end whose row index is neither -1 nor -2 keeps that
		/// state.
		/// </summary>
		private class ActStates
		{
			public DepActivityVisState StartActState = DepActivityVisState.Visible;
			public DepActivityVisState EndActState = DepActivityVisState.Visible;
		}

		/// <summary>
		/// Row index -2 gives Unknown. Index -1 means the task has no shown row, so its sort order
		/// is compared with the top and bottom shown rows. Example: Top 10, Bottom 30,
		/// StartTaskSortOrder 5 gives ScrolledOutUp, 40 gives ScrolledOutDown. A sort order of -1
		/// gives Unknown.
		/// </summary>
		private void DetermineActVisStates(ActStates actStates)
		{
			if (DependencyView.StartRowIndex == -2)
				actStates.StartActState = DepActivityVisState.Unknown;
			else if (DependencyView.StartRowIndex == -1)
			{
				if (DependencyView.StartTaskSortOrder == -1)
					actStates.StartActState = DepActivityVisState.Unknown;
				else if (DependencyView.StartTaskSortOrder < DependencyView.TopRowSortOrder)
					actStates.StartActState = DepActivityVisState.ScrolledOutUp;
				else if (DependencyView.StartTaskSortOrder > DependencyView.BottomRowSortOrder)
					actStates.StartActState = DepActivityVisState.ScrolledOutDown;
				else if (DependencyView.StartTaskSortOrder >= DependencyView.TopRowSortOrder && DependencyView.StartTaskSortOrder <= DependencyView.BottomRowSortOrder)
					actStates.StartActState = DepActivityVisState.Visible;
				else
					actStates.StartActState = DepActivityVisState.Unknown;
			}

			if (DependencyView.EndRowIndex == -2)
				actStates.EndActState = DepActivityVisState.Unknown;
			else if (DependencyView.EndRowIndex == -1)
			{
				if (DependencyView.EndTaskSortOrder == -1)
					actStates.EndActState = DepActivityVisState.Unknown;
				else if (DependencyView.EndTaskSortOrder < DependencyView.TopRowSortOrder)
					actStates.EndActState = DepActivityVisState.ScrolledOutUp;
				else if (DependencyView.EndTaskSortOrder > DependencyView.BottomRowSortOrder)
					actStates.EndActState = DepActivityVisState.ScrolledOutDown;
				else if (DependencyView.EndTaskSortOrder >= DependencyView.TopRowSortOrder && DependencyView.EndTaskSortOrder <= DependencyView.BottomRowSortOrder)
					actStates.EndActState = DepActivityVisState.Visible;
				else
					actStates.EndActState = DepActivityVisState.Unknown;
			}
		}

		/// <summary>
		/// Only a negative startY for an end that is not Visible is moved. ScrolledOutUp puts it 20
		/// px above the top, ScrolledOutDown 20 px below cntHeight, and Unknown makes it equal
		/// endY. Example: row -1, RowHeight 20, no offset gives startY -10.
		/// </summary>
		private double GetAdjustedStartY(double startY, ActStates actStates, double cntHeight, double endY)
		{
			if (startY < 0 && actStates.StartActState != DepActivityVisState.Visible)
			{
				if (actStates.StartActState == DepActivityVisState.ScrolledOutUp)
					startY = - 20;
				else if (actStates.StartActState == DepActivityVisState.ScrolledOutDown)
					startY = cntHeight + 20;
				else
					startY = endY;
			}
			return startY;
		}

		/// <summary>
		/// Same as GetAdjustedStartY for the end point, except that endY equal to 0 also qualifies.
		/// </summary>
		private double GetAdjustedEndY(double endY, ActStates actStates, double cntHeight, double startY)
		{
			if (endY <= 0 && actStates.EndActState != DepActivityVisState.Visible)
			{
				if (actStates.EndActState == DepActivityVisState.ScrolledOutUp)
					endY = - 20;
				else if (actStates.EndActState == DepActivityVisState.ScrolledOutDown)
					endY = cntHeight + 20;
				else
					endY = startY;
			}
			return endY;
		}

		/// <summary>
		/// Detour for a finish-to-start arrow whose target lies left of the source: 5 px right,
		/// half a row toward the target, back to 14 px left of endX, then vertical. In the
		/// cross-row cases endX loses 7 and endY moves half a row away from the start. Example:
		/// RowHeight 20, startY 50, target row center 10: the caller made endY 20, and here it
		/// returns to 10.
		/// </summary>
		private void InsertPointsToGoAroundBarForFS(PointCollection pc, double startX, double startY, 
			ref double endX, ref double endY)
		{
			if (endY == startY)
			{
				pc.Add(new Point(OptimizedX(startX + 5), startY));
				pc.Add(new Point(OptimizedX(startX + 5), startY + RowHeight / 2));
				pc.Add(new Point(OptimizedX(endX - 9), startY + RowHeight / 2));
				pc.Add(new Point(OptimizedX(endX - 9), endY));
			}
			else if (endY < startY)
			{
				endX = endX - 7;
				endY = endY - RowHeight / 2;
				pc.Add(new Point(OptimizedX(startX + 5), startY));
				pc.Add(new Point(OptimizedX(startX + 5), startY - RowHeight / 2));
				pc.Add(new Point(OptimizedX(endX - 14), startY - RowHeight / 2));
				pc.Add(new Point(OptimizedX(endX - 14), endY));
			}
			else if (endY > startY)
			{
				endX = endX - 7;
				endY = endY + RowHeight / 2;
				pc.Add(new Point(OptimizedX(startX + 5), startY));
				pc.Add(new Point(OptimizedX(startX + 5), startY + RowHeight / 2));
				pc.Add(new Point(OptimizedX(endX - 14), startY + RowHeight / 2));
				pc.Add(new Point(OptimizedX(endX - 14), endY));
			}
		}

		/// <summary>
		/// True while an UpdatePosition call is queued, so repeated requests before it runs add no
		/// second call.
		/// </summary>
		private bool onRefreshIsInCue = false;

		/// <summary>
		/// Returns without work when there is no view, the line is collapsed, the template is
		/// missing, either time is unset or the visible range is empty. Under chart virtualization
		/// the points are cleared at once, so nothing is drawn until the queued UpdatePosition
		/// runs.
		/// </summary>
		public void OnRecomputeLocation()
		{
			if (DependencyView == null || Visibility == Visibility.Collapsed || !IsTemplateApplied ||
				StartTime == DateTime.MinValue || EndTime == DateTime.MinValue || ViewStartTime == ViewEndTime)
				return;

			if (onRefreshIsInCue == true)
				return;

			onRefreshIsInCue = true;
			Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action( () =>
			{
				UpdatePosition();
				onRefreshIsInCue = false;
			}));
			
			if (GanttChart.UseChartVirtualization == true)
				PolylinePoints = new PointCollection();
		}

		/// <summary>
		/// If both rows are -1 the points are cleared but the method continues. Under
		/// virtualization, an end with no shown row sets IsShowingPartialLine and stops when both
		/// ends are off the same side or either is Unknown. Without virtualization acts stays all
		/// Visible, so the Y adjusters change nothing.
		/// </summary>
		private void UpdatePosition()
		{
			if (DependencyView == null) return;
			if (DependencyView.StartRowIndex == -1 && DependencyView.EndRowIndex == -1)
			{
				PolylinePoints = new PointCollection();
			}

			ActStates acts = new ActStates();
			// Off-screen ends scrolled below are placed relative to this height.
			double cntHeight = GDC.ActualHeight;
			if (GanttChart.UseChartVirtualization)
			{
				if (DependencyView.StartRowIndex == -1 || DependencyView.EndRowIndex == -1)
				{
					PolylinePoints = new PointCollection();
					DetermineActVisStates(acts);
					if (acts.StartActState == DepActivityVisState.ScrolledOutUp
						|| acts.StartActState == DepActivityVisState.ScrolledOutDown
						|| acts.EndActState == DepActivityVisState.ScrolledOutDown
						|| acts.EndActState == DepActivityVisState.ScrolledOutUp)
						DependencyView.IsShowingPartialLine = true;
					else
						DependencyView.IsShowingPartialLine = false;

					if ((acts.StartActState != DepActivityVisState.Visible && acts.StartActState == acts.EndActState)
						|| acts.StartActState == DepActivityVisState.Unknown
						|| acts.EndActState == DepActivityVisState.Unknown)
					{
						DependencyView.IsShowingPartialLine = false;
						return;
					}
				}
			}

			int startRowIndex = DependencyView.StartRowIndex;
			int endRowIndex = DependencyView.EndRowIndex;
			WorkTimeSchedule startItemSchedToUse = DependencyView.GetStartItemScheduleToPlotWith(WorkTimeSchedule);
			WorkTimeSchedule endItemSchedToUse = DependencyView.GetEndItemScheduleToPlotWith(WorkTimeSchedule);

			TimeScaleType timeScaleType = GanttBase.GetBTSTToRenderAgainst();
			double baseUnitWidth = GanttBase.GetBTUWToRenderAgainst();

			switch (DependencyView.DependencyType)
			{
			case DependencyType.FinishToStart:
				{
					// X is the number of base time units from ViewStartTime to the time, times the
					// unit width. Example: 3 units at 24 px gives 72.
					double startX = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(timeScaleType, ViewStartTime, StartTime, startItemSchedToUse) * baseUnitWidth;
					// Row center plus the virtualization offset. refStartY holds the value before
					// the item adjustment, so endY is counted in whole rows from the same base.
					// Example: rows 2 and 4, RowHeight 20: startY 50, endY 90.
					double startY = (startRowIndex * RowHeight) + (RowHeight / 2) + GanttBase.VirtualizationHeightOffset;
					double refStartY = startY;
					startY += DependencyView.StartItemYPosAdjustment;
					PointCollection pc = new PointCollection();
					double endY = refStartY + ((endRowIndex - startRowIndex) * RowHeight);

					startY = GetAdjustedStartY(startY, acts, cntHeight, endY);
					// An end with no shown row is clamped here before the half-row shift below,
					// then checked again before the last point.
					if (endRowIndex == -1)
						endY = GetAdjustedEndY(endY, acts, cntHeight, startY);

					pc.Add(new Point(OptimizedX(startX), startY));
					double endX = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(timeScaleType, ViewStartTime, EndTime, endItemSchedToUse) * baseUnitWidth;
					// The arrow stops at the near edge of the target bar instead of its center.
					// Example: endY 90 below startY 50 becomes 80.
					if (endY > startY) endY = endY - RowHeight / 2;
					else if (endY < startY) endY = endY + RowHeight / 2;
					endY += DependencyView.EndItemYPosAdjustment;

					if (endY != startY)
					{
						if (DependencyView.IsEndFixedShape == false)
							endX = endX + 7;
						// A fixed-shape target within 7 px of the start gets a small hook: 15 px
						// right, 10 px down, then to the target's X.
						if (endX >= startX - 7 && endX <= startX + 7 && DependencyView.IsEndFixedShape == true)
						{
							pc.Add(new Point(OptimizedX(startX + 15), startY));
							pc.Add(new Point(OptimizedX(startX + 15), startY + 10));
							pc.Add(new Point(OptimizedX(endX), startY + 10));
						}
						else if (endX < startX - 7)
						{
							InsertPointsToGoAroundBarForFS(pc, startX, startY, ref endX, ref endY);
						}
						else
							pc.Add(new Point(OptimizedX(endX), startY));
					}
					else
					{
						if (endX < startX)
						{
							InsertPointsToGoAroundBarForFS(pc, startX, startY, ref endX, ref endY);
						}
					}

					endY = GetAdjustedEndY(endY, acts, cntHeight, startY);
					pc.Add(new Point(OptimizedX(endX), endY));

					PolylinePoints = pc;
					break;
				}
			// Start to start: a vertical run 10 px left of the source start, then right to the
			// target start.
			case DependencyType.StartToStart:
				{
					double startX = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(timeScaleType, ViewStartTime, StartTime, startItemSchedToUse) * baseUnitWidth;
					double startY = (startRowIndex * RowHeight) + (RowHeight / 2) + GanttBase.VirtualizationHeightOffset;
					double refStartY = startY;
					startY += DependencyView.StartItemYPosAdjustment;
					PointCollection pc = new PointCollection();
					double endY = refStartY + ((endRowIndex - startRowIndex) * RowHeight);
					endY += DependencyView.EndItemYPosAdjustment;

					startY = GetAdjustedStartY(startY, acts, cntHeight, endY);
					pc.Add(new Point(OptimizedX(startX), startY));
					double endX = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(timeScaleType, ViewStartTime, EndTime, endItemSchedToUse) * baseUnitWidth;

					endY = GetAdjustedEndY(endY, acts, cntHeight, startY);
					if (endY != startY)
					{
						pc.Add(new Point(OptimizedX(startX - 10), startY));
						pc.Add(new Point(OptimizedX(startX - 10), endY));
					}

					pc.Add(new Point(OptimizedX(endX), endY));

					PolylinePoints = pc;
					break;
				}
			// Finish to finish: the vertical run sits 10 px right of whichever X is larger, so it
			// clears both bars.
			case DependencyType.FinishToFinish:
				{
					double startX = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(timeScaleType, ViewStartTime, StartTime, startItemSchedToUse) * baseUnitWidth;
					double startY = (startRowIndex * RowHeight) + (RowHeight / 2) + GanttBase.VirtualizationHeightOffset;
					double refStartY = startY;
					startY += DependencyView.StartItemYPosAdjustment;
					PointCollection pc = new PointCollection();
					double endY = refStartY + ((endRowIndex - startRowIndex) * RowHeight);
					endY += DependencyView.EndItemYPosAdjustment;

					startY = GetAdjustedStartY(startY, acts, cntHeight, endY);
					pc.Add(new Point(OptimizedX(startX), startY));
					double endX = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(timeScaleType, ViewStartTime, EndTime, endItemSchedToUse) * baseUnitWidth;

					endY = GetAdjustedEndY(endY, acts, cntHeight, startY);
					if (endY != startY)
					{
						if (endX < startX)
						{
							pc.Add(new Point(OptimizedX(startX + 10), startY));
							pc.Add(new Point(OptimizedX(startX + 10), endY));
						}
						else
						{
							pc.Add(new Point(OptimizedX(endX + 10), startY));
							pc.Add(new Point(OptimizedX(endX + 10), endY));
						}
					}

					pc.Add(new Point(OptimizedX(endX), endY));

					PolylinePoints = pc;
					break;
				}
			// When the target X is at or left of the source, the line goes across, then down to
			// half a row short of the target row. Otherwise it loops 10 px left of the start, half
			// a row down, 10 px past endX, then to endY.
			case DependencyType.StartToFinish:
				{
					double startX = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(timeScaleType, ViewStartTime, StartTime, startItemSchedToUse) * baseUnitWidth;
					double startY = (startRowIndex * RowHeight) + (RowHeight / 2) + GanttBase.VirtualizationHeightOffset;
					double refStartY = startY;
					startY += DependencyView.StartItemYPosAdjustment;
					PointCollection pc = new PointCollection();
					double endY = refStartY + ((endRowIndex - startRowIndex) * RowHeight);
					endY += DependencyView.EndItemYPosAdjustment;

					startY = GetAdjustedStartY(startY, acts, cntHeight, endY);
					pc.Add(new Point(OptimizedX(startX), startY));
					double endX = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(timeScaleType, ViewStartTime, EndTime, endItemSchedToUse) * baseUnitWidth;

					endY = GetAdjustedEndY(endY, acts, cntHeight, startY);
					if (endY != startY)
					{
						if (endX <= startX)
						{
							pc.Add(new Point(OptimizedX(endX), startY));
							double adjustedEndY = (endY > startY) ? endY - (RowHeight / 2) : endY + (RowHeight / 2);
							pc.Add(new Point(OptimizedX(endX), adjustedEndY));
						}
						else
						{
							pc.Add(new Point(OptimizedX(startX - 10), startY));
							pc.Add(new Point(OptimizedX(startX - 10), startY + (RowHeight / 2)));
							pc.Add(new Point(OptimizedX(endX + 10), startY + (RowHeight / 2)));
							pc.Add(new Point(OptimizedX(endX + 10), endY));
							pc.Add(new Point(OptimizedX(endX), endY));
						}
					}
					else
						pc.Add(new Point(OptimizedX(endX), endY));

					PolylinePoints = pc;
					break;
				}
			}
		}

		/// <summary>
		/// Clamps X to 50 px beyond either side of the view. Example: ViewWidth 800 turns 1000 into
		/// 850 and -300 into -50, so far-off points stay near the view.
		/// </summary>
		private double OptimizedX(double x)
		{
			if (x < -50) 
				return -50;
			else if (x > GanttChart.ViewWidth + 50)
				return GanttChart.ViewWidth + 50;
			return x;
		}

		/// <summary>
		/// Hands the update to DelayUpdateUtil; both IUIUpdateable callbacks end in
		/// OnRecomputeLocation.
		/// </summary>
		public override void OnUpdateUI()
		{
			DelayUpdateUtil.TryDelayedUpdate(this, null);
		}

		/// <summary>
		/// The tag is ignored; a partial update does the same work as a full one.
		/// </summary>
		void IUIUpdateable.PartialUpdate(object tag)
		{
			((IUIUpdateable)this).TotalUpdate();
		}

		void IUIUpdateable.TotalUpdate()
		{
			OnRecomputeLocation();
		}
	}
}
