/*
 * Converts between resource assignment lists and comma-separated resource text, where each entry
 * is a resource ID or name optionally followed by a bracketed percentage. Parsing splits on
 * commas, strips the bracket part, and looks the key up by ID, then by name, in a
 * GanttResourcesCollection; ParseAllocUnitsString reads the percentage. The two conversion methods
 * build the new assignments in a scratch collection and copy them into the target only when
 * IsContentEqual finds a difference. Percentages are formatted and parsed with
 * GanttBase.EnglishCulture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Utils;
using System.Collections;

namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
    public class ConverterUtils
    {
        /// <summary>
        /// Returns a resource text (e.g. Fred[50%],Mary[100%]) based on the ID if idOrName=true.
        /// </summary>
        /// <param name="assignments"></param>
        /// <param name="idOrName">If true, returns a resource text based on <see cref="IGanttResource.ResourceID"/> otherwise on <see cref="IGanttResource.ResourceName"/>.</param>
        /// <param name="round">If true, all resource allocation values will be rounded e.g. 50%, 100%, etc.</param>
        /// <returns></returns>
        public static string GetResourcesText(IList<ResourceAssignment> assignments, bool idOrName, bool round)
        {
            string text = string.Empty;
            string res;
            foreach (ResourceAssignment assgn in assignments)
            {
                // idOrName true selects the ID, false the name.
                res = idOrName?assgn.Resource.ResourceID : assgn.Resource.ResourceName;

                // A 100% assignment yields an empty suffix, so TrimEnd removes the leftover space.
                // Example: Fred at 50 and Mary at 100 give "Fred [50%],Mary"; an empty list gives
                // an empty string.
                text += string.Format("{0} {1}", res, AllocationUnitText(assgn, round));
                text = text.TrimEnd();
                text += ",";
            }
            return text.TrimEnd(',');
        }

        /// <summary>
        /// This method adds only the instances of IGanttResource that have an assignment.
        /// </summary>
        /// <returns></returns>
        internal static IList<IGanttResource> GetAssignedResourceInstances(IList<ResourceAssignment> assignments)
        {
            IList<IGanttResource> resources = new List<IGanttResource>();
            foreach (ResourceAssignment assgn in assignments)
            {
                // Adds one entry per assignment, in order, so a resource assigned twice appears
                // twice.
                resources.Add(assgn.Resource);
            }

            return resources;
        }
        
        private static string AllocationUnitText(ResourceAssignment assgn, bool round)
        {
            // Exactly 100 is the default and is left out of the text.
            if (assgn.AllocationUnits == 100) return string.Empty;

            // F0 rounds to a whole number and G keeps the digits, so 33.333 gives 33 or 33.333.
            string format = round ? "F0" : "G";
            return string.Format("[{0}%]", assgn.AllocationUnits.ToString(format, GanttBase.EnglishCulture.NumberFormat));
        }

        /// <summary>
        /// Returns a list of resource keys (given in the input text, but not found in the matching resource list).
        /// </summary>
        /// <param name="resourceText"></param>
        /// <param name="ganttResources"></param>
        /// <returns></returns>
        internal static List<string> GetMissingResourceKeys(string resourceText, GanttResourcesCollection ganttResources)
        {
            List<string> missingKeys = new List<string>();
            if (!string.IsNullOrEmpty(resourceText))
            {
                // Example: "Fred [50%], Bob", where only Fred exists by ID or name, returns
                // ["Bob"]; blank entries, such as the one after a trailing comma, are ignored.
                string[] resTextList = resourceText.Split(',');
                string cleanRes;
                double allocUnits;
                IGanttResource gRes;
                foreach (string res in resTextList)
                {
                    cleanRes = res;
                    allocUnits = 100;
                    if (cleanRes.IndexOf('[') != -1)
                    {
                        // The substring from '[' onward is the percentage part and the text before
                        // it is the key; cleanRes still equals res here, so both index calls
                        // agree.
                        allocUnits = ParseAllocUnitsString(cleanRes.Substring(res.IndexOf('[')));
                        cleanRes = res.Substring(0, cleanRes.IndexOf('['));
                    }
                    cleanRes = cleanRes.Trim();
                                                    
                    // The ID lookup comes first; the name is tried only when no resource has this
                    // ID.
                    gRes = ganttResources[cleanRes];
                    if (gRes == null) gRes = ganttResources.GetResourceByName(cleanRes.Trim());

                    if (gRes == null && cleanRes.Length > 0) missingKeys.Add(cleanRes);
                }
            }

            return missingKeys;
        }

        /// <summary>
        /// convert resource text to resource assignments.
        /// </summary>
        /// <param name="resourceText"></param>
        /// <param name="ganttResources"></param>
        /// <param name="assignments"></param>
        public static void ConvertResourceTextToAssignments(string resourceText, GanttResourcesCollection ganttResources, IList<ResourceAssignment> assignments)
        {
            // The parent activity is null because this collection serves only as a buffer, and
            // this method never reads its AsText.
            ResourceAssignmentCollection buffCollection = new ResourceAssignmentCollection(null);
            if (!string.IsNullOrEmpty(resourceText))
            {
                string[] resTextList = resourceText.Split(',');
                string cleanRes;
                double allocUnits;
                IGanttResource gRes;
                foreach (string res in resTextList)
                {
                    cleanRes = res;
                    allocUnits = 100;
                    if (cleanRes.IndexOf('[') != -1)
                    {
                        allocUnits = ParseAllocUnitsString(cleanRes.Substring(res.IndexOf('[')));
                        cleanRes = res.Substring(0, cleanRes.IndexOf('['));
                    }

                    gRes = ganttResources[cleanRes.Trim()];
                    if (gRes == null) gRes = ganttResources.GetResourceByName(cleanRes.Trim());

                    if (gRes != null)
                    {
                        // Unknown keys are dropped, and a resource listed twice keeps its first
                        // percentage; values above 100000 are capped by the ResourceAssignment
                        // constructor.
                        if (!buffCollection.ContainsResource(gRes))
                            buffCollection.Add(new ResourceAssignment(gRes, allocUnits));
                    }
                }
            }

            #region this code is executed only if content doesn't match up
            // The target is rewritten only when order, resources or percentages differ, so
            // reapplying the same text makes no Clear or Add calls on it.
            if (!IsContentEqual(buffCollection, assignments))
            {
                using (new DelayUpdates())
                {
                    // Clearing and refilling happen inside one DelayUpdates scope, which is
                    // disposed after the last Add.
                    assignments.Clear();

                    foreach (ResourceAssignment res in buffCollection) assignments.Add(res);
                }
            }
            #endregion
        }

        /// <summary>
        /// convert the specified resources to assignments we can use.
        /// </summary>
        /// <param name="selectedResources"></param>
        /// <param name="assignments"></param>
        internal static void ConvertSelectedResourcesToAssignments(IEnumerable selectedResources, IList<ResourceAssignment> assignments)
        {
            ResourceAssignmentCollection buffCollection = new ResourceAssignmentCollection(null);
            // The foreach casts each element to IGanttResource, so any other element type throws
            // InvalidCastException; each resource gets 100%, and duplicates are skipped.
            foreach (IGanttResource resource in selectedResources)
            {
                if (!buffCollection.ContainsResource(resource)) buffCollection.Add(new ResourceAssignment(resource));
            }
            #region this code is executed only if content doesn't match up
            if (!IsContentEqual(buffCollection, assignments))
            {
                using (new DelayUpdates())
                {
                    assignments.Clear();

                    foreach (ResourceAssignment res in buffCollection) assignments.Add(res);
                }
            }
            #endregion
        }

        private static bool IsContentEqual(IList<ResourceAssignment> left, IList<ResourceAssignment> right)
        {
            // The comparison is positional, with reference equality on resources and exact
            // equality on percentages, so [Fred, Mary] against [Mary, Fred] counts as different.
            if (left.Count != right.Count) return false;

            for (int i = 0; i < left.Count; i++)
            {
                if (left[i].Resource != right[i].Resource || left[i].AllocationUnits != right[i].AllocationUnits) return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the double representation of an allocunits string (e.g. 50%).
        /// </summary>
        /// <param name="allocUnits"></param>
        /// <returns></returns>
        public static double ParseAllocUnitsString(string allocUnits)
        {
            // Trims spaces, brackets and percent signs from both ends, so "[50%]" and " 50 % "
            // both become "50".
            allocUnits = allocUnits.Trim(new char[] { ' ', '[', ']', '%' });

            double result = 100;
            // Text that does not parse, including an empty string, falls back to 100, the same
            // default as an entry without brackets.
            if (!double.TryParse(allocUnits, System.Globalization.NumberStyles.Number, GanttBase.EnglishCulture.NumberFormat, out result))
                result = 100;

            return result;
        }
    }
}
