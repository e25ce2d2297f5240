using System;
using System.IO;
using System.Linq;
using MelleRa.ProjectModel;
using NUnit.Framework;

namespace MelleRa.Windows.Controls.Tests
{
    [TestFixture]
    public class ProjectXmlTests
    {
        private static Project Load()
        {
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
            saved.Position = 0;
            var reloaded = Project.FromStream(saved);

            CollectionAssert.AreEqual(new[] { "Design review", "Build" }, reloaded.Tasks.Select(task => task.TaskName));
            StringAssert.Contains("Ivanov", reloaded.Tasks[1].AssignedResources);
        }

        [Test]
        public void CalendarExceptionRangeGivesEachDayItsOwnHours()
        {
            var schedule = Load().BaseCalendar.Schedule;

            Assert.AreEqual(new DateTime(2013, 8, 13, 14, 0, 0), schedule.GetEnd(new DateTime(2013, 8, 13, 8, 0, 0), TimeSpan.FromHours(5)));
            Assert.AreEqual(TimeSpan.FromHours(2), schedule.GetEffort(new DateTime(2013, 8, 17), new DateTime(2013, 8, 18)));
            Assert.AreEqual(TimeSpan.FromHours(2), schedule.GetEffort(new DateTime(2013, 8, 18), new DateTime(2013, 8, 19)));
        }
    }
}
