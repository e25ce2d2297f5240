using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Primitives;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.View;
using MelleRa.Windows.Controls.Gantt.Resources;
using MelleRa.Windows.Controls.Gantt.ValueConverters;


namespace MelleRa.Windows.Controls.Gantt{
	/// <summary>
	/// Represents a control that displays ItemsSource in a table.
	/// </summary>
	/// <remarks>
	/// Default columns are ID, Name, StartTime, EndTime, Effort, Progress, Resources and Predecessors.
	/// </remarks>
	public class GanttTable : GanttTableBase, IGanttTable, IGanttTableBase{

		/// <summary>
		/// Identifies the <see cref="IsDepLinesReadOnly"/> dependency property which indicates whether to suppress user editing dependency lines.
		/// </summary>
		public static readonly DependencyProperty IsDepLinesReadOnlyProperty =
			DependencyProperty.Register("IsDepLinesReadOnly", typeof(bool), typeof(GanttTable), new PropertyMetadata(false));

		/// <summary>
		/// Identifies the <see cref="IsEffortReadOnly"/> dependency property which indicates whether to suppress user editing effort.
		/// </summary>
		public static readonly DependencyProperty IsEffortReadOnlyProperty =
			DependencyProperty.Register("IsEffortReadOnly", typeof(bool), typeof(GanttTable), new PropertyMetadata(false));

		/// <summary>
		/// Identifies the <see cref="IsProgressPercentReadOnly"/> dependency property which indicates whether to suppress user editing progress percentage,
		/// </summary>
		public static readonly DependencyProperty IsProgressPercentReadOnlyProperty =
			DependencyProperty.Register("IsProgressPercentReadOnly", typeof(bool), typeof(GanttTable), new PropertyMetadata(false));

		/// <summary>
		/// Identifies the <see cref="IsStartTimesReadOnly"/> dependency property which indicates whether to suppress user editing start and end times.
		/// </summary>
		public static readonly DependencyProperty IsStartTimesReadOnlyProperty =
			DependencyProperty.Register("IsStartTimesReadOnly", typeof(bool), typeof(GanttTable), new PropertyMetadata(false));

		/// <summary>
		/// Identifies the <see cref="GanttResourcesProperty"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty GanttResourcesProperty =
			DependencyProperty.Register( "GanttResources", typeof(GanttResourcesCollection), typeof(GanttTable),
			new PropertyMetadata((PropertyChangedCallback)null ) );

		/// <summary>
		/// Cached on first access by GanttControl. A lookup that finds no ancestor leaves this
		/// null, so the walk is retried on each later access until the table sits inside a
		/// GanttControl.
		/// </summary>
		private GanttControl _gcontrol=null;


/// <summary>
/// Gets the GanttControl associated with this <see cref="GanttTable"/> control.
/// </summary>
/// <value>The GanttControl associated with this <see cref="GanttTable"/> control.</value>
protected GanttControl GanttControl{
	get{
		if (_gcontrol == null) _gcontrol = this.FindAncestor<GanttControl>();
		return _gcontrol;
	}
}

		private bool	_tloaded=false;
		private string _startTimeColumn = string.Empty;
		private string _endTimeColumn = string.Empty;

		/// <summary>
		/// Initializes a new instance of the <see cref="GanttTable"/> class.
		/// </summary>
		public GanttTable(){
			//DRAGDROP error under .Net3.5 service pack 1 https://connect.microsoft.com/VisualStudio/feedback/ViewFeedback.aspx?FeedbackID=359882
			EnableDropAsChild = false;
		}


		/// <summary>
		/// Gets or sets whether the dependency lines can be edited by the user.
		/// </summary>
		public bool IsDepLinesReadOnly{
			get { return (bool)GetValue(IsDepLinesReadOnlyProperty); }
			set { SetValue(IsDepLinesReadOnlyProperty, value); }
		}

		/// <summary>
		/// Gets or sets whether the Effort column can be edited by the user.
		/// </summary>
		public bool IsEffortReadOnly{
			get { return (bool)GetValue(IsEffortReadOnlyProperty); }
			set { SetValue(IsEffortReadOnlyProperty, value); }
		}

