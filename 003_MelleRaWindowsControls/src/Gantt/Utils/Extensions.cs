using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace MelleRa.Windows.Controls.Gantt.Utils
{
    /// <summary>
    /// Extended functions not provided by default in the framework for WPF
    /// </summary>
    public static class Extensions
    {
        public static bool IsOpenable(ContextMenu cm)
        {
            // The menu can open only if at least one MenuItem is both enabled and visible.
            // Separators and other items never make it openable.
            foreach (var element in cm.Items)
            {
                if (element is MenuItem)
                {
                    if ( ((MenuItem)element).IsEnabled && ((MenuItem)element).Visibility == Visibility.Visible)
                        return true;
                }
            }
            return false;
        }

        public static void RefreshSeparatorVisibility(ContextMenu cm)
        {
            // first make all separators visible
            foreach (var element in cm.Items)
            {
                object obj = element;
                if (obj is Separator)
                    ((Separator)obj).Visibility = System.Windows.Visibility.Visible;
            }
            // firstSep means no visible MenuItem has been seen since the last separator or since
            // the top of the menu. While it is true, the next separator would be leading or
            // doubled, so it is hidden.
            bool firstSep = true;
            Separator lastSep = null;
            // iterate on all elements to hide separators
            // 1) that are the last element of the menu
            // 2) that are the last element before another separator.
            foreach (var element in cm.Items)
            {
                object obj = element;
                if (obj is MenuItem)
                {
                    if (((MenuItem)obj).Visibility == Visibility.Visible)
                        firstSep = false;
                }
                else if (obj is Separator)
                {
                    if (firstSep)
                        ((Separator)obj).Visibility = Visibility.Collapsed; // hide this separator
                    else
                        firstSep = true;
                    lastSep = (Separator)obj;
                }
                else
                {
                    // something else other than menu items or separators?
                }
            }
            // A separator with no visible item after it would be the last thing in the menu, so it
            // is hidden.
            if (firstSep && lastSep != null)
                lastSep.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Gets the DataGridRow associated with the top visible row in the DataGrid.
        /// </summary>
        /// <param name="grid"></param>
        /// <returns></returns>
        public static DataGridRow GetFirstVisibleDataGridRow(DataGrid grid)
        {
            
            // The rows presenter is looked up before the ItemsSource check, and only visible
            // descendants are searched.
            DataGridRowsPresenter presenter = GetChild<DataGridRowsPresenter>(grid, true);
            if (grid.ItemsSource != null && presenter != null)
            {
                System.Collections.IEnumerable list = grid.ItemsSource;
                int minIndex = int.MaxValue;
                DataGridRow firstWithMinIndex = null;
               
                // Only row containers that exist now are checked. Each one's DataContext is found
                // in ItemsSource by reference, so the lowest index wins whatever order the
                // children are in. This costs rows × items.
                foreach (DataGridRow r in presenter.Children)
                {
                    object obj = r.DataContext;
                    int iIndex = 0;
                    foreach (object d in list)
                    {
                        if (d == obj && r.Visibility == Visibility.Visible)
                        {
                            if (iIndex < minIndex)
                            {
                                minIndex = iIndex;
                                firstWithMinIndex = r;
                            }
                            break;
                        }
                        iIndex++;
                    }

                }
                return firstWithMinIndex;
            }

            return null;
        }

        /// <summary>
        /// Finds the first ancestor of the given visual of the requested type if it exists
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static T FindAncestor<T>(this DependencyObject obj) where T : DependencyObject
        {
            while (obj != null)
            {
                T objTest = obj as T;
                if (objTest != null)
                    return objTest;
                // Only the visual tree is walked, so ancestors that exist only in the logical tree
                // are not found.
                obj = VisualTreeHelper.GetParent(obj);
            }
            return default(T);
        }

        /// <summary>
        /// Extension method on UIElement in the generic sense. T <= UIELement
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static T FindAncestor<T>(this UIElement obj) where T : UIElement
        {
            return FindAncestor<T>((DependencyObject)obj);
        }

        public static T GetChild<T>(this DependencyObject parent, bool onlyVisible = false) where T : UIElement
        {
            List<T> children = new List<T>();
            GetChildren<T>(parent, ref children, false, onlyVisible);
            if (children.Count > 0) return children[0];
            return default(T);
        }

        /// <summary>
        /// Advanced Algorithm to collect visual children of the given visual in the specified child type which is optionally set to a given visibility option in the final list passed to the method
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parent"></param>
        /// <param name="children"></param>
        /// <param name="recurseThroughMatches"></param>
        /// <param name="onlyVisible"></param>
        public static void GetChildren<T>(this DependencyObject parent, ref List<T> children,
            bool recurseThroughMatches, bool onlyVisible) where T : UIElement
        {
            if (parent == null || !(parent is Visual))
                return;

            int count = VisualTreeHelper.GetChildrenCount(parent);
            if (count > 0)
            {
                for (int i = 0; i < count; ++i)
                {
                    DependencyObject childElement = VisualTreeHelper.GetChild(parent, i);
                    UIElement childUElement = childElement as UIElement;
                    // Collapsed and hidden elements are skipped together with their whole subtree.
                    if(childUElement !=null && onlyVisible && childUElement.Visibility != Visibility.Visible)
                        continue;
                    if (childElement is T)
                    {
                        var curT = childElement as T;
                        children.Add(curT);
                        // Without recursion, the descendants of a match are not searched, which
                        // limits results to the outermost matches.
                        if (!recurseThroughMatches)
                            continue;
                    }
                    
                   
                    GetChildren<T>(childElement, ref children, recurseThroughMatches, onlyVisible);
                   
                }
            }
        }

        internal static T GetMatchingChildWithDataContext<T>(this DependencyObject parent, object dataContextOfChild) where T : FrameworkElement
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            if (count > 0)
            {
                for (int i = 0; i < count; ++i)
                {
                    DependencyObject childElement = VisualTreeHelper.GetChild(parent, i);
                    if (childElement is T)
                    {
                        T childT = childElement as T;
                        if (childT.DataContext == dataContextOfChild)
                            return childT;
                    }
                    // The search is depth-first, and the first match in tree order is returned,
                    // reference equality on DataContext included.
                    T child = GetMatchingChildWithDataContext<T>(childElement, dataContextOfChild);
                    if (child != null)
                        return child;
                }
            }
            return null;
        }
    }

}
