/*
 * Declares the handler signature for events raised when a node's expansion state changes.
 */
using MelleRa.ProjectModel;
using MelleRa.Windows.Controls.Gantt;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    public delegate void NodeExpansionStateChangedEventHandler(object sender, NodeExpansionStateChangedEventArgs e);
}
