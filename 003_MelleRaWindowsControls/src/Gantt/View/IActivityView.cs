/*
 * A row view for one activity. It holds its place under a parent view and its indent, its expand
 * and highlight state, and its predecessor text. ReparentView moves the row under another view.
 */
using System;
using MelleRa.Windows.Controls.Gantt.Model;

namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// A row of the Gantt control showing one activity.
    /// </summary>
    public interface IActivityView : IHasDisplayIndexInfo, IDisposable
    {
        IActivity Activity { get; }

        IActivity ParentActivity { get; }

        IActivityView ParentView { get; }

        int IndentLevel { get; }

        bool IsParent { get; }

        bool IsExpanded { get; set; }

        bool IsHighlighted { get; set; }

        bool IsRelatedItemHighlighted { get; set; }

        string PredecessorIndexString { get; set; }

        event EventHandler ExpandedChanged;

        void ReparentView(IActivityView parent);
    }
}