		/// <summary>
		/// Gets or sets whether the Progress column can be edited by the user.
		/// </summary>
		public bool IsProgressPercentReadOnly{
			get { return (bool)GetValue(IsProgressPercentReadOnlyProperty); }
			set { SetValue(IsProgressPercentReadOnlyProperty, value); }
		}

		/// <summary>
		/// Gets or sets whether the Start and End columns can be edited by the user.
		/// </summary>
		public bool IsStartTimesReadOnly{
			get { return (bool)GetValue(IsStartTimesReadOnlyProperty); }
			set { SetValue(IsStartTimesReadOnlyProperty, value); }
		}

		/// <summary>
		/// Determines whether drag drop should be row reordering or changing parents.
		/// </summary>
		public override bool EnableDropAsChild{
			// While a model is set and undo recording is on, drops always reorder rows and never
			// nest them, whatever the base setting says. This getter dereferences GanttControl, so
			// it needs the table to be inside a GanttControl.
			get{
				if (GanttControl.Model != null && GanttControl.ActionManager.EnableRecordingActions) return false; else return base.EnableDropAsChild;
			}
			set {
				base.EnableDropAsChild = value;
			}
		}

		/// <summary>
		/// Gets or sets the collection containing the GanttResources used by the project.
		/// </summary>
		/// <value>The GanttResources.</value>
		public GanttResourcesCollection GanttResources {
			get { return (GanttResourcesCollection)GetValue(GanttResourcesProperty); }
			set { SetValue(GanttResourcesProperty, value); }
		}

		/// <summary>
		/// Updates LocalizedString values
		/// </summary>
		public override void UpdateLocalizedStrings(){
			UpdateColHeadersText();
			base.UpdateLocalizedStrings();
		}


		/// <summary>
		/// The base load logic runs on every load, but the GanttControl is notified only on the
		/// first load, because _tloaded is never reset.
		/// </summary>
		protected override void OnLoaded(){
			base.OnLoaded ();
			if( _tloaded ) return;

			GanttControl control = this.FindAncestor<GanttControl>();
			if(control != null){
				control.NotifyGanttTableLoad(this);
			}
			_tloaded = true;
		}


	/// <summary>
	/// Gets or sets a string that represents the header of the "Start Time" column.
	/// </summary>
	public string StartTimeColumnHeaderText
	{

		// An empty or null override falls back to the localized text. Edit commits compare column
		// headers against this value, so it must match what UpdateColHeadersText put on the start
		// column.
		get
		{
			return ( string.IsNullOrEmpty( _startTimeColumn ) ) ? LocalizedStrings.GetLocalizedString( "StartTimeString" ) : _startTimeColumn;
		}

		set { _startTimeColumn = value; }

	}


	/// <summary>
	/// Gets or sets a string that represents the header of the "End Time" column.
	/// </summary>
	public string EndTimeColumnHeaderText
		{

		// Like the start header, an empty value falls back to the localized text. Commit detection
		// in OnCellEditEnding compares against this value.
		get
		{
			return (string.IsNullOrEmpty( _endTimeColumn )) ? LocalizedStrings.GetLocalizedString( "EndTimeString" ) : _endTimeColumn;
		}

		set { _endTimeColumn = value; }

	}



		/// <summary>
		/// Per-edit state. OnBeginningEdit resets it, and OnCellEditEnding sets it only when a
		/// start or end time cell commits.
		/// </summary>
		DataGridRow editingRow = null;
		bool timeEdited = false;
		protected override void OnBeginningEdit(DataGridBeginningEditEventArgs e) {
			base.OnBeginningEdit(e);
			editingRow = null; timeEdited=false;
		}

