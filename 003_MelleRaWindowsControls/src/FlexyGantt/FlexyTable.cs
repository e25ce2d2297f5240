using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Automation.Peers;
using System.Collections.Generic;
using System.Collections.Specialized;

using MelleRa.Windows.Controls.Gantt;
using MelleRa.Undo;
using MelleRa.Windows.Controls.Gantt.Utils;
using ValueConverters = MelleRa.Windows.Controls.Gantt.ValueConverters;


namespace MelleRa.Windows.Controls.FlexyGantt
{
    /// <summary>
    /// Custom BeforeExpand event handler.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="args">The <see cref="BeforeExpandEventArgs"/> instance containing the event data.</param>
    public delegate void BeforeExpandEventHandler(object sender, BeforeExpandEventArgs args);

    /// <summary>
    /// Event args for FlexyTableBeforeExpand event.
    /// </summary>
    public class BeforeExpandEventArgs : System.ComponentModel.CancelEventArgs
    {
        private FlexyNodeData _flexyNodeData;

        /// <summary>
        /// Gets the FlexyNodeData for the tree view item which is about to be expanded.
        /// </summary>
        /// <value>The FlexyNodeData.</value>
        public FlexyNodeData FlexyNodeData
        {
			get { return _flexyNodeData; }
			private set { _flexyNodeData = value; }
		}

		internal BeforeExpandEventArgs(FlexyNodeData fnd)
		{
			this.FlexyNodeData = fnd;
		}
    }

    /// <summary>
    /// Provide a similar Table control to use in FlexyGantt control.
    /// </summary>
    public class FlexyTable : GanttTableBase
    {
        /// <summary>
        /// Custom BeforeExpand event.
        /// </summary>
		public BeforeExpandEventHandler BeforeExpand;

        /// <summary>
        /// Identifies the RowHeightInternal dependency property.
        /// </summary>
        public static readonly DependencyProperty RowHeightInternalProperty = 
            DependencyProperty.Register("RowHeightInternal", typeof(double), typeof(FlexyTable), new PropertyMetadata(0.0d));


        /// <summary>
        /// Initializes a new instance of the <see cref="FlexyTable"/> class.
        /// </summary>
        public FlexyTable()
        {
            CanUserSortColumns = false;
            // These bindings have no Source, so they resolve against the DataContext. The
            // DataContext must expose FlatTreeItemsSource, IsReadOnly, CanUserReorderRows,
            // ComputedGridHeaderHeight and RowHeight.
            this.SetBinding(ItemsSourceProperty, new Binding("FlatTreeItemsSource"));
            this.SetBinding(IsReadOnlyProperty, new Binding("IsReadOnly"));
            this.SetBinding(CanUserReorderRowsProperty, new Binding("CanUserReorderRows"));
            this.SetBinding(ColumnHeaderHeightProperty, new Binding("ComputedGridHeaderHeight"));
            this.SetBinding(RowHeightProperty, new Binding("RowHeight"));
            // The frozen-row helper starts with a count of -1. No rows are pinned until
            // FrozenRowCount is first set to another value.
            _frozenRowsInfo = new FrozenRowsInfo(this);
        }

        /// <summary>
        /// Gets or sets the row height internal.
        /// </summary>
        /// <value>The row height internal.</value>
        private double RowHeightInternal
        {
            get { return (double)GetValue(RowHeightInternalProperty); }
            set { SetValue(RowHeightInternalProperty, value); }
        }

        /// <summary>
        /// Gets the flexy gantt containing this flexy table
        /// </summary>
        /// <value>The flexy gantt.</value>
        protected internal FlexyGantt FlexyGantt
        {
			get { return GanttBase as FlexyGantt; }
		}


        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code 
        /// or internal processes (such as a rebuilding layout pass) call ApplyTemplate
        /// In simplest terms, this means the method is called just before a UI element 
        /// displays in an application.
        /// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// The template can be applied before the table sits under a FlexyGantt. In that case
			// no ancestor is found and the notification is skipped.
			FlexyGantt parentGantt = this.FindAncestor<FlexyGantt>();
			if (parentGantt != null)
			{
				parentGantt.NotifyFlexyTableTemplateApplied(this);
			}
        }

        /// <summary>
        /// Raised when this visual object root connects to a parent element in an visual object tree. (Inherited from FrameworkElement.)
        /// </summary>
        protected override void OnLoaded()
        {
			base.OnLoaded();

			FlexyGantt parentGantt = this.FindAncestor<FlexyGantt>();
			if (parentGantt != null)
			{
				parentGantt.NotifyFlexyTableLoad(this);
			}
		}

