/*
 * Tests that work-time schedules count effort only inside working hours: they move a start or an
 * end across breaks, weekends and holidays, turn a time span into effort and back, and merge
 * overlapping time periods. The schedule tests take their schedule either from the built-in
 * eight-by-five schedule or from a calendar string. The string lists each weekday's periods and
 * can add holidays or working exception days. The expected dates are worked out by hand from those
 * hours.
 */
using System;
using MelleRa.Windows.Controls.Gantt;
using NUnit.Framework;

namespace MelleRa.Windows.Controls.Tests
{
    [TestFixture]
    public class WorkTimeTests
    {
        /// <summary>
        /// Each weekday works 09:00–12:00 and 13:00–17:00, so a span that crosses noon loses the
        /// one-hour lunch break.
        /// </summary>
        private const string WeekWithLunch = "mon 09:00:00 12:00:00, 13:00:00 17:00:00; tue 09:00:00 12:00:00, 13:00:00 17:00:00; " +
            "wed 09:00:00 12:00:00, 13:00:00 17:00:00; thu 09:00:00 12:00:00, 13:00:00 17:00:00; fri 09:00:00 12:00:00, 13:00:00 17:00:00";

        [Test]
        public void EightByFiveScheduleSkipsTheWeekend()
        {
            var schedule = WorkTimeSchedule.Schedule8X5;
            var friday = new DateTime(2013, 8, 9, 14, 0, 0);

            // The expected values imply an 08:00–16:00 day. From Friday 14:00, two hours run to
            // 16:00, the weekend is skipped, and the other two hours run from Monday 08:00 to
            // 10:00.
            Assert.AreEqual(new DateTime(2013, 8, 12, 10, 0, 0), schedule.GetEnd(friday, TimeSpan.FromHours(4)));
            Assert.AreEqual(TimeSpan.FromHours(4), schedule.GetEffort(friday, new DateTime(2013, 8, 12, 10, 0, 0)));
            // GetStart is the inverse of GetEnd: it walks back four working hours from Monday
            // 10:00 and lands on Friday 14:00.
            Assert.AreEqual(friday, schedule.GetStart(new DateTime(2013, 8, 12, 10, 0, 0), TimeSpan.FromHours(4)));
            // Saturday is not working time, so the time moves forward to Monday's first working
            // hour.
            Assert.AreEqual(new DateTime(2013, 8, 12, 8, 0, 0), schedule.ConvertToNextWorkingTime(new DateTime(2013, 8, 10, 10, 0, 0)));
        }

        [Test]
        public void CalendarStringGivesLunchBreakAndHoliday()
        {
            var calendar = new Calendar(WeekWithLunch + " HOL 2013-08-13");
            var schedule = calendar.Schedule;

            // One hour runs from 11:00 to 12:00, lunch is skipped, and two more hours run from
            // 13:00 to 15:00.
            Assert.AreEqual(new DateTime(2013, 8, 12, 15, 0, 0), schedule.GetEnd(new DateTime(2013, 8, 12, 11, 0, 0), TimeSpan.FromHours(3)));
            Assert.AreEqual(TimeSpan.FromHours(3), schedule.GetEffort(new DateTime(2013, 8, 12, 11, 0, 0), new DateTime(2013, 8, 12, 15, 0, 0)));
            // One hour runs from 16:00 to 17:00 on Monday. Tuesday is the holiday, so the last
            // hour is Wednesday 09:00–10:00.
            Assert.AreEqual(new DateTime(2013, 8, 14, 10, 0, 0), schedule.GetEnd(new DateTime(2013, 8, 12, 16, 0, 0), TimeSpan.FromHours(2)));

            // The new entry has the same date under another name, so the expected end stays the
            // same.
            calendar._holidayList[0] = new ExceptionDay("Renamed", new DateTime(2013, 8, 13));
            Assert.AreEqual(new DateTime(2013, 8, 14, 10, 0, 0), schedule.GetEnd(new DateTime(2013, 8, 12, 16, 0, 0), TimeSpan.FromHours(2)));
        }

        [Test]
        public void WorkingExceptionDayAddsItsOwnHours()
        {
            // The exception makes Saturday a working day from 10:00 to 14:00, on top of the
            // weekday schedule.
            var calendar = new CalendarWithExceptions(new Calendar(WeekWithLunch), "WorkDaySpecific 2013-08-17 TimePeriod 10:00:00 14:00:00");
            var schedule = CalendarWithExceptions.CreateWorkTimeSchedule(calendar);

            Assert.IsFalse(calendar.IsHoliday(new DateTime(2013, 8, 17)));
            Assert.IsTrue(calendar.IsHoliday(new DateTime(2013, 8, 18)));
            // One hour runs from Friday 16:00 to 17:00, and the second runs on the working
            // Saturday from 10:00 to 11:00.
            Assert.AreEqual(new DateTime(2013, 8, 17, 11, 0, 0), schedule.GetEnd(new DateTime(2013, 8, 16, 16, 0, 0), TimeSpan.FromHours(2)));
            // One hour runs from 13:00 to 14:00 on Saturday. Sunday stays a holiday, so the end is
            // Monday 09:00 + 1h.
            Assert.AreEqual(new DateTime(2013, 8, 19, 10, 0, 0), schedule.GetEnd(new DateTime(2013, 8, 17, 13, 0, 0), TimeSpan.FromHours(2)));
        }

        [Test]
        public void OverlappingPeriodsAreMergedAndCountedOnce()
        {
            var day = new DateTime(2013, 8, 12);
            Func<double, double, TimePeriod> hours = (from, to) => new TimePeriod(day.AddHours(from), day.AddHours(to));

            // 7–12 covers both other periods, so one period of 5 hours remains.
            var covering = new TimePeriodCollection(new[] { hours(8, 9), hours(10, 11), hours(7, 12) });
            // 8–9 touches 9–10.5, which overlaps 10–11, so all three merge into 8–11 and count 3
            // hours rather than the 4 they sum to.
            var fromPreviousEnd = new TimePeriodCollection(new[] { hours(8, 9), hours(10, 11), hours(9, 10.5) });
            // 8.5–11.5 starts inside 8–9 and swallows 10–11, giving 8–11.5, which is 3.5 hours.
            var intoNext = new TimePeriodCollection(new[] { hours(8, 9), hours(10, 11), hours(8.5, 11.5) });

            CollectionAssert.AreEqual(new[] { hours(7, 12) }, covering);
            Assert.AreEqual(TimeSpan.FromHours(5), covering.Duration);
            CollectionAssert.AreEqual(new[] { hours(8, 11) }, fromPreviousEnd);
            Assert.AreEqual(TimeSpan.FromHours(3), fromPreviousEnd.Duration);
            CollectionAssert.AreEqual(new[] { hours(8, 11.5) }, intoNext);
            Assert.AreEqual(TimeSpan.FromHours(3.5), intoNext.Duration);
        }
    }
}
