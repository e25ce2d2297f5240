/*
 * Supplies the container for every node of the FlexyTree at any depth, and keeps the tree's flat
 * lists in display order as child containers appear and disappear. A child is added to the flat
 * lists only while its parent is expanded. It is placed right after its parent when it is the
 * first child, and otherwise just before the next node that is already listed. Each container
 * copies the gantt's row-schedule binding onto ResourceSchedule, sizes its header row from the
 * tree's RowHeight, and reports expand and collapse to the tree's NodeExpansionStateChanged event.
 * GetNextItem gives the container that follows a node's whole subtree, and the insertion walk
 * builds on it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Utils;
using System.Windows.Shapes;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    #region FlexyTreeViewItem
    public class FlexyTreeViewItem : TreeViewItem
    {
        FlexyTree _parent;
        FlexyTreeViewItem _parentItem;

        public FlexyTreeViewItem(FlexyTree parent, FlexyTreeViewItem parentItem, int level)
        {
            // Level counts from 0 at the roots; each child is created with its parent's level plus
            // one.
            Level = level;
            _parent = parent;
            _parentItem = parentItem;
            IsInit = false;
            // Reads the gantt through the tree at construction, so a given parent tree must
            // already have a FlexyGantt ancestor.
            if (parent != null && parent.FlexyGantt.RowRenderingScheduleBinding != null)
            {
                SetupBinding(parent.FlexyGantt.RowRenderingScheduleBinding, ResourceScheduleProperty,null);
            }
        }

        void SetupBinding(Binding binding,DependencyProperty prop,object dataContext)
        {
            // Builds a fresh Binding from the shared one's path, converter, parameter and mode, so
            // each container gets its own instance. Without a source, it resolves against this
            // container's DataContext.
            Binding b = new Binding();
            b.Path = binding.Path;
            b.Converter = binding.Converter;
            b.ConverterParameter = binding.ConverterParameter;
            b.Mode = binding.Mode;
            if (dataContext != null)
                b.Source = dataContext;
            // A converter with no parameter receives the DataContext as it is now; the value is
            // captured once and does not follow later DataContext changes.
            if (b.Converter != null && b.ConverterParameter == null) b.ConverterParameter = this.DataContext;
            this.SetBinding(prop, b);
        }


        internal FlexyTree FlexyTree
        {
            get
            {
                return _parent;
            }
        }
        
        public System.Collections.IEnumerator LogicalChildrenEnum
        {
            get { return this.LogicalChildren; }
        }


        Grid _topGrid;
        private Grid TopGrid
        {
            get { return _topGrid; }
            set { _topGrid = value; }
        }

        private FrameworkElement _headerElement = null;
        private FrameworkElement HeaderElement
        {
            get { return _headerElement; }
            set { _headerElement = value; }
        }

        public FlexyTreeViewItem ParentItem
        {
            get
            {
                return _parentItem;
            }
        }

        int _level;
        public int Level
        {
            get { return _level; }
            set { _level = value; }
        }

        /// <summary>
        /// False until OnApplyTemplate has finished, including the auto-expand step.
        /// </summary>
        internal bool IsInit { get; private set; }

        public override void OnApplyTemplate()
        {
            // The first row of this Grid is what OnHeaderHeightChanged resizes; without the Grid,
            // the header height binding below has no visual effect.
            TopGrid = this.GetChild<Grid>(true);
            if (TopGrid == null)
                Debug.WriteLine("Did not find a Grid within the TreeViewItem template, this could result in incorrect height setting for each tree node.");
            else
                OnHeaderHeightChanged();
            // The Selection rectangle is watched only when the template also has a Header part.
            HeaderElement = this.GetTemplateChild("Header") as FrameworkElement;
            if (HeaderElement != null)
            {
                Rectangle rhead = this.GetTemplateChild("Selection") as Rectangle;
                if (rhead!= null)
                    rhead.SizeChanged += new SizeChangedEventHandler(selection_SizeChanged);
            }
            // HeaderHeight follows the tree's RowHeight minus this container's top and bottom
            // margin, and its change callback then sets the Grid's first row. Example: RowHeight
            // 30 with Margin top 2 and bottom 3 gives a header of 25.
            Binding myBinding = new Binding("RowHeight");
            myBinding.Source = _parent;
            myBinding.Converter = new RowHeightToItemHeightConverter();
            myBinding.ConverterParameter = this;
            this.SetBinding(FlexyTreeViewItem.HeaderHeightProperty, myBinding);
            base.OnApplyTemplate();
            // Runs for every container while the tree's AutoExpandNodes is true, after
            // base.OnApplyTemplate, so the children can then be prepared and registered in the
            // flat lists.
            if (_parent.AutoExpandNodes)
                IsExpanded = true;
            IsInit = true;

        }

        private class RowHeightToItemHeightConverter : System.Windows.Data.IValueConverter
        {
            #region IValueConverter Members

            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // Margin is read at conversion time; since the binding source is RowHeight, a
                // Margin change alone does not update HeaderHeight.
                double val = (double)value;
                Thickness margin = ((FlexyTreeViewItem)parameter).Margin;
                return val - margin.Top - margin.Bottom;
            }


            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // The header height never flows back to RowHeight, so converting back is not
                // supported.
                throw new NotSupportedException();
            }

            #endregion
        }


        void selection_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Rectangle r = sender as Rectangle;
            // Keeps the first Rectangle inside the header as tall as the Selection rectangle, and
            // centers the header content vertically.
            Rectangle rhead = HeaderElement.GetChild<Rectangle>(false);

            if (rhead != null)
            {
                rhead.Height = r.ActualHeight;
            }
            ContentPresenter cp = HeaderElement.GetChild<ContentPresenter>(false);
            if (cp != null) cp.VerticalAlignment = System.Windows.VerticalAlignment.Center;
           
        }

        /// <summary>
        /// Bound in the constructor from the gantt's RowRenderingScheduleBinding when one is set;
        /// otherwise it stays null unless set directly.
        /// </summary>
        public WorkTimeSchedule ResourceSchedule
        {
            get { return (WorkTimeSchedule)GetValue(ResourceScheduleProperty); }
            set { SetValue(ResourceScheduleProperty, value); }
        }

        public static readonly DependencyProperty ResourceScheduleProperty =
            DependencyProperty.Register("ResourceSchedule", typeof(WorkTimeSchedule), typeof(FlexyTreeViewItem), new PropertyMetadata(null));

        #region HeaderHeight Property

        public double HeaderHeight
        {
            get { return (double)GetValue(HeaderHeightProperty); }
            private set { SetValue(HeaderHeightProperty, value); }
        }


        public static readonly DependencyProperty HeaderHeightProperty =
            DependencyProperty.Register("HeaderHeight", typeof(double), typeof(FlexyTreeViewItem), new PropertyMetadata((double)0, new PropertyChangedCallback(HeaderHeightChanged)));

        #endregion

        #region Background Property

        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register("Background", typeof(Brush), typeof(FlexyTreeViewItem), new PropertyMetadata(null));

        #endregion

        #region SelectionFillOpacity Property

        public static readonly DependencyProperty SelectionFillOpacityProperty =
            DependencyProperty.Register("SelectionFillOpacity", typeof(double), typeof(FlexyTreeViewItem), new PropertyMetadata((double)1));

        #endregion

        #region SelectionFill Property

        public static readonly DependencyProperty SelectionFillProperty =
            DependencyProperty.Register("SelectionFill", typeof(Brush), typeof(FlexyTreeViewItem), new PropertyMetadata(null));
        #endregion

     

        private static void HeaderHeightChanged(DependencyObject depObject, DependencyPropertyChangedEventArgs args)
        {
            FlexyTreeViewItem tvi = depObject as FlexyTreeViewItem;
            tvi.OnHeaderHeightChanged();
           
        }


        void OnHeaderHeightChanged()
        {
            // The grid must have at least one row definition. Before the template is applied
            // TopGrid is null and the change is skipped here; OnApplyTemplate applies it later.
            if (TopGrid != null)
                TopGrid.RowDefinitions[0].Height = new GridLength(HeaderHeight);
           
        }
        

        public bool IsVisible
        {
            get
            {
                // A root item counts as visible; any other item is visible only when every
                // ancestor item is expanded. Example: with A expanded and its child A1 collapsed,
                // A1's children report false.
                if (_parentItem == null) return true;
                return _parentItem.IsExpanded && _parentItem.IsVisible;
            }
        }



        /// <summary>
        /// Both lists belong to the owning tree, so all containers in that tree share them.
        /// </summary>
        FlexyTreeViewItemsList FlatTreeViewItemsList
        {
            get
            {
                return _parent.FlatTreeViewItemsList;
            }
        }

        FlatItemsSourceList FlatItemsSource
        {
            get
            {
                return _parent.FlatItemsSource;
            }
        }

 
     
        [DebuggerStepThrough]
        protected override DependencyObject GetContainerForItemOverride()
        {
            // Child containers carry the same tree, this item as their parent, and a level one
            // deeper.
            return new FlexyTreeViewItem(_parent,this, Level + 1);
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            FlexyTreeViewItem tvi = element as FlexyTreeViewItem;
            // Children of a collapsed parent are not put in the flat lists here. ExpandedProcessed
            // is told about the parent before the child is placed.
            if (tvi.ParentItem.IsExpanded)
            {
                FlatTreeViewItemsList.ExpandedProcessed(tvi.ParentItem);
                PrepareNewFlexyTreeViewItem(tvi);
            }
            base.PrepareContainerForItemOverride(element, item);   
        }

        /// <summary>
        /// Registers each child container found by GetChildren, then recurses, so every descendant
        /// is placed right after the node before it.
        /// </summary>
        internal void PrepareChildren()
        {
             List<FlexyTreeViewItem> childrenTVIs = new List<FlexyTreeViewItem>();
             this.GetChildren<FlexyTreeViewItem>(ref childrenTVIs, false, true);
             foreach (FlexyTreeViewItem t in childrenTVIs)
            { 
                PrepareNewFlexyTreeViewItem(t);
                t.PrepareChildren();
            }
        }
      
        internal void PrepareNewFlexyTreeViewItem(FlexyTreeViewItem tvi)
        {
            // tvi is taken to be a direct child of this item; its index among this item's
            // containers chooses the path.
            int indx = this.ItemContainerGenerator.IndexFromContainer(tvi);
            if (indx == 0)
            { 
                // The first child goes right after this item, which must already be in the flat
                // list; both lists get the same index.
                int j = FlatTreeViewItemsList.IndexOf(this);
                FlatTreeViewItemsList.Insert(j + 1, tvi);
                FlatItemsSource.Insert(j + 1, new FlexyNodeData(tvi));
            }
            else
            {
                // Searches for the next node after tvi that is already in the flat list and
                // inserts tvi before it. Example: with flat list A, A1, B, adding A2 under A finds
                // no A3, falls through to the root B at position 2, and gives A, A1, A2, B.
                FlexyTreeViewItem current = tvi;
                int fi = -1;
                do
                {
                    fi = -1;
                    if (current.ParentItem != null)
                    {
                        // If nothing follows, the walk climbs to the parent and repeats until it
                        // reaches a root, where the root branch below ends it.
                        FlexyTreeViewItem referTVI = current.ParentItem;
                        current = current.ParentItem.GetNextItem(current);
                        if (current != null)
                        {
                            fi = FlatTreeViewItemsList.IndexOf(current);
                            // The found node is not listed, so the search goes on from its parent
                            // and passes over the rest of that unlisted subtree.
                            if (fi == -1) current = current.ParentItem;
                        }
                        else current = referTVI;
                    }
                    else
                    {

                        // At root level, an unlisted or missing next root ends the search, so tvi
                        // is appended.
                        current = _parent.GetNextItem(current);
                        if (current != null)
                        {
                            fi = FlatTreeViewItemsList.IndexOf(current);
                            if (fi == -1) current = null;
                        }
                    }
                } while (current != null && fi == -1);
                // Null here means no listed node follows, so tvi goes at the end of both lists.
                if (current != null)
                {
                    FlatTreeViewItemsList.Insert(fi, tvi);
                    FlatItemsSource.Insert(fi, new FlexyNodeData(tvi));
                }
                else
                {
                    FlatTreeViewItemsList.Add(tvi);
                    FlatItemsSource.Add(new FlexyNodeData(tvi));
                }
            }
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            FlexyTreeViewItem tvi = element as FlexyTreeViewItem;
            // Removes the child and its realized descendants from both flat lists through the tree
            // before base clearing.
            _parent.ClearHierarchyFromList(tvi,true);
            base.ClearContainerForItemOverride(element, item);
        }

    

        

        public FlexyTreeViewItem GetNextItem(FlexyTreeViewItem child)
        {
            // Gives the container after child's whole subtree: the next sibling if realized,
            // otherwise this item's own successor, asked of the parent item or, at the roots, of
            // the tree. An unrealized next sibling counts as missing, and the result is null past
            // the last node.
            int childIndex = this.ItemContainerGenerator.IndexFromContainer(child);
            FlexyTreeViewItem retItem = null;
            if (childIndex != -1)
                retItem = this.ItemContainerGenerator.ContainerFromIndex(childIndex + 1) as FlexyTreeViewItem;

            if (retItem != null)
                return retItem;
            else
            {
                if (_parentItem != null)
                    return _parentItem.GetNextItem(this);
                else
                    return _parent.GetNextItem(this);
            }

        }

        #region OnNodeExpansionStateChanged


        protected override void OnExpanded(RoutedEventArgs e)
        {
            base.OnExpanded(e);
            // Raised after base handling, so handlers see the new IsExpanded value.
            _parent.OnNodeExpansionStateChanged(new NodeExpansionStateChangedEventArgs(this));
        }

        protected override void OnCollapsed(RoutedEventArgs e)
        {
            base.OnCollapsed(e);
            _parent.OnNodeExpansionStateChanged(new NodeExpansionStateChangedEventArgs(this));
        }

        #endregion
    }

    #endregion



}
