/*
 * Exposes a task stored as one XML element as typed, change-notifying properties, each mapped to a
 * child element through the names in SubElemNames. Getters read through the wrapper's helpers, so
 * a missing child gives a default such as 0, an empty string, a zero span or the current time.
 * Each setter writes only when the value differs or the child is absent, then raises
 * PropertyChanged and sets IsDirty. Effort falls back to Duration when its stored value is zero,
 * and setting Effort also sets Duration.
 */
using System;
using System.Windows;
using System.Xml.Linq;
using System.Xml;

namespace MelleRa.ProjectModel
{
    public class XElementTask : XElementWrapper
    {
        /// <summary>
        /// Set once by the constructor; a null field name makes the matching getter return its
        /// default.
        /// </summary>
        private XElementSubElementNames subElemNames;

        private bool isDirty = false;

        public XElementTask(XElement element, XElementSubElementNames names, XNamespace ns, XDocument doc) :base(element,ns,doc)
        {
            SubElemNames = names;
            // Cleared after the base constructor, so a freshly wrapped element starts clean.
            IsDirty = false;
        }

        public XElementSubElementNames SubElemNames
        {
            get
            {
                return subElemNames;
            }
            private set
            {
                subElemNames = value;
            }
        }

        /// <summary>
        /// Every writing setter sets this flag; only the constructor and outside callers, such as
        /// the project loader for its top task, clear it.
        /// </summary>
        public bool IsDirty
        {
            get { return isDirty; }
            set { isDirty = value; }
        }
        #region Public Properties

        public int ID
        {
            get
            {
                return GetIntDescendantValue(SubElemNames.IDField, 0);
            }
            set
            {
                // The absence test matters because a missing UID reads as 0; assigning 0 to such a
                // task still creates the element instead of being skipped as unchanged.
                if ((ID != value) || XElement.Element(Namespace + SubElemNames.IDField) == null)
                {
                    XElement.SetElementValue(Namespace + SubElemNames.IDField, value);

                    OnPropertyChanged("ID");
                    IsDirty = true;
                }
            }
        }

        public string TaskName
        {
            get
            {
                return GetDescendantValue(SubElemNames.TaskNameField);
            }
            set
            {
                if ((TaskName != value) || XElement.Element(Namespace + SubElemNames.TaskNameField) == null)
                {
                    XElement.SetElementValue(Namespace + SubElemNames.TaskNameField, value);
                    OnPropertyChanged("TaskName");
                    IsDirty = true;
                }
            }
        }

        public virtual int IndentLevel
        {
            get
            {
                return GetIntDescendantValue(SubElemNames.IndentLevelField, 0);
            }
            set
            {
                if ((IndentLevel != value) || XElement.Element(Namespace + SubElemNames.IndentLevelField) == null)
                {
                    XElement.SetElementValue(Namespace + SubElemNames.IndentLevelField, value);
                    OnPropertyChanged("IndentLevel");
                    IsDirty = true;
                }
            }
        }

        public virtual ProjectTaskType Type
        {
            get
            {
                // Stored as the enum's integer value; a missing element reads as 0 cast to the
                // enum.
                return (ProjectTaskType)GetIntDescendantValue(SubElemNames.TypeField, 0);
            }
            set
            {
                if ((Type != value) || XElement.Element(Namespace + SubElemNames.TypeField) == null)
                {
                    XElement.SetElementValue(Namespace + SubElemNames.TypeField, (int)value);
                    OnPropertyChanged("Type");
                    IsDirty = true;
                }
            }
        }

        public virtual DateTime StartDate
        {
            get
            {
                // A missing start reads as the current time, so the setter's comparison runs
                // against now; the absence test still forces the element to be written.
                return GetDateDescendantValue(SubElemNames.StartDateField);
            }
            set
            {
                if ((StartDate != value) || XElement.Element(Namespace + SubElemNames.StartDateField) == null)
                {
                    // Written through XmlConvert, giving XML date-time text that the getter's
                    // DateTime conversion parses back.
                    string strDateTime = System.Xml.XmlConvert.ToString(value, XmlDateTimeSerializationMode.Unspecified);
                    XElement.SetElementValue(Namespace + SubElemNames.StartDateField, strDateTime);
                    OnPropertyChanged("StartDate");
                    IsDirty = true;
                }
            }
        }

        public virtual string PredecessorIndices
        {
            get
            {
                return GetDescendantValue(SubElemNames.PredecessorIndicesField);
            }
            set
            {
                if ((PredecessorIndices != value) ||
                    XElement.Element(Namespace + SubElemNames.PredecessorIndicesField) == null)
                {
                    XElement.SetElementValue(Namespace + SubElemNames.PredecessorIndicesField, value);
                    OnPropertyChanged("PredecessorIndices");
                    IsDirty = true;
                }
            }
        }

        public virtual DateTime EndDate
        {
            get
            {
                return GetDateDescendantValue(SubElemNames.EndDateField);
            }
            set
            {
                if ((EndDate != value) || XElement.Element(Namespace + SubElemNames.EndDateField) == null)
                {
                    string strDateTime = System.Xml.XmlConvert.ToString(value, XmlDateTimeSerializationMode.Unspecified);
                    XElement.SetElementValue(Namespace + SubElemNames.EndDateField, strDateTime);
                    OnPropertyChanged("EndDate");
                    IsDirty = true;
                }
            }
        }

