/*
 * Wraps one FlexyTreeViewItem and its data item as a gantt row model that raises PropertyChanged
 * for display index, lane count and derived tree state. The constructor captures the data item
 * once from the item's DataContext. Its PropertyChanged events are re-raised as a "Data" change.
 * Changes in the tree item's generated children are re-raised as IsParentType and IsExpandable
 * changes, so bindings on these computed values refresh. Dispose hides the row and detaches from
 * the data item, and a one-way converter turns level and parent status into an indent width.
 */
using System;
using System.ComponentModel;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.View;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    public class FlexyNodeData : INotifyPropertyChanged, IFlexyNodeData, IParentData, IHasDisplayIndexInfo, IDisposable
    {
        int _displayIndex = -2;
        /// <summary>
        /// -2 == not visible.
        /// </summary>
        public int DisplayIndex { 
            get 
            { 
                return _displayIndex; 
            } 
            set 
            {
                if (_displayIndex != value)
                {
                    _displayIndex = value;
                    OnPropertyChanged("DisplayIndex");
                }
            } 
        }
        
        public event EventHandler IsVisibleInTreeChanged;
        protected void OnIsVisibleInTreeChanged() { if (IsVisibleInTreeChanged != null) IsVisibleInTreeChanged(this, EventArgs.Empty); }

        public FlexyNodeData(FlexyTreeViewItem item)
        {
            _data = item.DataContext;
            MaxOverlappingBlocksRowCount = 1;
            TreeViewItem = item;
            // IsParentType and IsExpandable are computed from the tree item's children and have no
            // setters, so this subscription is what tells bindings they may have changed.
            TreeViewItem.ItemContainerGenerator.ItemsChanged += new System.Windows.Controls.Primitives.ItemsChangedEventHandler(ItemContainerGenerator_ItemsChanged);
            // I want to propogate this up to FlexyGantt/FlexyTreeView,
            // so have to wire this up.
            if (_data is INotifyPropertyChanged)
                ((INotifyPropertyChanged)_data).PropertyChanged += new PropertyChangedEventHandler(FlexyNodeData_PropertyChanged);
        }

        /// <summary>
        /// A node counts as having a parent whenever it is below level 0, even though Parent
        /// returns null.
        /// </summary>
        bool IParentData.HasParent { get { return Level > 0; } }

        object IParentData.Parent { get { return null; } }

        public void Dispose()
        {
            // Resetting to -2 raises a DisplayIndex change if the row was shown.
            DisplayIndex = -2;
            // Removing through a new delegate instance works because delegates with the same
            // target and method compare equal.
            if (_data is INotifyPropertyChanged)
                ((INotifyPropertyChanged)_data).PropertyChanged -= new PropertyChangedEventHandler(FlexyNodeData_PropertyChanged);
        }

        void ItemContainerGenerator_ItemsChanged(object sender, System.Windows.Controls.Primitives.ItemsChangedEventArgs e)
        {
            OnPropertyChanged("IsParentType");
            OnPropertyChanged("IsExpandable");
        }

        void FlexyNodeData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("Data");
        }

        public bool IsParentType
        {
            get
            {
                // True only with a non-null ItemsSource that either yields at least one element,
                // checked on a fresh enumerator, or whose gantt sets
                // ForceParentTemplateEvenIfChildless. An empty ItemsSource without that flag gives
                // false.
                return TreeViewItem.ItemsSource != null &&
                    (TreeViewItem.ItemsSource.GetEnumerator().MoveNext() || TreeViewItem.FlexyTree.FlexyGantt.ForceParentTemplateEvenIfChildless);
            }
        }

        public bool IsExpandable 
        { 
            get
            {
                // A data item's AlwaysShowExpander overrides the child count; otherwise the
                // expander shows only when Items holds at least one entry.
                if (Data is IHasHierarchyViewInfo && ((IHasHierarchyViewInfo)Data).AlwaysShowExpander)
                    return true;

                return TreeViewItem.Items != null && TreeViewItem.Items.Count > 0;
            }
        }

        public int Level
        {
            get
            {
                return TreeViewItem.Level;
            }
        }

        object _data;
        public object Data
        {
            get 
            {
                return _data;
            }
            set
            {
            }
        }

        int _maxOverlappingBlocksRowCount; //or end row count
        /// <summary>
        /// How many 'end lanes' are required to show all the blocks on this row? Always at least one.
        /// </summary>
        public int MaxOverlappingBlocksRowCount
        {
            get
            {
                return _maxOverlappingBlocksRowCount;
            }
            set
            {
                if (_maxOverlappingBlocksRowCount != value)
                {
                    _maxOverlappingBlocksRowCount = value;
                    OnPropertyChanged("MaxOverlappingBlocksRowCount");
                }
            }
        }
        #region INotify members
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
        int _sortOrder;
        /// <summary>
        /// Unlike the other settable properties, SortOrder raises no change notification.
        /// </summary>
        public int SortOrder { get { return _sortOrder; } set { _sortOrder = value; } }
        FlexyTreeViewItem _tvi;
        public FlexyTreeViewItem TreeViewItem { get { return _tvi; } private set { _tvi = value; } }
    }

    class LevelToIndentWidthConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var NodeData = value as FlexyNodeData;
            // The indent depends on both depth and whether the node uses the parent template.
            return GanttTableBase.LevelToIndentWidth(NodeData.Level, NodeData.IsParentType);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The conversion is one-way, so binding back throws.
            throw new NotSupportedException();
        }
    }

}