		/// <summary>
		/// The start and end columns are recognised by header text, so a custom header set after
		/// UpdateColHeadersText last ran makes the comparison fail and skips this handling.
		/// </summary>
		protected override void OnCellEditEnding(DataGridCellEditEndingEventArgs e) {
			base.OnCellEditEnding(e);

			// Only committed edits are handled. A cancelled edit leaves the activity untouched.
			if (e.EditAction == DataGridEditAction.Commit && ((e.Column.Header.ToString() == StartTimeColumnHeaderText) || e.Column.Header.ToString() == EndTimeColumnHeaderText)) {
				timeEdited = true;
				editingRow = e.Row;
				IActivity a = ((IActivityView)e.Row.DataContext).Activity;

				// Template columns wrap the picker in a ContentPresenter, so its first visual
				// child is checked as well as the editing element itself.
				FrameworkElement el = null;
				if (e.EditingElement is ContentPresenter) {
					el = VisualTreeHelper.GetChild(e.EditingElement, 0) as FrameworkElement;
				}
				// MinValue marks "no picker found". In that case the activity is not touched.
				DateTime value = DateTime.MinValue;
				if (e.EditingElement is DateTimePicker) {
					value = ((DateTimePicker)e.EditingElement).SelectedDateTime;
				} else if (e.EditingElement is DatePicker) {
					// A DatePicker with no date cleared falls back to today's date, with the kind
					// set to Utc.
					value = ((DatePicker)e.EditingElement).SelectedDate != null ? ((DatePicker)e.EditingElement).SelectedDate.Value : new DateTime(DateTime.Today.Ticks, DateTimeKind.Utc);
				} else if (el is DateTimePicker) {
					value = ((DateTimePicker)el).SelectedDateTime;
				} else if (el is DatePicker) {
					value = ((DatePicker)el).SelectedDate != null ?((DatePicker)el).SelectedDate.Value : new DateTime(DateTime.Today.Ticks, DateTimeKind.Utc);
				}

				CellChangeInfo changeInfo;
				if (value != DateTime.MinValue) {
					// The previous PreferredStartTime is saved in the change info's Tag, so
					// CreateAction can later undo to this value rather than to the bound old
					// value.
					if (e.EditingElement.Tag != null && e.EditingElement.Tag is CellChangeInfo) {
						changeInfo = e.EditingElement.Tag as CellChangeInfo;
						changeInfo.Tag = a.PreferredStartTime;
					}
					// A commit in the start column writes the picked value to PreferredStartTime,
					// and a commit in the end column writes it to EndTime.
					if (e.Column.Header.ToString() == EndTimeColumnHeaderText) a.EndTime = value;
					else a.PreferredStartTime = value;
				}
			}
		}

		protected override bool IsChangeTrackingEnabled(){ return true; }

		/// <summary>
		/// Property paths start with a nine-character prefix such as "Activity.", so Substring(9)
		/// yields the member name. A path shorter than nine characters throws here.
		/// </summary>
		internal override Undo.IAction CreateAction(CellChangeInfo changeInfo){
			IActivityView av = changeInfo.Source as IActivityView;
			string path = changeInfo.Property;
			string tmp = path.Substring(9);
			// For time changes, Tag holds the preferred start time that OnCellEditEnding saved,
			// and it is used as the undo target when present. Otherwise the bound old value is
			// used.
			if (tmp == "StartTime") return new SetStartTimeAction( GanttControl, av.Activity, (DateTime)changeInfo.GetCurrentValue(), (changeInfo.Tag==null) ? (DateTime)changeInfo.GetOldValue() : (DateTime)changeInfo.Tag, ((DateTime)(changeInfo.GetOldValue())), true);
			else if (tmp == "EndTime") return new SetEndTimeAction( GanttControl, av.Activity, (DateTime)changeInfo.GetCurrentValue(), (changeInfo.Tag == null) ? (DateTime)changeInfo.GetOldValue() : (DateTime)changeInfo.Tag, ((DateTime)(changeInfo.GetOldValue())), true);
			else if (path.IndexOf("Activity.") == 0) return new GenericActivityChangeActionInGrid(this.GanttControl.Model, av.Activity.ID, tmp, changeInfo.GetOldValue(), changeInfo.GetCurrentValue(), true);
			else return new GenericActivityViewChangeActionInGrid(GanttControl, this.GanttControl.Model, av.Activity.ID, path, changeInfo.GetOldValue(), changeInfo.GetCurrentValue(), true);

		}

		protected override void AddActionToManager(Undo.IAction action){
			GanttControl.ActionManager.RecordAction(action);
		}

		/// <summary>
		/// Expanding and collapsing goes through the action manager so it can be undone. Returning
		/// true tells the base class the click was handled here.
		/// </summary>
		internal override bool ProcessExpanderCueClick(bool curState, global::System.Windows.Controls.DataGridRow row){
			IActivityView c = row.DataContext as IActivityView;
			GanttControl.ActionManager.RecordAction(new ExpandCollapseActivityViewAction(GanttControl, c, !curState));
			return true;
		}