        /// <summary>
        /// Raises the <see cref="E:LoadingRow" /> event.
        /// </summary>
        /// <param name="e">The <see cref="DataGridRowEventArgs"/> instance containing the event data.</param>
        protected override void OnLoadingRow(System.Windows.Controls.DataGridRowEventArgs e)
		{
			DataGridRow row = e.Row;
			Binding b = new Binding("IsParentType")
			{
				Converter = new ValueConverters.BoolToBoldConverter()
			};
			// Parent rows are shown in bold through IsParentType on the row's data item.
			row.SetBinding(FontWeightProperty, b);
			// Bind row height if a row height binding has been set on the dataGrid 
			if (FlexyGantt.RowHeightBinding != null)
			{
				// The table-wide RowHeight is cleared so that the per-row Height binding governs
				// instead. Each row gets its own copy of RowHeightBinding rather than sharing one
				// binding instance.
				this.ClearValue(System.Windows.Controls.DataGrid.RowHeightProperty);
				BindingBase rowHeightBinding = BindingUtils.CreateBindingCopy(FlexyGantt.RowHeightBinding, false);
                row.SetBinding(HeightProperty, rowHeightBinding);
			}


			// IMPORTANT: Binding should be set only once when row loads otherwise
			// could lead to severe performance issues.
			if (GanttBase.SyncRowBackgrounds)
			{
				// Cells may not be generated yet when the row starts loading. If none exist, the
				// background bindings wait for the row's Loaded event.
				if (row.GetChild<DataGridCell>(false) == null)
					row.Loaded += row_Loaded;
				else
					this.SetupBackgroundBindings(row);
			}
            base.OnLoadingRow(e);
		}

        /// <summary>
        /// Fires before a rows virtualized elements are discarded, which make them available for reuse. (Overrides <see cref="M:System.Windows.Controls.DataGrid.OnUnloadingRow(System.Windows.Controls.DataGridRowEventArgs)" />.)
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.Controls.DataGridRowEventArgs" /> instance containing the event data.</param>
        protected override void OnUnloadingRow(System.Windows.Controls.DataGridRowEventArgs e)
		{
			DataGridRow row = e.Row;
			FlexyNodeData fnd = row.DataContext as FlexyNodeData;
			if (fnd != null)
			{
				// Rows are recycled by virtualization. Clearing the tree item's brushes keeps a
				// reused row from carrying another item's background or selection look.
				fnd.TreeViewItem.ClearValue(FlexyTreeViewItem.BackgroundProperty);
				fnd.TreeViewItem.ClearValue(FlexyTreeViewItem.SelectionFillProperty);
				fnd.TreeViewItem.ClearValue(FlexyTreeViewItem.SelectionFillOpacityProperty);
			}
			row.ClearValue(HeightProperty);
			row.ClearValue(FontWeightProperty);
			// The handler is detached so a recycled row does not collect a second Loaded
			// subscription each time it is reused.
			row.Loaded -= row_Loaded;
			base.OnUnloadingRow(e);
		}

        /// <summary>
        /// Rows the loaded.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        void row_Loaded(object sender, RoutedEventArgs e)
		{
			DataGridRow row = sender as DataGridRow;
			this.SetupBackgroundBindings(row);
        }

        /// <summary>
        /// Setups the background bindings.
        /// </summary>
        /// <param name="row">The row.</param>
        private void SetupBackgroundBindings(DataGridRow row)
		{
            // The row's DataContext must be a FlexyNodeData. Any other object makes the cast null
            // and the TreeViewItem access throws.
            this.SetupBackgroundBindingsCommon(row, (row.DataContext as FlexyNodeData).TreeViewItem,
                FlexyTreeViewItem.BackgroundProperty, FlexyTreeViewItem.SelectionFillProperty, FlexyTreeViewItem.SelectionFillOpacityProperty);
        }

		private FrozenRowsInfo _frozenRowsInfo;
        /// <summary>
        /// Gets/Sets the number of rows to be frozen at the top of table's scrollable area.
        /// </summary>
		public int FrozenRowCount
		{
			get { return _frozenRowsInfo.FrozenRowCount; }
			set { _frozenRowsInfo.FrozenRowCount = value; }
		}


        /// <summary>
        /// Determines whether [is change tracking enabled].
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if [is change tracking enabled]; otherwise, <c>false</c>.
        /// </returns>
        protected override bool IsChangeTrackingEnabled()
		{
			return false;
		}

        /// <summary>
        /// Adds the action to manager.
        /// </summary>
        /// <param name="action">The action.</param>
        protected override void AddActionToManager(IAction action)
		{
			// For FlexyGantt, don't add actions to stack
			// As we will be adding the actions from FlexyGantt
		}

