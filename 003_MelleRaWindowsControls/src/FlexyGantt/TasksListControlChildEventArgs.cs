/*
 * Event data carrying a single TaskItemControl, which only the constructor can set.
 */
using System;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    public class TasksListControlChildEventArgs : EventArgs
    {
        private TaskItemControl taskItemControl;
        public TasksListControlChildEventArgs(TaskItemControl tic)
        {
            this.TaskItemControl = tic;
        }

        public TaskItemControl TaskItemControl
        {
            get { return taskItemControl; }
            private set { taskItemControl = value; }
        }
    }
}
