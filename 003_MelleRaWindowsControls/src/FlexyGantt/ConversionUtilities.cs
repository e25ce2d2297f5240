using MelleRa.Windows.Controls.Gantt.Model;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using MelleRa.Windows.Controls.FlexyGantt;

using MelleRa.Undo;
using System.Windows.Controls;
using MelleRa.Windows.Controls.Gantt.View;
using System.Windows.Threading;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.FlexyGantt
{
}
