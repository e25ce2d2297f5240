/*
 * Holds configurable element names for task fields, plus static helpers that convert project data
 * to and from text. The helpers handle dependency-type codes, lag and duration strings,
 * time-of-day strings, and comma-separated resource lists that become assignment objects. The two
 * dependency helpers are inverse maps over the codes 0 to 3, and each defaults to FinishToStart.
 */
using System;

using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.ValueConverters;

namespace MelleRa.ProjectModel
{
    public class XElementSubElementNames
    {
        public string IDField { get; set; }
        public string TaskNameField { get; set; }
        public string IndentLevelField { get; set; }
        public string StartDateField { get; set; }
        public string PredecessorIndicesField { get; set; }
        public string EndDateField { get; set; }
        public string EffortField { get; set; }
        public string DurationField { get; set; }
        public string PreferredStartTimeField { get; set; }
        public string ProgressPercentField { get; set; }
        public string AssignedResourcesField { get; set; }
        public string DescriptionField { get; set; }
        public string SortOrderField { get; set; }
        public string TypeField { get; set; }
        public string WBSField { get; set; }
    }


    class Utils
    {
        public static string ToString(DependencyType dp)
        {
            switch (dp)
            {
                case(DependencyType.FinishToFinish):
                    return ("0");
                case(DependencyType.FinishToStart):
                    return ("1");
                case(DependencyType.StartToFinish):
                    return ("2");
                case(DependencyType.StartToStart):
                    return ("3");
            }
            // Values not listed fall through to "1", the FinishToStart code.
            return ("1");
        }

        public static DependencyType ToDepType(string depString)
        {
            // A null string throws here; any text outside 0 to 3 yields FinishToStart.
            switch (depString.ToLower())
            {
                case("0"):
                    return (DependencyType.FinishToFinish);
                case("1"):
                    return (DependencyType.FinishToStart);
                case("2"):
                    return (DependencyType.StartToFinish);
                case("3"):
                    return (DependencyType.StartToStart);
            }
            return DependencyType.FinishToStart;
        }

        public static double TenthOfAMinuteToHours(string tenthOfAMinute)
        {
            // Unparseable input leaves 0, giving 0 hours. An hour holds 600 tenths of a minute, so
            // "9000" gives 15.
            double toam=0;
            double.TryParse(tenthOfAMinute, out toam);
            return (toam/600);
        }

        public static string ToLagString(TimeSpan ts)
        {
            // This is the inverse unit of TenthOfAMinuteToHours: 1.5 hours is 90 minutes, written
            // as "900".
            return ((ts.TotalMinutes*10).ToString());
        }

        public static string ToString(TimeSpan ts)
        {
            string tss=string.Empty;
            // Negative spans return an empty string.
            if (ts >= TimeSpan.Zero)
            {
                tss=tss+"PT";
                // Whole hours include days, so 1 day, 2 hours and 5 minutes gives "PT26H5M0S".
                int nidays=(int)Math.Floor(ts.TotalHours);
                tss=tss+nidays.ToString()+"H";
                tss = tss + ts.Minutes.ToString() + "M";
                tss = tss + ts.Seconds.ToString() + "S";

            }
            return (tss);
        }

        public static TimeSpan ToTimeOfDay(string timeOfDayString)
        {
            // Needs at least three colon-separated numeric parts. Fewer parts throw
            // IndexOutOfRangeException, and non-numeric parts throw FormatException.
            string[] sstr = timeOfDayString.Split(':');
            TimeSpan tsr = TimeSpan.Zero;
            tsr = new TimeSpan(int.Parse(sstr[0]), int.Parse(sstr[1]), int.Parse(sstr[2]));
            return (tsr);
        }

        static internal AssignmentsList ConvertResourceTextToAssignments(ProjectTask task, Project project)
        {
            // The list stays empty when the task has no assigned resources.
            AssignmentsList rv = new AssignmentsList();
            if (!string.IsNullOrEmpty(task.AssignedResources))
            {
                string[] assignStrs = task.AssignedResources.Split(',');
                foreach (var v in assignStrs)
                {
                    string vv = v;
                    // Entries without a bracket suffix get 100 allocation units.
                    double allocUnits=100;
                    if (vv.IndexOf('[') != -1)
                    {
                        // Everything from the bracket onward is parsed for units, and the name is
                        // cut off before it.
                        allocUnits = ConverterUtils.ParseAllocUnitsString(v.Substring(v.IndexOf('[')));
                        vv=vv.Substring(0, vv.IndexOf('['));
                    }
                    vv = vv.Trim();
                    // Names are matched first; only when none matches is the text tried as a
                    // numeric resource ID. Entries that resolve to neither are skipped.
                    ProjectResource pr = project.ResourceList.GetResourceByName(vv);
                    if (pr == null)
                    {
                        int rsrcid = 0;
                        if (int.TryParse(vv, out rsrcid))
                            pr = project.ResourceList.GetResourceByID(rsrcid);
                    }
                    if (pr != null)
                    {
                        // A resource listed twice gets one assignment object, which is added to
                        // the list again rather than duplicated.
                        if (rv.GetAssignmentByResourceID(pr.ID).Length == 0)
                        {
                            ProjectAssignment pa = project.CreateAssignment();
                            pa.ResourceUID = pr.ID;
                            pa.TaskUID = task.ID;
                            // The int cast truncates fractional units toward zero.
                            pa.AllocationUnits = (int)allocUnits;
                            rv.Add(pa);
                        }
                        else
                            rv.Add(rv.GetAssignmentByResourceID(pr.ID)[0]);


                    }
                }

            }
            return rv;
        }
    }
}
