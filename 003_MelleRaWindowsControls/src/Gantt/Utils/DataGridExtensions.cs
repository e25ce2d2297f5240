/*
 * Extension methods that read and drive a WPF DataGrid's scrolling through UI Automation. Each
 * call gets the grid's automation peer, reusing one that exists or creating it, asks it for the
 * Scroll or Table pattern, and works on the returned provider. Scroll positions and view sizes are
 * UI Automation percentages from 0 to 100, and -1 leaves an axis unchanged.
 * GetVerticalScrollPosition returns 0 when the grid gives no scroll provider.
 */
using System;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Automation;

namespace MelleRa.Windows.Controls.Gantt.Utils
{
    internal static class DataGridExtensions
    {
        /// <summary>
        /// FromElement returns null when no peer exists yet, and CreatePeerForElement then makes
        /// one, so a grid that has never been automated still gets a peer.
        /// </summary>
        internal static IScrollProvider GetScrollProvider(this DataGrid grid)
        {
            var dataGridPeer = UIElementAutomationPeer.FromElement(grid) as AutomationPeer ?? UIElementAutomationPeer.CreatePeerForElement(grid);
            return dataGridPeer.GetPattern(PatternInterface.Scroll) as IScrollProvider;
        }

        internal static AutomationPeer GetDataGridPeer(this DataGrid grid)
        {
            return UIElementAutomationPeer.FromElement(grid) as AutomationPeer ?? UIElementAutomationPeer.CreatePeerForElement(grid);
        }

        internal static ITableProvider GetTableProvider(this DataGrid grid)
        {
            var dataGridPeer = UIElementAutomationPeer.FromElement(grid) as AutomationPeer ?? UIElementAutomationPeer.CreatePeerForElement(grid);
            return dataGridPeer.GetPattern(PatternInterface.Table) as ITableProvider;
        }

        /// <summary>
        /// Moves one small step in the given direction; an axis that cannot scroll is left alone.
        /// </summary>
        internal static void Scroll(this DataGrid grid, ScrollDirection direction)
        {
            var scroller = grid.GetScrollProvider();
            switch (direction)
            {
                case ScrollDirection.Up:
                    if (scroller.VerticallyScrollable) scroller.Scroll(ScrollAmount.NoAmount, ScrollAmount.SmallDecrement);
                    break;
                case ScrollDirection.Down:
                    if (scroller.VerticallyScrollable) scroller.Scroll(ScrollAmount.NoAmount, ScrollAmount.SmallIncrement);
                    break;
                case ScrollDirection.Right:
                    if (scroller.HorizontallyScrollable) scroller.Scroll(ScrollAmount.SmallIncrement, ScrollAmount.NoAmount);
                    break;
                case ScrollDirection.Left:
                    if (scroller.HorizontallyScrollable) scroller.Scroll(ScrollAmount.SmallDecrement, ScrollAmount.NoAmount);
                    break;
            }
        }

        /// <summary>
        /// Same step as Scroll with ScrollDirection.Up.
        /// </summary>
        internal static void ScrollUp(this DataGrid grid)
        {
            var scroller = grid.GetScrollProvider();
            if (scroller.VerticallyScrollable) scroller.Scroll(ScrollAmount.NoAmount, ScrollAmount.SmallDecrement);
        }

        /// <summary>
        /// Same step as Scroll with ScrollDirection.Down.
        /// </summary>
        internal static void ScrollDown(this DataGrid grid)
        {
            var scroller = grid.GetScrollProvider();
            if (scroller.VerticallyScrollable) scroller.Scroll(ScrollAmount.NoAmount, ScrollAmount.SmallIncrement);
        }

        /// <summary>
        /// The visible part of the content as a percentage of its whole width.
        /// </summary>
        internal static double GetHorizontalViewSize(this DataGrid grid)
        {
            var scroller = grid.GetScrollProvider();
            return scroller.HorizontalViewSize;
        }

        /// <summary>
        /// Returns a percentage from 0 to 100, not a pixel offset.
        /// </summary>
        internal static double GetHorizontalScrollPosition(this DataGrid grid)
        {
            var scroller = grid.GetScrollProvider();
            return scroller.HorizontalScrollPercent;
        }

        internal static double GetVerticalViewSize(this DataGrid grid)
        {
            var scroller = grid.GetScrollProvider();
            return scroller.VerticalViewSize;
        }

        /// <summary>
        /// Returns 0 when the grid gives no scroll provider.
        /// </summary>
        internal static double GetVerticalScrollPosition(this DataGrid grid)
        {
            var scroller = grid.GetScrollProvider();
            if (scroller == null) return 0;
            return scroller.VerticalScrollPercent;
        }

        /// <summary>
        /// Walks ItemsSource in order and returns the position of the first item equal to dataItem
        /// by Equals; -1 when the source or dataItem is null or nothing matches.
        /// </summary>
        internal static int IndexOf(this DataGrid grid, object dataItem)
        {
            var src = grid.ItemsSource;
            if (src != null && dataItem != null)
            {
                int idx = 0;
                foreach (object o in src)
                {
                    if ((dataItem == null && o == null) || dataItem.Equals(o))
                    {
                        return idx;
                    }
                    idx++;
                }
            }
            return -1;
        }

        /// <summary>
        /// Clamps percent to 0 to 100 first, so 150 scrolls to the end instead of being passed out
        /// of range to SetScrollPercent.
        /// </summary>
        internal static void ScrollToPercent(this DataGrid grid, ScrollDirection direction, double percent)
        {
            if (percent < 0) percent = 0;
            else if (percent > 100) percent = 100;

            var scroller = grid.GetScrollProvider();
            switch (direction)
            {
                case ScrollDirection.Up:
                case ScrollDirection.Down:
                    if (scroller.VerticallyScrollable)
                    {
                        // Up and Down both set the vertical position; -1 leaves the horizontal one
                        // as it is.
                        scroller.SetScrollPercent(-1, percent);
                    }
                    break;
                case ScrollDirection.Right:
                case ScrollDirection.Left:
                    if (scroller.HorizontallyScrollable)
                    {
                        scroller.SetScrollPercent(percent, -1);
                    }
                    break;
            }
        }
    }
}
