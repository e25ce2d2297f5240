using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// What the chart asks of the table beside it (GanttTable and FlexyTable): sizes, scrolling and
    /// rows.
    /// </summary>
    public interface IGanttTableBase
    {
        Control AsControl { get; }

        IEnumerable ItemsSource { get; }

        object ALoadedRow { get; }

        int ColCount { get; }

        double RowHeaderWidth { get; set; }

        double ColumnHeaderHeight { get; set; }

        double GridRowHeight { get; set; }

        ScrollBar VerticalScrollBar { get; }

        bool ValidateGridVerticalScrollBarMax { get; }

        bool SyncChartByScrollPosition { get; }

        void SimulateMouseMoveAt(Point pt);

        void SimulateMouseLeave();

        void SetRealWidthsAndHeightsOnGrid();

        double CalculateGridDesiredHeight();

        double CalculateGridDesiredWidth();

        object GetColWidth(int colIndex);

        void SetColWidth(int colIndex, object width);

        object GetHorzScrollBarVisibilityState();

        void SetHorzScrollBarVisibilityState(object state);

        void HideHorzScrollBar();

        int GetRowIndex(FrameworkElement randomRow);

        void UpdateLocalizedStrings();

        void UpdateVerticalScrollBar();
    }

    /// <summary>
    /// A table whose rows can be moved, or moved in as children of another row.
    /// </summary>
    public interface IMoveRowsTarget
    {
        void DoInsertRowsAsChild(int start, int count, int dest);

        void DoMoveRows(int start, int count, int insertBelowIndex);
    }

    /// <summary>
    /// A flat list of a tree's rows, indexed by visible position.
    /// </summary>
    public interface IHierarchicalList
    {
        int VisibleIndexOf(object view);

        object this[int i] { get; }
    }

    /// <summary>
    /// An editor that reloads its shown value from its source.
    /// </summary>
    public interface IRefreshable
    {
        void RefreshValue();
    }

    /// <summary>
    /// A row item that knows its display index.
    /// </summary>
    public interface IHasDisplayIndexInfo
    {
        int DisplayIndex { get; set; }
    }
}
