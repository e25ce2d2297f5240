/*
 * Checks that each report type's FilterTasks returns the expected subset of one shared list of
 * three tasks. The tasks differ by day, by whether real times are set and by resource string, so
 * each report's rule picks a different subset. Reports get null constructor arguments, so these
 * tests rely on filtering not using those dependencies.
 */
using System;
using NUnit.Framework;
using System.Collections.Generic;
using System.Linq;
using Elvedex.RPM.Data.Models;
using Elvedex.RPM.Reports.AllTasks;
using Elvedex.RPM.Reports.BaseReport;
using Elvedex.RPM.Reports.FinishedTasks;
using Elvedex.RPM.Reports.OverdueTasks;
using Elvedex.RPM.Reports.ResourceTasks;
using MelleRa.Windows.Controls.Gantt;

namespace Elvedex.RPM.Reports.Tests
{
    [TestFixture]
    public class TasksFilterTests
    {
        /// <summary>
        /// Each task runs eight hours from 8:00 on consecutive days; only the first has real start
        /// and end times, and the first and third carry resource "2".
        /// </summary>
        public IEnumerable<Work> Tasks = new[]
            {
                new Work()
                    {
                        TaskInfo = new TaskInfo(),
                        StartTime = new DateTime(2013, 8, 5, 8, 0, 0),
                        RealStartTime = new DateTime(2013, 8, 5, 8, 0, 0),
                        RealEndTime = new DateTime(2013, 8, 5, 16, 0, 0),
                        Duration = TimeSpan.FromHours(8),
                        Resources = "2"
                    },
                new Work()
                    {
                        TaskInfo = new TaskInfo(),
                        StartTime = new DateTime(2013, 8, 6, 8, 0, 0),
                        Duration = TimeSpan.FromHours(8),
                        Resources = "3"
                    },
                new Work()
                    {
                        TaskInfo = new TaskInfo(),
                        StartTime = new DateTime(2013, 8, 7, 8, 0, 0),
                        Duration = TimeSpan.FromHours(8),
                        Resources = "2"
                    },
            };

        [Test]
        public void FilterAllTasksTest()
        {
            var reportBase = new AllTasksReport(null);

            var result = reportBase.FilterTasks(Tasks);

            // CollectionAssert.AreEqual compares element by element in order, so a filter must
            // keep both the members and their input order.
            CollectionAssert.AreEqual(Tasks, result);
        }

        [Test]
        public void FilterFinishedTasksTest()
        {
            var reportBase = new FinishedTasksReport(null);

            var result = reportBase.FilterTasks(Tasks);

            // Only the first task has a real end time set, and it alone is expected back.
            CollectionAssert.AreEqual(new[] { Tasks.ElementAt(0) }, result);
        }

        [Test]
        public void FilterOverdueTasksTest()
        {
            var reportBase = new OverdueTasksReport(null);
            // Set to the second task's start: the first task's start plus duration, 16:00 the day
            // before, lies earlier, while the others have not yet ended.
            reportBase.CurrentTime = new DateTime(2013, 8, 6, 8, 0 ,0);

            var result = reportBase.FilterTasks(Tasks);

            CollectionAssert.AreEqual(new[] { Tasks.ElementAt(0) }, result);
        }

        [Test]
        public void FilterResourceTasksTest()
        {
            var reportBase = new ResourceTasksReport(null, null);
            // ResourceId 2 should match the tasks whose Resources string is "2", the first and
            // third.
            reportBase.Resource = new Resource(){ResourceId = 2};

            var result = reportBase.FilterTasks(Tasks);

            CollectionAssert.AreEqual(new[] { Tasks.ElementAt(0), Tasks.ElementAt(2) }, result);
        }
    }
}
