using System;
using System.Windows;
using System.Windows.Controls;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.View;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Represents a System.Windows.Controls.DataGridColumn that hosts controls such as ExpanderCue in its cells.
    /// Unlike System.Windows.Controls.DataGridTemplateColumn, by default it's cell editing template is the Cell Template specified.
    /// </summary>
    public class GanttTableTemplateColumn : DataGridTemplateColumn
    {
        GanttControl GC { get; set; }


        private bool _referReadOnlyBinding;
        /// <summary>
        /// Gets or sets whether IsReadOnly binding should be checked to see whether it should use the 
        /// cell template for the cell editing as well. This is useful to display ExpanderCue in the Summary
        /// task lines.
        /// </summary>
        public bool ReferReadOnlyBinding
        {
            get { return _referReadOnlyBinding; }
            set { _referReadOnlyBinding = value; }
        }

        public GanttTableTemplateColumn()
        {
            this.ReferReadOnlyBinding = true;
        }

        /// <summary>
        /// Summary rows (when times are auto-calculated) and read-only rows reuse the display
        /// template as the editing element, so entering edit mode shows the same content.
        /// </summary>
        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            if (dataItem != null)
            {
                // Cached on first use; the ancestor lookup needs the cell to be in the visual
                // tree.
                if (this.GC == null) this.GC = cell.FindAncestor<GanttControl>();
                GanttActivityView row = dataItem as GanttActivityView;

                // && binds tighter than ||: this is (parent and auto-calculated) or
                // (ReferReadOnlyBinding and read-only).
                if (row.IsParent && GC.AutoCalculateSummaryTaskTimes || (ReferReadOnlyBinding && row.IsReadOnly))
                {
                    FrameworkElement ele = this.GenerateElement(cell, dataItem);
                    ExpanderCue ec = ele.GetChild<ExpanderCue>(true);
                    if (ec != null)
                    {
                        // The element was built for display, so its binding must be refreshed when
                        // it serves as the editor.
                        ec.RefreshBinding = true; //Refresh the binding when use the same element as editing element.
                    }
                    return ele;
                }
            }

            return base.GenerateEditingElement(cell, dataItem);
        }

    }


    [Obsolete("This type is renamed to GanttTableTemplateColumn and is obsolete. Please use GanttTableTemplateColumn instead.")]
    public class GanttSummaryRowReadOnlyTemplateColumn : GanttTableTemplateColumn
    {
    }
}