        public virtual TimeSpan Effort
        {
            get
            {
                // A zero or absent Work element falls back to Duration, so a task holding only a
                // two-day Duration reports two days of effort.
                TimeSpan timespan = GetTimeSpanDescendantValue(SubElemNames.EffortField);
                if (timespan == TimeSpan.Zero)
                    return Duration;
                else
                    return timespan;
            }
            set
            {
                // The check reads the stored Work rather than the Effort getter, so a task with
                // zero Work whose Duration already equals the new value still gets Work written.
                if (XElement.Element(Namespace + SubElemNames.EffortField) == null ||
                    GetTimeSpanDescendantValue(SubElemNames.EffortField) != value)
                {
                    string strTimeVal = Utils.ToString(value);
                    XElement.SetElementValue(Namespace + SubElemNames.EffortField, strTimeVal);
                    OnPropertyChanged("Effort");
                    IsDirty = true;
                }

                // Runs on every Effort assignment, whether or not Work changed; Duration's own
                // check skips an unchanged value.
                Duration = value;
            }
        }

        /// <summary>
        /// Raw stored Work without the Duration fallback; zero when absent.
        /// </summary>
        protected TimeSpan GetEffortInSource()
        {
            return GetTimeSpanDescendantValue(SubElemNames.EffortField);
        }

        public TimeSpan Duration
        {
            get
            {
                // No fallback here: an absent Duration reads as zero.
                return GetTimeSpanDescendantValue(SubElemNames.DurationField);
            }
            set
            {
                if ((Duration != value) || XElement.Element(Namespace + SubElemNames.DurationField) == null)
                {
                    string strTimeVal = Utils.ToString(value);
                    XElement.SetElementValue(Namespace + SubElemNames.DurationField, strTimeVal);
                    OnPropertyChanged("Duration");
                    IsDirty = true;
                }
            }
        }

        public virtual DateTime PreferredStartTime
        {
            get
            {
                return GetDateDescendantValue(SubElemNames.PreferredStartTimeField);
            }
            set
            {
                if ((PreferredStartTime != value) || XElement.Element(Namespace + SubElemNames.PreferredStartTimeField) == null)
                {
                    string strDateTime = System.Xml.XmlConvert.ToString(value, XmlDateTimeSerializationMode.Unspecified);
                    XElement.SetElementValue(Namespace + SubElemNames.PreferredStartTimeField, strDateTime);
                    OnPropertyChanged("PreferredStartTime");
                    IsDirty = true;
                }
            }
        }

        public double ProgressPercent
        {
            get
            {
                // Reads 0.0 when missing; the setter stores the number through SetElementValue's
                // XML numeric conversion.
                return GetDoubleDescendantValue(SubElemNames.ProgressPercentField, 0.0);
            }
            set
            {
                if ((ProgressPercent != value) || XElement.Element(Namespace + SubElemNames.ProgressPercentField) == null)
                {
                    XElement.SetElementValue(Namespace + SubElemNames.ProgressPercentField, value);
                    OnPropertyChanged("ProgressPercent");
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Project.UpdateAssignmentWorks treats an empty value from this property as a task without
        /// resources and gives it a placeholder assignment.
        /// </summary>
        public virtual string AssignedResources
        {
            get
            {
                // Getter and setter must name the same element for the change check to work.
                return GetDescendantValue(SubElemNames.AssignedResourcesField);
            }
            set
            {
                if ((AssignedResources != value) ||
                    XElement.Element(Namespace + SubElemNames.AssignedResourcesField) == null)
                {
                    XElement.SetElementValue(Namespace + SubElemNames.AssignedResourcesField, value);
                    OnPropertyChanged("AssignedResources");
                    IsDirty = true;
                }
            }
        }


        public string Description
        {
            get
            {
                return GetDescendantValue(SubElemNames.DescriptionField);
            }
            set
            {
                if ((Description != value) || XElement.Element(Namespace + SubElemNames.DescriptionField) == null)
                {
                    XElement.SetElementValue(Namespace + SubElemNames.DescriptionField, value);
                    OnPropertyChanged("Description");
                    IsDirty = true;
                }
            }
        }

        public virtual int SortOrder
        {
            get
            {
                // A missing element reads as 0, the same as an explicit 0, and the absence test
                // lets 0 still be written.
                return GetIntDescendantValue(SubElemNames.SortOrderField, 0);
            }
            set
            {
                if ((SortOrder != value) || XElement.Element(Namespace + SubElemNames.SortOrderField) == null)
                {
                    XElement.SetElementValue(Namespace + SubElemNames.SortOrderField, value);
                    OnPropertyChanged("SortOrder");
                    IsDirty = true;
                }
            }
        }

        public virtual string WBS
        {
            get
            {
                return GetDescendantValue(SubElemNames.WBSField);
            }
            set
            {
                if ((WBS != value) || XElement.Element(Namespace + SubElemNames.WBSField) == null)
                {
                    XElement.SetElementValue(Namespace + SubElemNames.WBSField, value);
                    OnPropertyChanged("WBS");
                    IsDirty = true;
                }
            }
        }

        #endregion
    }
}
