/*
 * Reads a Project XML file copied next to the test assembly through Project.FromStream, then
 * checks task, resource and assignment data and the base calendar. Round trips go through SaveTo
 * into a MemoryStream that is rewound and loaded again. One test edits the raw XML text before
 * loading; another reads the saved XML in the Project namespace to see what was written for an
 * assignment.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using MelleRa.ProjectModel;
using NUnit.Framework;

namespace MelleRa.Windows.Controls.Tests
{
    [TestFixture]
    public class ProjectXmlTests
    {
        private static Project Load()
        {
            // The file is read from the test output directory, so it has to be copied there with
            // the build.
            using (var stream = File.OpenRead(Path.Combine(TestContext.CurrentContext.TestDirectory, "project.xml")))
                return Project.FromStream(stream);
        }

        [Test]
        public void ProjectFileIsLoadedAndSavedBack()
        {
            var project = Load();

            CollectionAssert.AreEqual(new[] { "Design", "Build" }, project.Tasks.Select(task => task.TaskName));
            Assert.AreEqual(new DateTime(2013, 8, 13, 8, 0, 0), project.Tasks[1].StartDate);
            Assert.AreEqual("Ivanov", project.ResourceList.Single().ResourceName);
            StringAssert.Contains("Ivanov", project.Tasks[1].AssignedResources);

            project.Tasks[0].TaskName = "Design review";
            var saved = new MemoryStream();
            project.SaveTo(saved);
            // SaveTo leaves the stream at its end; it must be rewound, or FromStream would read
            // nothing.
            saved.Position = 0;
            var reloaded = Project.FromStream(saved);

            CollectionAssert.AreEqual(new[] { "Design review", "Build" }, reloaded.Tasks.Select(task => task.TaskName));
            StringAssert.Contains("Ivanov", reloaded.Tasks[1].AssignedResources);
        }

        [Test]
        public void AssignmentOfATaskOutsideTheTaskListIsSkipped()
        {
            // Adds a second assignment that points at task UID 0, which is not in the task list,
            // just before the closing Assignments tag.
            var text = File.ReadAllText(Path.Combine(TestContext.CurrentContext.TestDirectory, "project.xml")).Replace("</Assignments>",
                "<Assignment><UID>2</UID><TaskUID>0</TaskUID><ResourceUID>-65535</ResourceUID></Assignment></Assignments>");

            var project = Project.FromStream(new MemoryStream(Encoding.UTF8.GetBytes(text)));

            CollectionAssert.AreEqual(new[] { "Design", "Build" }, project.Tasks.Select(task => task.TaskName));
            // The real assignment is still applied, so skipping the stray one does not drop the
            // others.
            StringAssert.Contains("Ivanov", project.Tasks[1].AssignedResources);
        }

        [Test]
        public void EachEffortChangeSpreadsTheWorkOverTheAssignments()
        {
            var project = Load();

            project.Tasks[1].Effort = TimeSpan.FromHours(24);
            // Two changes in a row; the saved assignment must carry only the last value, 32 h, and
            // not a sum or the first value.
            project.Tasks[1].Effort = TimeSpan.FromHours(32);

            var saved = new MemoryStream();
            project.SaveTo(saved);
            saved.Position = 0;
            XNamespace ns = "http://schemas.microsoft.com/project";
            var assignment = XDocument.Load(saved).Descendants(ns + "Assignment").Single();
            // XmlConvert.ToTimeSpan parses the xs:duration text, for example PT32H0M0S, that
            // Project writes for Work.
            Assert.AreEqual(TimeSpan.FromHours(32), XmlConvert.ToTimeSpan(assignment.Element(ns + "Work").Value));
            Assert.AreEqual(TimeSpan.FromHours(32), XmlConvert.ToTimeSpan(assignment.Element(ns + "RemainingWork").Value));
            // No Resume element is written for the assignment.
            Assert.IsNull(assignment.Element(ns + "Resume"));
        }

        [Test]
        public void CalendarExceptionRangeGivesEachDayItsOwnHours()
        {
            var schedule = Load().BaseCalendar.Schedule;

            // Five working hours from 08:00 end at 14:00, so the calendar puts one non-working
            // hour in that span on 13 August.
            Assert.AreEqual(new DateTime(2013, 8, 13, 14, 0, 0), schedule.GetEnd(new DateTime(2013, 8, 13, 8, 0, 0), TimeSpan.FromHours(5)));
            Assert.AreEqual(TimeSpan.FromHours(2), schedule.GetEffort(new DateTime(2013, 8, 17), new DateTime(2013, 8, 18)));
            // 17 and 18 August each give their own 2 hours, so every day of an exception range
            // carries its own working times.
            Assert.AreEqual(TimeSpan.FromHours(2), schedule.GetEffort(new DateTime(2013, 8, 18), new DateTime(2013, 8, 19)));
        }
    }
}