        /// <summary>
        /// Processes the expander cue anytime the cue's state changes to the opposite state.
        /// </summary>
        /// <returns>
        /// If the method returns true, the click is handled and the cue keeps its original state. 
        /// This can be used to stop expanding/collapsing a cue based on user-defined conditions.
        /// </returns>
        internal override bool ProcessExpanderCueClick(bool curState, DataGridRow row)
		{
			// The result is whatever OnBeforeExpand returns, which is the handler's Cancel flag.
			return OnBeforeExpand(row.DataContext as FlexyNodeData);
        }

        /// <summary>
        /// Called when [before expand].
        /// </summary>
        /// <param name="fnd">The FND.</param>
        /// <returns></returns>
        protected virtual bool OnBeforeExpand(FlexyNodeData fnd)
		{
			// With no handler attached the method returns false, the default of
			// CancelEventArgs.Cancel.
			if (this.BeforeExpand != null)
			{
				BeforeExpandEventArgs args = new BeforeExpandEventArgs(fnd);
				this.BeforeExpand(this, args);
				return args.Cancel;
			}
			return false;
		}

        /// <summary>
        /// Logic for internally moving rows of deep copies applicable only for FlexyGantt
        /// and cannot be handled for base Gantt as deep copy of elements would be
        /// different at each level and is much complex.
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="count">The count.</param>
        /// <param name="insertBelowIndex">Index of the insert below.</param>
        internal override void DoMoveRows(int start, int count, int insertBelowIndex)
		{
		}

        /// <summary>
        /// Logic for internally inserting rows of deep copies applicable only for FlexyGantt.
        /// Not required now. Kept to maintain symmetry with GanttTable.
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="count">The count.</param>
        /// <param name="dest">The dest.</param>
        internal override void DoInsertRowsAsChild(int start, int count, int dest)
		{
		}

        #region Class Frozen Rows
        /// <summary>
        /// The Flexy table functionality to freeze/pin rows to the top
        /// </summary>
		public class FrozenRowsInfo : System.Windows.Threading.DispatcherObject
		{
			/// <summary>
			/// -1 marks a count that was never set. Setting any different value for the first time
			/// runs Initialize rather than UpdateFrozenRows.
			/// </summary>
			private int _frozenRowCount = -1;
			public FrozenRowsInfo(FlexyTable flexyTable)
			{
				this.FlexyTable = flexyTable;
			}

			public bool IsRowsFrozen { get; private set; }

			private FlexyTable FlexyTable { get; set; }

			public int FrozenRowCount
			{
				get { return _frozenRowCount; }
				set
				{
					// Setting the same count again does nothing, so no rows are moved or rebuilt.
					if (_frozenRowCount == value)
						return;
					_frozenRowCount = value;
					if (this.IsRowsFrozen)
						this.UpdateFrozenRows();
					else
						this.Initialize();
				}
			}

			private int TopRowIndex { get; set; }

			FlatItemsSourceList FlatTreeItemsSource
			{
				get { return this.FlexyTable.FlexyGantt.FlatTreeItemsSource; }
			}

			List<FlexyNodeData> FrozenFlexyNodeDatas { get; set; }


			private void Initialize()
			{
				this.IsRowsFrozen = true;
				this.CreateFrozenRows();

				FlatTreeItemsSource.BeforeCollectionChange += FlatTreeItemsSource_BeforeCollectionChange;
				FlatTreeItemsSource.CollectionChanged += FlatTreeItemsSource_CollectionChanged;
				// The vertical scroll bar may not exist until the template and layout have run, so
				// the hookup is deferred to a later dispatcher cycle. If the scroll bar is still
				// null then, scrolling is never tracked.
				Dispatcher.BeginInvoke(new Action(() =>
				{
					if (this.FlexyTable.VerticalScrollBar != null)
						this.FlexyTable.VerticalScrollBar.ValueChanged += VerticalScrollBar_ValueChanged;
				}));
			}

			void FlatTreeItemsSource_BeforeCollectionChange(object sender, BeforeCollectionChangeEventArgs e)
			{
				// Internal moves also raise this event. They are ignored so that pinning does not
				// undo itself.
				if (_isUpdatingItemsInternally)
					return;
				if (!e.IsItemRemovedByIndex)
					return;
				this.RemoveFrozenRows();
			}

