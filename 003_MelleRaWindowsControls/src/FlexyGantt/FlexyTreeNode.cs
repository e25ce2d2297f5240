using MelleRa.Windows.Controls.FlexyGantt;
using System.Windows;
using MelleRa.ProjectModel;
using MelleRa.Undo;
using System.Xml.Serialization;
using MelleRa.Windows.Controls.Gantt.View;
using System.Windows.Media.Effects;



namespace MelleRa.Windows.Controls.FlexyGantt
{
}
