using System.Windows;

namespace GanttExample
{
    public partial class App : Application
    {
    }
}