			private void CreateFrozenRows()
			{
				_isUpdatingItemsInternally = true;
				this.FrozenFlexyNodeDatas = new List<FlexyNodeData>();
				// The loop runs at most min(FrozenRowCount, item count) times. Each pass always
				// moves the current first item, so the first N items of the flat list get pinned.
				for (int i = 0; i < this.FrozenRowCount; i++)
				{
					if (i >= this.FlatTreeItemsSource.Count)
						break;

					// When the table is at the top, the destination is 0, so the row is taken from
					// index 0 and put back at 0. Otherwise the row goes to the last frozen slot.
					// For example, TopRowIndex 5 with 3 frozen rows gives index 7. Each pass then
					// pushes the earlier rows up one place, so they keep their order at 5, 6 and
					// 7.
					int destIndex = this.TopRowIndex;
					if (this.TopRowIndex > 0)
						destIndex = this.TopRowIndex + this.FrozenRowCount - 1;
					this.FreezeRow(destIndex);
				}
				_isUpdatingItemsInternally = false;
				this.IsRowsFrozen = true;
				this._isFrozenRowsUpdated = true;
			}

			private void FreezeRow(int destIndex)
			{
				FlexyNodeData fnd = this.FlatTreeItemsSource[0] as FlexyNodeData;
				FlatTreeItemsSource.Remove(fnd);
				// If the destination is past the end of the shortened list, the row is appended
				// instead of inserted.
				if (destIndex >= this.FlatTreeItemsSource.Count)
					FlatTreeItemsSource.Add(fnd);
				else
					FlatTreeItemsSource.Insert(destIndex, fnd);
				// Each node is recorded only once, even if it is moved again.
				if (!this.FrozenFlexyNodeDatas.Contains(fnd))
					this.FrozenFlexyNodeDatas.Add(fnd);
			}

			private void UpdateFrozenRows()
			{
				_isUpdatingItemsInternally = true;
				this.RemoveFrozenRows();
				this.CreateFrozenRows();
				_isUpdatingItemsInternally = false;
			}

			private void RemoveFrozenRows()
			{
				if (!this.IsRowsFrozen)
					return;
				_isUpdatingItemsInternally = true;
				// The loop walks backwards and puts each node at index 0. The last frozen node
				// goes in first, so the pinned rows end up at the top in their original order.
				for (int i = this.FrozenFlexyNodeDatas.Count - 1; i >= 0; i--)
				{
					FlexyNodeData fnd = this.FrozenFlexyNodeDatas[i];
					// A node that has left the flat list since it was pinned is skipped rather
					// than re-inserted.
					if (!this.FlatTreeItemsSource.Contains(fnd))
						continue;
					// i is always less than the list count, so this is always negative and is
					// clamped to 0.
					int destIndex = i - this.FrozenFlexyNodeDatas.Count;
					if (destIndex < 0)
						destIndex = 0;
					this.FlatTreeItemsSource.Remove(fnd);
					this.FlatTreeItemsSource.Insert(destIndex, fnd);
				}
				// The list is replaced, not cleared, so any other reference to the old list keeps
				// its contents.
				this.FrozenFlexyNodeDatas = new List<FlexyNodeData>();
				this.IsRowsFrozen = false;
				_isUpdatingItemsInternally = false;
			}

			bool _isFrozenRowsUpdated;
			bool _isUpdatingItemsInternally;
			void FlatTreeItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
			{
				if (_isUpdatingItemsInternally)
					return;
				// Any outside change marks the pinned rows as stale. The rebuild runs at
				// Background priority, so several changes in one cycle lead to a single rebuild.
				_isFrozenRowsUpdated = false;
				// Try to update frozen rows in background if not updated
				// with in next dispatcher cycle
				this.Dispatcher.BeginInvoke(new Action(() =>
				{
					if (!_isFrozenRowsUpdated)
						this.UpdateFrozenRows();
				}), System.Windows.Threading.DispatcherPriority.Background);
			}

			void VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
			{
				if (_isUpdatingItemsInternally)
					return;
				// Rebuilding and ScrollIntoView move the scroll bar again. The flag stops that
				// from re-entering this handler.
				_isUpdatingItemsInternally = true;
				// The scroll value is truncated to a whole row index. For example, 4.7 becomes row
				// 4.
				this.TopRowIndex = (int)e.NewValue;
				this.UpdateFrozenRows();
				//A fix to ensure frozen rows always appear visible
				//Also there might be a bug that DataGrid's ScrollIntoView
				//Seems to not following its exact master-detail row height count.
				//But whatever we are doing ScrollIntoView on one of the frozen rows
				// to ensure that the row is actually in the view.
				if (this.FrozenFlexyNodeDatas.Count > 0)
					this.FlexyTable.ScrollIntoView(this.FrozenFlexyNodeDatas[0]);
				_isUpdatingItemsInternally = false;
			}
		}
        #endregion
    }
}