		DataGridColumn idCol;
		DataGridColumn nameCol;
		DataGridColumn startCol;
		DataGridColumn endCol;
		DataGridColumn effortCol;
		DataGridColumn progCol;
		DataGridColumn resCol;
		DataGridColumn predCol;

		/// <summary>
		/// When overridden in a derived class, is invoked whenever application code
		///    or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>.
		///    In simplest terms, this means the method is called just before a UI element
		///    displays in an application. For more information, see Remarks.
		/// </summary>
		public override void OnApplyTemplate(){
			// The default columns are captured by position, so the column order must stay ID,
			// Name, Start, End, Effort, Progress, Resources, Predecessors, with at least eight
			// columns present.
			idCol		= Columns[0];
			nameCol		= Columns[1];
			startCol	= Columns[2];
			endCol		= Columns[3];
			effortCol	= Columns[4];
			progCol		= Columns[5];
			resCol		= Columns[6];
			predCol		= Columns[7];

			// Each read-only switch locks its own columns.
			BindingOperations.SetBinding(startCol, DataGridColumn.IsReadOnlyProperty, new Binding("IsStartTimesReadOnly") { Source = this });
			BindingOperations.SetBinding(endCol, DataGridColumn.IsReadOnlyProperty, new Binding("IsStartTimesReadOnly") { Source = this });
			BindingOperations.SetBinding(effortCol, DataGridColumn.IsReadOnlyProperty, new Binding("IsEffortReadOnly") { Source = this });
			BindingOperations.SetBinding(progCol, DataGridColumn.IsReadOnlyProperty, new Binding("IsProgressPercentReadOnly") { Source = this });
			BindingOperations.SetBinding(predCol, DataGridColumn.IsReadOnlyProperty, new Binding("IsDepLinesReadOnly") { Source = this });

			UpdateColHeadersText();

			GanttControl gc = this.FindAncestor<GanttControl>();
			if (gc != null) gc.NotifyGanttTableTemplateApplied(this);

			base.OnApplyTemplate();
		}

		/// <summary>
		/// Needs OnApplyTemplate to have captured the columns first. Called before that, the column
		/// fields are null.
		/// </summary>
		void UpdateColHeadersText(){
			idCol.Header		= LocalizedStrings.GetLocalizedString("IDString");
			nameCol.Header		= LocalizedStrings.GetLocalizedString("NameString");
			startCol.Header		= this.StartTimeColumnHeaderText;
			endCol.Header		= this.EndTimeColumnHeaderText;
			effortCol.Header	= LocalizedStrings.GetLocalizedString("EffortString");
			// The progress header gets a percent sign, for example "Progress %".
			progCol.Header		= string.Format("{0} %", LocalizedStrings.GetLocalizedString("ProgressString"));
			resCol.Header		= LocalizedStrings.GetLocalizedString("ResourcesString");
			predCol.Header		= LocalizedStrings.GetLocalizedString("PredecessorsString");
		}


		/// <summary>
		/// Change highlighting is wired before the base call, so rows that are reused also pick up
		/// the current change list of their new activity.
		/// </summary>
		protected override void OnLoadingRow(DataGridRowEventArgs e){
			DataGridRow row = e.Row;
			SetupLatestPropChangesListListening( row );

			Binding b = new Binding( "IsParent" );
			b.Converter = new BoolToBoldConverter();
			row.SetBinding( DataGridRow.FontWeightProperty, b );


			if ( this.GanttBase.SyncRowBackgrounds )
			{
				// When the cells are not generated yet, background binding waits for the row's
				// Loaded event.
				if ( row.GetChild<DataGridCell>() == null )
					row.Loaded += new RoutedEventHandler( row_Loaded );
				else
					SetupBackgroundBindings( row );
			}

			base.OnLoadingRow(e);
		}



