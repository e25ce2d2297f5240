/*
 * Declares the shared vocabulary of the gantt control: callback and event-handler signatures for
 * filtering, progress calculation, header text, time intervals, row drag and drop and zooming,
 * plus enums for highlighting, dependency kinds, zoom and scroll input, time scales, scrolling and
 * rounding. Nothing here holds state or logic; other parts of the control accept these types as
 * settings or raise events through them.
 */
using System;
using MelleRa.Undo;
using MelleRa.Windows.Controls.Gantt.Model;
using System.Windows;
using MelleRa.Windows.Controls.Gantt.View;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.FlexyGantt;
using MelleRa.ProjectModel;
using MelleRa.Windows.Controls.Gantt.Utils;
using System.Windows.Controls;
using System.Windows.Threading;

using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Returns true for each activity that should be kept.
    /// </summary>
    public delegate bool FilterActivitesCallback(IActivity activity);

    public delegate void CustomRangeInformationEventHandler(object sender, CustomRangeInformationEventArgs args);
    /// <summary>
    /// Returns the progress value to show for a parent activity.
    /// </summary>
    public delegate double CustomProgressCalculationCallback(IActivity parentActivity);

    internal delegate void CanAllowUserSettingBTUWEventHandler(object sender, CanAllowBTUWEventArgs args);

    
    /// <summary>
    /// Not marked as flags, though the nonzero values are distinct bits.
    /// </summary>
    public enum GanttHighlightBehavior
    {
        None = 0x0,
        HighlightFullDependencyStackOnMouseOver = 0x1,
        HighlightInChartOnHeaderMouseHover = 0x2
    }

  
    /// <summary>
    /// The four link kinds take values 0 to 3; None is 4, so it is not the zero default of a new
    /// variable.
    /// </summary>
    public enum DependencyType
    {
        FinishToStart = 0x0,
        StartToStart = 0x1,
        FinishToFinish = 0x2,
        StartToFinish = 0x3,
        None = 0x4
    }

    public enum ActivityTimeChangeType
    {
        StartTimeChanged,
        DurationResized,
        Unknown
    }

   

    /// <summary>
    /// Bit values combine, for example MouseWheelZoomOnGanttChart | ShowZoomSliderInHeader gives 5;
    /// None is 0, meaning no zoom input is enabled.
    /// </summary>
    [Flags()]
    public enum ChartZoomOptions
    {
        None = 0,
        MouseWheelZoomOnTimeScaleHeaders = 2,
        MouseWheelZoomOnGanttChart = 4,
        ShowZoomSliderInHeader = 1,
        LeftMouseButtonDownDrag = 8
    }

    /// <summary>
    /// Bit values combine; both drag modes together give 3.
    /// </summary>
    [Flags()]
    public enum ChartScrollOptions
    {
        None = 0,
        LeftMouseButtonDownDrag = 1,
        CtrlAndLeftMouseButtonDownDrag = 2
    }

    public enum TimeScaleType
    {
        Minutes,
        Hours,
        Days,
        Weeks,
        Months,
        Years,
        /// <summary>
        /// Custom uses intervals supplied through ProvideCustomTimeIntervalsEventHandler rather
        /// than a fixed unit.
        /// </summary>
        Custom
    }

    /// <summary>
    /// Whether default start times are taken from the project start or worked back from its end.
    /// </summary>
    public enum ScheduleFrom
    {
        ProjectStartDate,
        ProjectEndDate
    }

    public enum ScrollDirection
    {
        Up,
        Down,
        Left,
        Right
    }

    public enum ScrollOrientation
    {
        Horizontal,
        Vertical
    }

    /// <summary>
    /// Says how a new dependency came about; None is the default value 0.
    /// </summary>
    public enum NewDependencyAddScenarioType
    {
        None,
        UserDragDrop,
        UserDragOver,
        UserGridEdit
    }

    /// <summary>
    /// The order matters: ToStringType shows seconds below Minute, minutes below Hour and hours
    /// below Day.
    /// </summary>
    public enum RoundToOptions
    {
        /// <summary>
        /// None is 0, so a default-initialized field means no rounding; Auto is 1, and the fixed
        /// steps run from Minute 2 to Day 7.
        /// </summary>
        None = 0,
        Auto = 1,
        Minute = 2,
        FifteenMinutes = 3,
        ThirtyMinutes = 4,
        Hour = 5,
        HalfDay = 6,
        Day = 7
    }

    /// <summary>
    /// Returns the working periods of the given day.
    /// </summary>
    public delegate TimePeriodCollection WorkTimeScheduleProvider(DateTime date);

    public delegate void ProvideCustomHeaderTextEventHandler(object sender, ProvideCustomHeaderTextEventArgs args);

    public delegate void ProvideCustomTimeIntervalsEventHandler(object sender, ProvideCustomTimeIntervalsEventArgs args);

    public delegate void SelectedRowsDragEventHandler(object sender, SelectedRowsDragEventArgs e);

    public delegate void SelectedRowsDropEventHandler(object sender, SelectedRowsDropEventArgs e);

    public delegate void SelectedRowsDroppedEventHandler(object sender, SelectedRowsDroppedEventArgs e);

    public delegate void ZoomedEventHandler(object sender, ZoomedEventArgs args);

}
