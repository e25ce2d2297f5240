using System.Windows.Controls;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Gives the height of the chart's content grid: the height that the chart's scroll viewer
    /// shows, inside its horizontal scroll bar.
    /// </summary>
    internal static class GanttChartViewGridContentHeightProvider
    {
        public static double ConvertSVHeightToGanttChartGridContentHeight(GanttChart chart)
        {
            if (chart.ScrollContentPresenter != null)
                return chart.ScrollContentPresenter.ActualHeight;
            ScrollViewer scrollViewer = chart.ScrollViewerElement;
            return scrollViewer == null ? 0 : scrollViewer.ViewportHeight;
        }
    }
}