		#region LatestPropertyChanges support
		/// <summary>
		/// The row is stored in the list's Tag, so later change notifications can find the row
		/// without searching the UI.
		/// </summary>
		void SetupLatestPropChangesListListening( DataGridRow row )
		{
			IActivity act = ( row.DataContext as IActivityView ).Activity;
			act.LatestPropertyChanges.CollectionChanged += new NotifyCollectionChangedEventHandler( LatestPropertyChanges_CollectionChanged );
			act.LatestPropertyChanges.Tag = row;

			string pathPfx = "activity.";
			foreach ( string changedProp in act.LatestPropertyChanges )
			{
				// Property names are lower-cased and given the prefix "activity." to match the
				// lookup key used by GetColumnFromPropertyName.
				string path = pathPfx + changedProp.ToLower();
				DataGridColumn col = GetColumnFromPropertyName( path );
				if ( col != null ) SetCellHighlight( row, col );
			}
		}

		void LatestPropertyChanges_CollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
		{
			LatestPropertyChangesList list = sender as LatestPropertyChangesList;

			if ( e.OldItems != null )
			{
				// Removals are handled only while a row is still attached. After the row unloads,
				// the Tag is cleared and nothing is cleared here.
				if ( list.Tag != null )
				{
					ProcessPropertyChangeListCCNotification( list, e.OldItems, false );
				}
			}

			if ( e.NewItems != null )
			{
				ProcessPropertyChangeListCCNotification( list, e.NewItems, true );
			}
		}

		/// <summary>
		/// addedOrRemoved is true for added items, which set a highlight, and false for removed
		/// items, which clear it. It also decides whether GetMatchingRow may search the visible
		/// rows.
		/// </summary>
		void ProcessPropertyChangeListCCNotification( LatestPropertyChangesList list, System.Collections.IList items, bool addedOrRemoved )
		{
			DataGridRow row = null;
			string pathPfx = "activity.";
			foreach ( string changedProp in items )
			{
				string path = pathPfx + changedProp.ToLower();
				DataGridColumn col = GetColumnFromPropertyName( path );
				if (col != null)
				{
					// The row is looked up lazily, once per notification, and only when some
					// changed property maps to a column.
					if ( row == null )
					{
						row = GetMatchingRow( list, addedOrRemoved );
						if ( row == null )
						{
							Debug.WriteLine( "Time " + DateTime.Now + ". Unable to find a row for changes. Skipping processing of changed properties list." );
							break;
						}
					}

					if (addedOrRemoved)SetCellHighlight( row, col ); else ClearCellHighlight( row, col );
				}
			}
		}

		void ClearCellHighlight( DataGridRow row, DataGridColumn column )
		{
			DataGridCell dgc = GetDataGridCell( row, column );
			if ( dgc != null )
			{
				dgc.ClearValue( DataGridCell.BackgroundProperty );
			}
		}

		/// <summary>
		/// GetCellContent can return null for a column whose cell is not generated, which would
		/// make FindAncestor fail here.
		/// </summary>
		void ClearAllCellHighlights( DataGridRow row )
		{
			DataGridRow dgr = row;
			foreach ( DataGridColumn dataGridColumn in this.Columns )
			{
				FrameworkElement fe = dataGridColumn.GetCellContent( dgr );
				DataGridCell dgc = fe.FindAncestor<DataGridCell>();
				if ( dgc != null )
				{
					dgc.ClearValue( DataGridCell.BackgroundProperty );
				}
			}		
		}

		void SetCellHighlight( DataGridRow row, DataGridColumn column )
		{
			DataGridCell dgc = GetDataGridCell( row, column );
			if ( dgc != null )
			{
				//Establishing a light blue highlight for the cells for properties that have changed
				dgc.Background = new SolidColorBrush( Color.FromArgb( 255, 219, 228, 255 ) );
			}
		}

		DataGridCell GetDataGridCell( DataGridRow row, DataGridColumn column )
		{
			DataGridCell dgc = null;
			if ( column != null )
			{
				FrameworkElement fe = column.GetCellContent( row );
				if ( fe != null )
				{
					if ( fe.Parent is DataGridCell )
						dgc = fe.Parent as DataGridCell;
					else
						dgc = fe.FindAncestor<DataGridCell>();
				}
			}
			return dgc;
		}

