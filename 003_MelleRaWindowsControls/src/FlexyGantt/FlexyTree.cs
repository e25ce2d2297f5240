/*
 * Hosts the tree half of the gantt: a TreeView whose realized item containers are mirrored, in
 * display order, into two parallel flat lists, one of containers and one of node wrappers exposed
 * as FlatItemsSource. The lists are filled as containers are prepared, here for root items and in
 * FlexyTreeViewItem for children. They are emptied, together with each container's realized
 * descendants, when containers are cleared. ItemsSourceTemp is the data input: depending on the
 * templates, it is either passed straight to ItemsSource or handed with FlatItemsSource to a
 * FlatListDataConnection, and that choice waits until the template has been applied. On load, the
 * template's vertical ScrollBar is found and handed to the owning FlexyGantt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Utils;
using System.Diagnostics;


namespace MelleRa.Windows.Controls.FlexyGantt
{
    public class FlexyTree : TreeView
    {
        /// <summary>
        /// Owning gantt, cached once it has been found up the visual tree.
        /// </summary>
        FlexyGantt _fg;
        FlatListDataConnection _flatlistConnection;
        /// <summary>
        /// Set in OnApplyTemplate; until then, ItemsSourceTemp changes are ignored.
        /// </summary>
        bool _templateApplied = false;

        public FlexyTree()
        {
            DefaultStyleKey = typeof(FlexyTree);

            // Both flat lists are created once here and must stay index-aligned: the container at
            // position i in FlatTreeViewItemsList corresponds to the wrapper at position i in
            // FlatItemsSource.
            _flatTreeViewItemsList = new FlexyTreeViewItemsList(this);
            FlatItemsSource = new FlatItemsSourceList(this);

            Loaded += new RoutedEventHandler(FlexyTree_Loaded);
        
        }


        internal FlexyGantt FlexyGantt
        {
            get
            {
                // Only a found ancestor is cached, so an access before the tree is attached
                // returns null and the lookup is tried again on the next access.
                if (_fg == null)
                    _fg = Extensions.FindAncestor<FlexyGantt>(this);

                return _fg;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _templateApplied = true;
            // Replays the ItemsSourceTemp handling that was skipped while no template existed.
            OnItemsSourceTempChanged();
        }

        private ScrollBar _verticalScrollBar;
        public ScrollBar VerticalScrollBar
        {
            get { return _verticalScrollBar; }
            private set { _verticalScrollBar = value; }
        }

        void FlexyTree_Loaded(object sender, RoutedEventArgs e)
        {
            if (FlexyGantt != null)
            {
                ScrollBar vsb = null;
                // Looks for the vertical ScrollBar among the children of the Grid that holds the
                // ScrollContentPresenter. If no presenter or no vertical bar is found, no scroll
                // bindings are set up.
                ScrollContentPresenter sv = this.GetChild<ScrollContentPresenter>(false);
                if (sv != null)
                {
                    Grid p = sv.Parent as Grid;
                    foreach (UIElement ui in p.Children)
                    {
                        if (ui is ScrollBar && ((ScrollBar)ui).Orientation == System.Windows.Controls.Orientation.Vertical)
                        {
                            vsb = ui as ScrollBar;
                            break;
                        }
                    }
                }

                if (vsb != null)
                {
                    VerticalScrollBar = vsb;
                    FlexyGantt.SetupScrollBarBindings(VerticalScrollBar);
                }
            }
        }

        FlexyTreeViewItemsList _flatTreeViewItemsList;
        internal FlexyTreeViewItemsList FlatTreeViewItemsList
        {
            get
            {
                return _flatTreeViewItemsList;
            }
        }

        #region ItemsSourceTempProperty

        public IEnumerable ItemsSourceTemp
        {
            get { return (IEnumerable)GetValue(ItemsSourceTempProperty); }
            set { SetValue(ItemsSourceTempProperty, value); }
        }

        public static readonly DependencyProperty ItemsSourceTempProperty =
            DependencyProperty.Register("ItemsSourceTemp", typeof(IEnumerable), typeof(FlexyTree), new PropertyMetadata(null,new PropertyChangedCallback(ItemsSourceTempChanged)));
    
        private static void ItemsSourceTempChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            FlexyTree fg = source as FlexyTree;
            fg.OnItemsSourceTempChanged();
        }

        private void OnItemsSourceTempChanged()
        {
            if (!_templateApplied) return;

            // && binds tighter than ||, so the direct path is taken when the ItemTemplate is a
            // HierarchicalDataTemplate, when any template selector is set, or when the gantt has
            // no CustomSourceListViewTemplate. Only otherwise is the flat data connection used.
            if (ItemTemplate != null && ItemTemplate is System.Windows.HierarchicalDataTemplate || ItemTemplateSelector != null ||  FlexyGantt.CustomSourceListViewTemplate == null)
            {
                // The old connection is disposed before the source changes, so only one connection
                // at a time is tied to FlatItemsSource.
                if (_flatlistConnection != null)
                {
                    _flatlistConnection.Dispose();
                    _flatlistConnection = null;
                }
                this.ItemsSource = ItemsSourceTemp;
            }
            else
            {
                if (_flatlistConnection != null)
                {
                    _flatlistConnection.Dispose();
                }

                // In this branch ItemsSource is not assigned; the data is handed to the new
                // connection together with FlatItemsSource instead.
                _flatlistConnection = new FlatListDataConnection(ItemsSourceTemp, FlatItemsSource);
            }

        }
        #endregion


        #region TitleContent Property

        public object TitleContent
        {
            get { return (object)GetValue(TitleContentProperty); }
            set { SetValue(TitleContentProperty, value); }
        }

        public static readonly DependencyProperty TitleContentProperty =
            DependencyProperty.Register("TitleContent", typeof(object), typeof(FlexyTree), new PropertyMetadata("Title"));

        #endregion

        #region HeaderHeight Property

        public double HeaderHeight
        {
            get { return (double)GetValue(HeaderHeightProperty); }
            set { SetValue(HeaderHeightProperty, value); }
        }

        public static readonly DependencyProperty HeaderHeightProperty =
            DependencyProperty.Register("HeaderHeight", typeof(double), typeof(FlexyTree), new PropertyMetadata((double)0,new PropertyChangedCallback(HeaderHeightChanged)));

        /// <summary>
        /// Holds the list created in the constructor; containers read it through the tree on each
        /// access.
        /// </summary>
        public FlatItemsSourceList FlatItemsSource
        {
            get { return (FlatItemsSourceList)GetValue(FlatItemsSourceProperty); }
            set { SetValue(FlatItemsSourceProperty, value); }
        }

       
        public static readonly DependencyProperty FlatItemsSourceProperty =
            DependencyProperty.Register("FlatItemsSource", typeof(FlatItemsSourceList), typeof(FlexyTree), new PropertyMetadata(null));

        
       
        
        #endregion

        #region RowHeightProperty

        /// <summary>
        /// Each FlexyTreeViewItem binds its own HeaderHeight to this value minus its vertical
        /// margin.
        /// </summary>
        public double RowHeight
        {
            get { return (double)GetValue(RowHeightProperty); }
            set { SetValue(RowHeightProperty, value); }
        }

        public static readonly DependencyProperty RowHeightProperty =
            DependencyProperty.Register("RowHeight", typeof(double), typeof(FlexyTree), new PropertyMetadata((double)0));




       

        #endregion



        private static void HeaderHeightChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            FlexyTree fg = source as FlexyTree;
        }
        
        /// <summary>
        /// Root containers have no parent item and level 0; children are created by
        /// FlexyTreeViewItem with deeper levels.
        /// </summary>
        [DebuggerStepThrough]
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new FlexyTreeViewItem(this,null,0);
        }
     
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            FlexyTreeViewItem tvi = element as FlexyTreeViewItem;
            
            // Places the container in both flat lists at the same index before base preparation.
            // The first root goes to position 0. Any other root goes just before the next root's
            // container when that one is realized, which keeps flat order equal to display order,
            // and is appended otherwise.
            int indx = ItemContainerGenerator.IndexFromContainer(element);
            if (indx == 0)
            {
                 FlatTreeViewItemsList.Insert(0, tvi);
                 FlatItemsSource.Insert(0, new FlexyNodeData(tvi));
            }
            else
            {
                FlexyTreeViewItem ftvi = GetNextItem(tvi);
                if (ftvi != null)
                {
                    int fi = FlatTreeViewItemsList.IndexOf(ftvi);
                    FlatTreeViewItemsList.Insert(fi, tvi);
                    FlatItemsSource.Insert(fi, new FlexyNodeData(tvi));
                }
                else
                {
                    FlatTreeViewItemsList.Add(tvi);
                    FlatItemsSource.Add(new FlexyNodeData(tvi));
                }
            }
            base.PrepareContainerForItemOverride(element, item);
         
            // Raised after base preparation, so handlers get a container already prepared for its
            // item.
            OnLoadingTreeViewItem(tvi);
        }

        #region LoadingTreeViewItem
        protected void OnLoadingTreeViewItem(FlexyTreeViewItem item)
        {
            if (LoadingTreeViewItem != null)
                LoadingTreeViewItem(this, new FlexyTreeViewItemEventArgs(item));
        }

        public event EventHandler<FlexyTreeViewItemEventArgs> LoadingTreeViewItem;

        #endregion

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            FlexyTreeViewItem tvi = element as FlexyTreeViewItem;
            // Removes the container and every realized descendant from both flat lists before the
            // base clears it.
            ClearHierarchyFromList(tvi,true);
           
            base.ClearContainerForItemOverride(element, item);
        }

        /// <summary>
        /// With includeTop false, only the descendants are removed and tvi itself stays. The
        /// wrapper is found by tvi.DataContext, which has to equal the Data key the wrapper was
        /// stored under.
        /// </summary>
        internal void ClearHierarchyFromList(FlexyTreeViewItem tvi,bool includeTop)
        {
            if (includeTop)
            {
                FlatTreeViewItemsList.Remove(tvi);
                FlatItemsSource.RemoveSource(tvi.DataContext);
            }
            for (int i = 0; i < tvi.Items.Count; i++)
            {
                // Children without a generated container are skipped, and so are their subtrees.
                FlexyTreeViewItem child = tvi.ItemContainerGenerator.ContainerFromIndex(i) as FlexyTreeViewItem;
                if (child != null)
                    ClearHierarchyFromList(child,true);
            }
        }

      
   

        public FlexyTreeViewItem GetNextItem(FlexyTreeViewItem child)
        {
            // Returns the container of the next root item, or null after the last root or when
            // that container is not realized.
            int childIndex = this.ItemContainerGenerator.IndexFromContainer(child);
            return this.ItemContainerGenerator.ContainerFromIndex(childIndex + 1) as FlexyTreeViewItem;
        }

        /// <summary>
        /// Raises the same NodeExpansionStateChanged event that items raise from OnExpanded and
        /// OnCollapsed.
        /// </summary>
        internal void NotifyChildrenOfExpansionStateChange(FlexyTreeViewItem tvi)
        {
            OnNodeExpansionStateChanged(new NodeExpansionStateChangedEventArgs(tvi));
        }
        #region NodeExpansionStateChanged
        

        protected internal virtual void OnNodeExpansionStateChanged(NodeExpansionStateChangedEventArgs args)
        {
            if (NodeExpansionStateChanged != null)
                NodeExpansionStateChanged(this, args);
        }

        public event NodeExpansionStateChangedEventHandler NodeExpansionStateChanged;

        #endregion

        public void CollapseAll()
        {
            // Walks the flat list, so only containers currently listed are collapsed; items
            // without containers keep their state.
            for (int i = 0; i < FlatTreeViewItemsList.Count; i++)
            {
                FlatTreeViewItemsList[i].IsExpanded = false;
            }
        }

        bool _autoExpandNodes = true;
        /// <summary>
        /// Read by each FlexyTreeViewItem in its OnApplyTemplate. While true, every item expands
        /// when its template is applied, and a change affects only items templated afterwards.
        /// </summary>
        public bool AutoExpandNodes
        {
            get { return _autoExpandNodes; }
            set { _autoExpandNodes = value; }
        }

        public void ExpandRealizedNodes()
        {
            // Like CollapseAll, this reaches only containers currently in the flat list, hence the
            // name.
            for (int i = 0; i < FlatTreeViewItemsList.Count; i++)
            {
                FlatTreeViewItemsList[i].IsExpanded = true;
            }
        }
    }


}
