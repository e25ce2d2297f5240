using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt;

namespace GanttExample
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            var start = DateTime.Today;
            gantt.ActionManager.EnableRecordingActions = true;
            gantt.ResourceNameBinding = new Binding("ResourceName");
            gantt.ResourceIDBinding = new Binding("ResourceID");
            gantt.ResourceItemsSource = new ObservableCollection<ResourceInfo>
            {
                new ResourceInfo { ResourceID = 1, ResourceName = "Ivanov" },
                new ResourceInfo { ResourceID = 2, ResourceName = "Petrov" }
            };
            gantt.ItemsSource = new ObservableCollection<TaskInfo>
            {
                new TaskInfo { ID = 1, Name = "Design", IndentLevel = 0, StartTime = start, Effort = TimeSpan.FromHours(16) },
                new TaskInfo { ID = 2, Name = "Drawings", IndentLevel = 1, StartTime = start, Effort = TimeSpan.FromHours(8), Resources = "1" },
                new TaskInfo { ID = 3, Name = "Review", IndentLevel = 1, StartTime = start, Effort = TimeSpan.FromHours(8), Resources = "2", PredecessorIndices = "2" },
                new TaskInfo { ID = 4, Name = "Release", IndentLevel = 0, StartTime = start, Effort = TimeSpan.FromHours(4), PredecessorIndices = "1" }
            };
        }

        private void Undo_Click(object sender, RoutedEventArgs e)
        {
            gantt.ActionManager.Undo();
        }

        private void Redo_Click(object sender, RoutedEventArgs e)
        {
            gantt.ActionManager.Redo();
        }
    }
}
