/*
 * Declares the contract for a node in the flexible gantt tree, combining parent data,
 * display-index info and disposal with its level, expansion and overlap-row details.
 */
using System;
using System.Windows;
using MelleRa.ProjectModel;
using MelleRa.Windows.Controls.Gantt;
using System.Windows.Markup;


namespace MelleRa.Windows.Controls.FlexyGantt
{
    public interface IFlexyNodeData : MelleRa.Windows.Controls.Gantt.View.IParentData, 
            MelleRa.Windows.Controls.Gantt.IHasDisplayIndexInfo, IDisposable 
    {
        bool IsParentType { get; }
        bool IsExpandable{ get; }
        object Data { get; }

        int Level { get; }
        int MaxOverlappingBlocksRowCount { get; }

        /// <summary>
        /// The only settable member, so nodes can be reordered after they are created.
        /// </summary>
        int SortOrder { get; set; }
    }
}
