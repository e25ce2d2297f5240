using MelleRa.Undo;
using MelleRa.ProjectModel;
using MelleRa.Windows.Controls.Gantt.Model;
using System.Windows;
using MelleRa.Windows.Controls.Gantt.Controls;
using MelleRa.Windows.Controls.Gantt.Utils;


namespace MelleRa.Windows.Controls.Gantt
{
}
