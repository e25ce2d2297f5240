using System;

namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// A dependency line's data: the rows it joins and how its ends are drawn.
    /// </summary>
    public interface IDependencyView : ISortableDependency, IDisposable
    {
        object DataSource { get; }

        DependencyType DependencyType { get; }

        int StartRowIndex { get; }

        int EndRowIndex { get; }

        int StartTaskSortOrder { get; }

        int EndTaskSortOrder { get; }

        int TopRowSortOrder { get; }

        int BottomRowSortOrder { get; }

        double StartItemYPosAdjustment { get; }

        double EndItemYPosAdjustment { get; }

        bool IsStartFixedShape { get; }

        bool IsEndFixedShape { get; }

        bool IsHighlighted { get; set; }

        bool IsRelatedItemHighlighted { get; set; }

        bool IsShowingPartialLine { get; set; }

        event EventHandler VerticalPositionChanged;
    }

    /// <summary>
    /// The schedules that a dependency's two ends are plotted with.
    /// </summary>
    public interface ISortableDependency
    {
        WorkTimeSchedule GetStartItemScheduleToPlotWith(WorkTimeSchedule defaultSchedule);

        WorkTimeSchedule GetEndItemScheduleToPlotWith(WorkTimeSchedule defaultSchedule);
    }

    public interface IParentData
    {
        bool HasParent { get; }

        object Parent { get; }
    }

    /// <summary>
    /// A background element whose bindings are cleared when it is recycled.
    /// </summary>
    public interface ICanClearBindings
    {
        void ClearBindings();
    }
}