		/// <summary>
		/// A stale Tag is dropped when the row has been recycled to another activity. Only when
		/// searchUI is true are the realised rows scanned, and a match is cached back into the Tag.
		/// </summary>
		DataGridRow GetMatchingRow( LatestPropertyChangesList list, bool searchUI ){
			DataGridRow row = null;
			if ( list.Tag != null )
			{
				row = list.Tag as DataGridRow;
				if ( row.DataContext != null && ! ( row.DataContext is IActivityView ) )
					return null;
				if (( row.DataContext == null ) || ( ((IActivityView)row.DataContext).Activity != list.ParentActivity ) )
					row = null;
			}

			// The condition reads as: row is null and searchUI is true.
			if( !( row != null || !searchUI ) )
			{
				foreach ( DataGridRow r in RowsPresenter.Children )
				{
					if ( r.DataContext != null && ( ( (IActivityView)r.DataContext ).Activity == list.ParentActivity ) )
					{
						list.Tag = r;
						row		 = r;
						break;
					}
				}
			}
			return row;
		}
		#endregion



		/// <summary>
		/// The handler is removed and the Tag cleared, so a row that is reused for another activity
		/// never receives highlight updates from this one.
		/// </summary>
		protected override void OnUnloadingRow( DataGridRowEventArgs e )
		{
			DataGridRow row = e.Row;
			GanttActivityView gav = row.DataContext as GanttActivityView;
			if ( gav != null )
			{
				IActivity act = gav.Activity;
				act.LatestPropertyChanges.CollectionChanged -= new NotifyCollectionChangedEventHandler( LatestPropertyChanges_CollectionChanged );
				if( act.LatestPropertyChanges.Tag != null )ClearAllCellHighlights( row );
				act.LatestPropertyChanges.Tag = null;

				gav.ClearValue( GanttActivityView.BackgroundProperty );
				gav.ClearValue( GanttActivityView.SelectionFillProperty );
				gav.ClearValue( GanttActivityView.SelectionFillOpacityProperty );
			}

			// Removing the handler is harmless when it was never added.
			row.Loaded -= new RoutedEventHandler( row_Loaded );
			base.OnUnloadingRow( e );
		}

		void row_Loaded( object sender, RoutedEventArgs e )
		{
			DataGridRow row = sender as DataGridRow;
			SetupBackgroundBindings( row );
		}

		void SetupBackgroundBindings( DataGridRow row )
		{
			SetupBackgroundBindingsCommon( row, row.DataContext as GanttActivityView,
				GanttActivityView.BackgroundProperty, GanttActivityView.SelectionFillProperty, GanttActivityView.SelectionFillOpacityProperty );
		}



#region Reordering within GanttTable support
		/// <summary>
		/// invoked after the dragging operation is complete
		///  if the drag/dropcaused parent of an activity to change, then after the MoveRow the new parent's childList may
		///  no longer contain the activitiys at the same indices. this will clear the Selection. 
		/// </summary>
		/// <param name="previousSelectedItems"></param>
		public override void PostDrag( List<object> previousSelectedItems )
		{
			// Selection is rebuilt from the saved items, because a change of parent can move them
			// to other indices. Items that are no longer in the flat list are dropped.
			if( SelectedItems != null )
				SelectedItems.Clear();

			GanttFlatActivitiesList itemsSource = this.ItemsSource as GanttFlatActivitiesList;
			foreach ( IActivityView a in previousSelectedItems )
			{
				if( (itemsSource).IndexOf(a) != -1) 
					SelectedItems.Add( a );
			}

		}


		/// <summary>
		/// This method is used when moving sections of the Gantt grid as nested activities.
		/// </summary>
		/// <param name="start">The start.</param>
		/// <param name="count">The count.</param>
		/// <param name="dest">The dest.</param>
		public void InsertRowsAsChild( int start, int count, int dest )
		{
			InsertRowsAsChildInternal( start, count, dest, false );
		}

		internal override void DoInsertRowsAsChild( int start, int count, int dest )
		{
			InsertRowsAsChildInternal( start, count, dest, true );
		}

