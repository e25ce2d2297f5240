using System.Xml.Serialization;
using MelleRa.Windows.Controls.FlexyGantt;
using MelleRa.Windows.Controls.Gantt.View;
using MelleRa.ProjectModel;
using MelleRa.Undo;
using System.IO.IsolatedStorage;

namespace MelleRa.Windows.Controls.FlexyGantt
{
}
