    /*
     * Declares the table-side contract of the gantt control on top of IGanttTableBase: switches
     * that make dependency, effort, progress and start-time cells read-only, column header texts,
     * row reordering, drop-as-child, selection and layout events, and the row move and
     * insert-as-child operations.
     */
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using MelleRa.Windows.Controls.Gantt.Utils;
    using MelleRa.Windows.Controls.FlexyGantt;
    using MelleRa.Windows.Controls.Gantt.Model;
    using System.Windows.Controls.Primitives;
    using MelleRa.Undo;
    using MelleRa.ProjectModel;
    using MelleRa.Windows.Controls.Gantt.View;
    using System.Windows.Media.Animation;

namespace MelleRa.Windows.Controls.Gantt
{
    public interface IGanttTable : IGanttTableBase
    {
        bool EnableDropAsChild { get; set; }
        bool IsDepLinesReadOnly { get; set; }
        bool IsEffortReadOnly { get; set; }
        bool IsProgressPercentReadOnly { get; set; }
        bool IsStartTimesReadOnly { get; set; }
        bool CanUserReorderRows { get; set; }
        string StartTimeColumnHeaderText { get; set; }
        string EndTimeColumnHeaderText { get; set; }
        void InsertRowsAsChild(int start, int count, int dest);
        DataGridSelectionMode SelectionMode { get; set; }
        event SelectionChangedEventHandler SelectionChanged;
        event EventHandler LayoutUpdated;
        void MoveRows(int start, int count, int insertBelowIndex);
        /// <summary>
        /// SelectedItem can be assigned, but SelectedItems is get-only, so callers cannot replace
        /// the selected-items list itself.
        /// </summary>
        object SelectedItem { get; set; }
        IList SelectedItems { get; }
    }
}