		/// <summary>
		/// When createAction is true, the move is recorded through the action manager for undo.
		/// Otherwise it is applied directly.
		/// </summary>
		internal void InsertRowsAsChildInternal( int start, int count, int dest, bool createAction )
		{
			GanttControl gc = this.FindAncestor<GanttControl>();

			//This outer using block implements an optimization. Inside the block Display PropertyChanges are not dispatched
			//for the GanttProjectSummary Duration
			int newStartRowIndex;
			int newDestRowIndex;
			// Inside this block, display property changes, for example to the summary duration,
			// are held back until the move finishes.
			using ( DelayUpdates du = new DelayUpdates() )
			{				
				IActivityView parent = gc.ActivityViews[dest];
				// For an expanded parent with children, the rows go below its last descendant, so
				// they become its last children.
				if ( parent.Activity.ChildActivities.Count > 0 && parent.IsExpanded ) {
					int lastDescIdx = gc.GetIndexOfLastDescendant( parent );
					// A move is refused when the parent's last descendant is inside the moved
					// range, because that would nest the rows under themselves.
					if ( lastDescIdx >= start && lastDescIdx <= start + count - 1 ) return;
					if ( createAction ) {
						DoMoveRows( start, count, lastDescIdx );
					} else {
						gc.MoveRows( start, count, lastDescIdx, parent, out newStartRowIndex, out newDestRowIndex );
						// Here newStartRowIndex holds the count of rows actually moved. Zero means
						// nothing changed in the UI.
						if ( newStartRowIndex > 0 ) //if the move did not cause rows to be moved there is nothing to update in UI
							PostMove( start, newStartRowIndex, newDestRowIndex );
					}
				}
				else
				{
					gc.MoveRows( start, count, dest, (IActivityView)null, out newStartRowIndex, out newDestRowIndex );
					if (newStartRowIndex > 0)
					{
						//PostMove will move the ActivityView rows in the UI. 
						int newActStartRowIdx = PostMove( start, newStartRowIndex, newDestRowIndex );
						// Each moved row's indent is saved, so only rows still at their original
						// level get indented once. Rows pulled in under a parent that was already
						// indented are skipped.
						int[] origRowIndents = new int[newStartRowIndex];
						//storing the indent levels lets us get away with only MoveRow, no Indent level changes.
						for ( int i = 0; i < newStartRowIndex; i++ ) origRowIndents[i] = gc.ActivityViews[i + newActStartRowIdx].IndentLevel;

						int curIdx = newActStartRowIdx;
						// If Indent changes the row count, for example by creating a group, i is
						// moved back by the change to keep the loop aligned. For example, a count
						// going from 10 to 11 gives i += -2.
						for (int i=newActStartRowIdx;i<newActStartRowIdx+newStartRowIndex;i++)
						{
							int curCount = gc.ActivityViews.Count;
							if ( gc.ActivityViews[curIdx].IndentLevel == origRowIndents[i - newActStartRowIdx] )
							{
								gc.Indent( gc.ActivityViews[curIdx] );
								//In Smart Data mode (GanttProjectActivity) Indent can cause a group activity to be created and the UI rearranged. process accordingly
								if ( curCount == gc.ActivityViews.Count )
									curIdx++;
								else
								{
									//adjust i to account for the size change
									i += ( curCount - gc.ActivityViews.Count-1);
								}
							}
							else curIdx++;
						}
					}
				}
			}
		}

#endregion
		
		
#region Row Moving using RowDrag&Dop feature
		/// <summary>
		/// Moves the rows.
		/// </summary>
		/// <param name="start">The start.</param>
		/// <param name="count">The count.</param>
		/// <param name="insertBelowIndex">Index of the insert below.</param>
		public void MoveRows( int start, int count, int insertBelowIndex )
		{
			int adjCount, adjDest;
			MoveRows( start, count, insertBelowIndex, null, out adjCount, out adjDest);
		}

		RowDragDropTracker _dndTracker;

		internal override void DoMoveRows( int start, int count, int insertBelowIndex )
		{
			this.GanttControl.ActionManager.RecordAction( new MoveRowsAction( this.GanttControl, start, count, insertBelowIndex ) );
		}

		internal  void MoveRows( int start, int count, int insertBelowIndex, IActivityView parentHint, out int adjustedCount, out int adjustedDest )
		{
			GanttControl gc;
			using (DelayUpdates du = new DelayUpdates())
			{
				gc = this.FindAncestor<GanttControl>();
				gc.MoveRows(start,count,insertBelowIndex, parentHint, out adjustedCount, out adjustedDest);
				if (adjustedCount >0) {
					PostMove(start, adjustedCount, adjustedDest );
				}
			}
		}


