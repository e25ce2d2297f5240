using System.Windows.Controls;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Utils;
using System.Windows;
using System.Windows.Controls.Primitives;
using MelleRa.Windows.Controls.Gantt.Primitives;
using MelleRa.Windows.Controls.FlexyGantt;
using System.Windows.Markup;
using MelleRa.Windows.Controls.Gantt.Model;

namespace MelleRa.Windows.Controls.FlexyGantt
{
}
