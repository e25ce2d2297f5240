using System.Windows.Controls;
using MelleRa.Windows.Controls.FlexyGantt;
using MelleRa.Windows.Controls.Gantt.Model;

namespace MelleRa.Windows.Controls.FlexyGantt
{
}