		/// <summary>
		/// When the view was within two rows of the bottom, it is scrolled to the top first and
		/// then to the moved block, so the rows land visible.
		/// </summary>
		private int PostMove( int start, int adjustedCount, int adjustedDest ){
			GanttFlatActivitiesList list = this.ItemsSource as GanttFlatActivitiesList;

			bool scrolledToBottom = false;
			if ( VerticalScrollBar.Value > VerticalScrollBar.Maximum - RowHeight * 2 )
				scrolledToBottom = true;

			if ( scrolledToBottom )
				ScrollIntoView( list[0], null );
	
			//PROBLEM: In special cases PropertyChangeList.Move causes row recycling when moving UP and 
			//Revealing an already collapsed node. Workaround is to move the row below instead of the selected row0. WPF then does not
			//recycle the Row.Class (but still re-generates all containers and triggers post move Actions
			adjustedDest++;

			int newfirst	= list.Move( start, adjustedCount, adjustedDest );
			if ( scrolledToBottom ) {
				ScrollIntoView( list[newfirst + adjustedCount - 1], null );
				ScrollIntoView( list[newfirst], null );
			}

			return newfirst;
		}
#endregion

		public override void OnBeforeDragStart( int start, int count )
		{
			base.OnBeforeDragStart( start, count );

			// The selection must be one contiguous block before the drag count is reported, so the
			// gaps are filled in first.
			FlattenSelection();			
			GanttControl gc = this.FindAncestor<GanttControl>();
			gc.OnBeforeDragStart( start, SelectedItems.Count );
		}

		void FlattenSelection()
		{
			int startIdx = Int32.MaxValue;
			int endIdx = Int32.MinValue;
			GanttFlatActivitiesList list = this.ItemsSource as GanttFlatActivitiesList;

			//ensure multiple sel rows are flattened to cover the gap
			foreach ( IActivityView av in SelectedItems )
			{
				int idx = list.IndexOf( av );
				if ( idx < startIdx ) startIdx = idx;
				if ( idx > endIdx ) endIdx = idx;
			}

			// A selection is non-contiguous when it has fewer items than its span. For example,
			// rows 2 and 5 cover a span of 4 but hold only 2 items.
			if ( SelectedItems.Count < ( ( endIdx - startIdx ) + 1 ) )
			{
				// Filling gaps needs more than one selected row, so single selection mode throws
				// instead.
				if ( this.SelectionMode == DataGridSelectionMode.Single )
					throw new Exception( "Dragging feature requires selecting multiple rows, but the SelectionMode is set to Single. This is not supported. Set SelectionMode to Multiple or turn on dragging feature." );
				for ( int i = startIdx; i <= endIdx; i++ )
				{
					IActivityView av = list[i];
					if ( !SelectedItems.Contains( av ) ) SelectedItems.Add( av );
				}
			}
		}


		DataGridSelectionMode	IGanttTable.SelectionMode{ get{ return this.SelectionMode; } set{ this.SelectionMode = value; } }

		event System.Windows.Controls.SelectionChangedEventHandler IGanttTable.SelectionChanged
								{ add{ SelectionChanged += value; } remove{ SelectionChanged -= value; } }
		
		event EventHandler IGanttTable.LayoutUpdated
								{ add{ LayoutUpdated += value; } remove{ LayoutUpdated -= value; } }

		object			IGanttTable.SelectedItem	{ get{ return this.SelectedItem; } set{ this.SelectedItem = value; } }
		System.Collections.IList IGanttTable.SelectedItems { get{ return this.SelectedItems;} }
		double			IGanttTableBase.RowHeaderWidth	{ get{ return this.RowHeaderWidth; } set{ this.RowHeaderWidth = value; } }
		double			IGanttTableBase.ColumnHeaderHeight { get{ return this.ColumnHeaderHeight; } set{ this.ColumnHeaderHeight = value; } }

		System.Collections.IEnumerable IGanttTableBase.ItemsSource { get{ return this.ItemsSource; } }
		
	}



 }
