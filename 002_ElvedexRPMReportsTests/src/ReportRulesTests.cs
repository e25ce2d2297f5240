/*
 * Checks three edge rules of the report filters, using Work items built in memory. Each report is
 * constructed with null as its first argument, so FilterTasks is tested without any data source: a
 * started task is not finished, overdue means ending strictly before the current time, and
 * resources are matched by whole list entries.
 */
using System;
using NUnit.Framework;
using Elvedex.RPM.Data.Models;
using Elvedex.RPM.Reports.FinishedTasks;
using Elvedex.RPM.Reports.OverdueTasks;
using Elvedex.RPM.Reports.ResourceTasks;

namespace Elvedex.RPM.Reports.Tests
{
    [TestFixture]
    public class ReportRulesTests
    {
        private static readonly DateTime Start = new DateTime(2013, 8, 5, 8, 0, 0);

        [Test]
        public void StartedButUnfinishedTaskIsNotFinished()
        {
            // RealStartTime is set but nothing marks it complete, so the finished report must
            // leave it out.
            var started = new Work { StartTime = Start, RealStartTime = Start, Duration = TimeSpan.FromHours(8) };

            CollectionAssert.IsEmpty(new FinishedTasksReport(null).FilterTasks(new[] { started }));
        }

        [Test]
        public void TaskEndingExactlyAtCurrentTimeIsNotOverdue()
        {
            var task = new Work { StartTime = Start, Duration = TimeSpan.FromHours(8) };
            // With CurrentTime equal to the end (Start + 8 h), the task is not yet overdue.
            var report = new OverdueTasksReport(null) { CurrentTime = Start.AddHours(8) };

            CollectionAssert.IsEmpty(report.FilterTasks(new[] { task }));

            // One tick later it is, so the comparison is strict.
            report.CurrentTime = Start.AddHours(8).AddTicks(1);
            CollectionAssert.AreEqual(new[] { task }, report.FilterTasks(new[] { task }));
        }

        [Test]
        public void ResourceIsMatchedAsWholeEntryWithOrWithoutAllocation()
        {
            // "12, 3" holds the digit 2 inside "12" but has no entry equal to 2; a substring match
            // would wrongly keep it.
            var other = new Work { Resources = "12, 3" };
            // The entry "2[50%]" still matches resource 2, so the allocation suffix is ignored.
            var allocated = new Work { Resources = "12, 2[50%]" };
            var report = new ResourceTasksReport(null, new Resource { ResourceId = 2 });

            CollectionAssert.AreEqual(new[] { allocated }, report.FilterTasks(new[] { other, allocated }));
        }
    }
}
