using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using MelleRa.Windows.Controls.Gantt.Model;
using System.Windows.Controls;
using MelleRa.Windows.Controls.Gantt.ValueConverters;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.View;
using System.Linq;
using MelleRa.Windows.Controls.Gantt.Utils;
using System.Windows.Input.StylusPlugIns;

namespace MelleRa.Windows.Controls.Gantt.Model
{
	/// <summary>
	/// Represents a specialized IGanttModel that gets its data from an <see cref="System.Collections.IEnumerable"/> list specified in the constructor.
	/// It processes an <see cref="System.Windows.Data.Binding"/> derived object, which is passed in as constructor arguments in order to build the IGanttModel
	/// from the <see cref="System.Collections.IEnumerable"/> bound list/collection.
	/// </summary>
	public class DataBoundGanttModel : BaseGanttModel
	{
		private System.Collections.IEnumerable _boundColl;
		private System.Collections.IEnumerable _resList;
		private IValueConverter _resAssgnStringConverter;
		#region Bindings
		/// <summary>
		/// This is the Binding object for ID. This is the GanttControl's unique ID for the activity. For reference
		/// resource type purposes, please refer to the RID and ResourceIDBinding for more info.
		/// </summary>
		protected System.Windows.Data.Binding IDBinding { get; private set; }

		/// <summary>
		/// This is the Binding object for Name.
		/// </summary>
		protected System.Windows.Data.Binding NameBinding { get; private set; }

		/// <summary>
		/// This is the Binding object for SortOrder. The SortOrder is then converted into an index for the
		/// order of tasks on the chart.
		/// </summary>
		protected System.Windows.Data.Binding SortOrderBinding { get; private set; }

		/// <summary>
		/// This is the Binding object for IndentLevel which shows the level of the activity from the root of
		/// the activity tree.
		/// </summary>
		protected System.Windows.Data.Binding IndentLevelBinding { get; private set; }

		/// <summary>
		/// This is the Binding object for StartTime.
		/// </summary>
		protected System.Windows.Data.Binding StartTimeBinding { get; private set; }

		/// <summary>
		/// This is the Binding object for PrefStartTime. The PrefStartTime is the user preferred start time to
		/// be used for scheduling.
		/// </summary>
		protected System.Windows.Data.Binding PrefStartTimeBinding { get; private set; }

		/// <summary>
		/// This is the Binding object for Effort.
		/// </summary>
		protected System.Windows.Data.Binding EffortBinding { get; private set; }

		/// <summary>
		/// This is the Binding object for EndTime.
		/// </summary>
		protected System.Windows.Data.Binding EndTimeBinding { get; private set; }

		/// <summary>
		/// This is the Binding object for PredecessorIndexString.
		/// </summary>
		protected System.Windows.Data.Binding PredecessorBinding { get; private set; }

		/// <summary>
		/// This is the Binding object for PercentComplete.
		/// </summary>
		protected System.Windows.Data.Binding ProgressPercentBinding { get; private set; }

		/// <summary>
		/// This is the Binding object for Schedule.
		/// </summary>
		protected System.Windows.Data.Binding ScheduleBinding { get; private set; }

		/// <summary>
		/// This is the Binding object for Decription.
		/// </summary>
		protected System.Windows.Data.Binding DescBinding { get; private set; }

		/// <summary>
		/// This is the Binding object for RName.
		/// </summary>
		protected System.Windows.Data.Binding ResourceNameBinding { get; private set; }

		/// <summary>
		/// This is the Binding object for RSchedule.
		/// </summary>
		protected System.Windows.Data.Binding ResourceScheduleBinding { get; private set; }

		/// <summary>
		/// This is the Binding object for RID.
		/// </summary>
		protected System.Windows.Data.Binding ResourceIDBinding { get; private set; }

		/// <summary>
		/// This is the WPF binding object bound to the AssignedResources property on the Activity.
		/// </summary>
		protected System.Windows.Data.Binding AssignedResourcesBinding { get; private set; }

		/// <summary>
		/// This is the WPF binding object that is used to bind to the WBS ID on a IActivity object.
		/// </summary>
		protected System.Windows.Data.Binding WBSIDBinding { get; private set; }
		#endregion

		private System.Collections.IList BoundCollAsList
		{
			get
			{
				return _boundColl as System.Collections.IList;
			}
		}

		/// <summary>
		/// Gets the DataBoundActivitiesCollection respresenting the top level of the tree of IActivity's built by the IGanttModel.
		/// </summary>
		public DataBoundActivitiesCollection DataBoundActivities
		{
			get
			{
				return (DataBoundActivitiesCollection)Activities;
			}
		}

		/// <summary>
		/// Gets or sets the date of the project starting.
		/// </summary>
		public DateTime ProjectStartDate { get; set; }

		/// <summary>
		/// Gets or sets the date of the project ending.
		/// </summary>
		public DateTime ProjectEndDate { get; set; }

		/// <summary>
		/// Gets or sets the whether the scheduling occurs from Project/Activity start or end. Refer to the
		/// ScheduleFrom enumeration.
		/// </summary>
		public ScheduleFrom ScheduleFrom { get; set; }

		/// <summary>
		/// The flag is static, so it is shared by every model instance in the process. Construction
		/// always resets it in finally blocks.
		/// </summary>
		static DataBoundGanttModel()
		{
			IsBuildingModel = false;
		}

		/// <summary>
		/// Creates a new instance of MelleRa.Windows.Controls.Gantt.Model.DataBoundGanttModel.
		/// </summary>
		/// <param name="boundColl">The <see cref="System.Collections.IEnumerable"/> to which this IGanttModel binds and builds from.</param>
		/// <param name="idBinding">Binding for IActivity.ID</param>
		/// <param name="sortOrderBinding">Binding for IActivity.SortOrder</param>
		/// <param name="nameBinding">Binding for IActivity.Name</param>
		/// <param name="indentLevelBinding">Binding for IActivity.IndentLevel</param>
		/// <param name="startTimeBinding">Binding for the start time.</param>
		/// <param name="prefStartTimeBinding">Binding for the preferred start time.</param>
		/// <param name="effortBinding">Binding for IActivity.Effort</param>
		/// <param name="endTimeBinding">Binding for the end time.</param>
		/// <param name="predecessorTaskIndexBinding">Binding for the predecessor string.</param>
		/// <param name="progressPercentBinding">Binding for the progress percentage.</param>
		/// <param name="scheduleBinding">Binding for the activity schedule.</param>
		/// <param name="descriptionBinding">Binding for the description.</param>
		/// <param name="resourcesList">A list of resources that the bound list contains.</param>
		/// <param name="resourceNameBinding">Binding for the resource name.</param>
		/// <param name="resourceIDBinding">Binding for the resource ID.</param>
		/// <param name="resourceScheduleBinding">Binding for the resource schedule.</param>
		/// <param name="assignedResourcesBinding">Binding for the assigned resources.</param>
		/// <param name="wbsIDBinding">Binding for the WBS ID.</param>
		/// <param name="schedule">The WorkTimeSchedule for the calendar. <see cref="MelleRa.Windows.Controls.Gantt.Model.WorkTimeSchedule"/></param>
		/// <param name="depConstraintHandler">The callback method to invoke when GanttControl calls ShouldEnforceDependencyConstraints</param>
		/// <param name="wbsIDHandler">The callback method to invoke when GanttControl calls ProvideDefaultWBSID</param>
		public DataBoundGanttModel(System.Collections.IEnumerable boundColl, DateTime projectStartDate, DateTime projectEndDate, ScheduleFrom scheduleFrom, bool validateDepSettings, bool enforceDependencies, bool autoCalcParentTimes, bool adjustDurationForResources, double lagStringUnitsInHours,
			System.Windows.Data.Binding idBinding, System.Windows.Data.Binding sortOrderBinding, System.Windows.Data.Binding nameBinding, System.Windows.Data.Binding indentLevelBinding,
			System.Windows.Data.Binding startTimeBinding, System.Windows.Data.Binding prefStartTimeBinding, System.Windows.Data.Binding effortBinding, System.Windows.Data.Binding endTimeBinding,
			System.Windows.Data.Binding predecessorTaskIndexBinding, System.Windows.Data.Binding progressPercentBinding, System.Windows.Data.Binding scheduleBinding, System.Windows.Data.Binding descriptionBinding,
			System.Collections.IEnumerable resourcesList, System.Windows.Data.Binding resourceNameBinding, System.Windows.Data.Binding resourceIDBinding, System.Windows.Data.Binding resourceScheduleBinding,
			System.Windows.Data.Binding assignedResourcesBinding, System.Windows.Data.Binding wbsIDBinding,
			CustomProgressCalculationCallback CustomProgressCalculation,
			WorkTimeSchedule schedule, ShouldEnforceDependencyConstraintsHandler depConstraintHandler, ProvideDefaultWBSIDHandler wbsIDHandler, IValueConverter resAssgnStringConverter)
			: base(schedule, depConstraintHandler, wbsIDHandler)
		{
			ScheduleFrom = scheduleFrom;
			ProjectStartDate = projectStartDate;
			ProjectEndDate = projectEndDate;
			ValidateDependencySetting = validateDepSettings;
			EnforceDependencyConstraints = enforceDependencies;
			AutoCalculateSummaryTaskTimes = autoCalcParentTimes;
			_boundColl = boundColl;
			_resList = resourcesList;
			AdjustDurationOnAssignment = adjustDurationForResources;
			LagStringUnitsInHours = lagStringUnitsInHours;
			this.CustomProgressCalculation = CustomProgressCalculation;
			_resAssgnStringConverter = resAssgnStringConverter;

			// Builds the tree from the flat bound list in list order, using each item's indent
			// level. A row can nest at most one level deeper than the row before it. For example,
			// indents 0, 2, 1 give A, then B as A's child (treated as level 1), then C also as A's
			// child, because C's difference from B is 0.
			Stack<DataBoundActivity> parents = new Stack<DataBoundActivity>();
			DataBoundActivity lastActivity = null;
			int lastIndentLevel = 0;

			this.IDBinding = idBinding;
			this.NameBinding = nameBinding;
			this.SortOrderBinding = sortOrderBinding;
			this.IndentLevelBinding = indentLevelBinding;
			this.StartTimeBinding = startTimeBinding;
			this.PrefStartTimeBinding = prefStartTimeBinding;
			this.EffortBinding = effortBinding;
			this.EndTimeBinding = endTimeBinding;
			this.PredecessorBinding = predecessorTaskIndexBinding;
			this.ProgressPercentBinding = progressPercentBinding;
			this.ScheduleBinding = scheduleBinding;
			this.DescBinding = descriptionBinding;
			this.ResourceNameBinding = resourceNameBinding;
			this.ResourceIDBinding = resourceIDBinding;
			this.ResourceScheduleBinding = resourceScheduleBinding;
			this.AssignedResourcesBinding = assignedResourcesBinding;
			this.WBSIDBinding = wbsIDBinding;

			this.DataBoundActivities.ConvertResourceListFromResourceString += new ConvertResourceListFromResourceStringHandler(DataBoundGanttModel_ConvertResourceListFromResourceString);

			// Activities with predecessor strings are collected and resolved only after every
			// activity exists, because a predecessor may appear later in the list than the
			// activity that points to it.
			IList<DataBoundActivity> bindDepActivities = new List<DataBoundActivity>();
			int sortOrder;

			using (DelayUpdates du = new DelayUpdates())
			{
				try
				{
					IsBuildingModel = true;
					if (this._resList != null)
					{
						foreach (var item in _resList)
						{
							GanttResources.Add(new DataBoundGanttResource(item, resourceNameBinding, resourceIDBinding, resourceScheduleBinding));
						}
					}

					// This is the 1-based position in the bound list. It is applied only when no
					// SortOrder binding exists, but it advances for every row so that it always
					// matches the list position.
					sortOrder = 1;
					foreach (var obj in _boundColl)
					{
						using (var displayIndent = new ValueBinder<int>(obj, indentLevelBinding))
						{
							int indentLevel = displayIndent.Value;
							// A negative indent has no place in the parent stack, so it stops
							// construction of the whole model.
							if (indentLevel < 0)
								throw new NotSupportedException("Specified Indent is < 0 and not supported.");

							DataBoundActivity tempActivity = CreateNewDataBoundActivity(obj);
							// The ID and WBS values are read first so that they are in place
							// before the rest of the data is transferred and before the activity
							// is added to a collection.
							tempActivity.TransferIDFromBoundToSelf(); // Must happen before TransferDataFromBoundToSelf
							tempActivity.TransferWBSFromBoundToSelf(); // Must happen before TransferDataFromBoundToSelf

							// A level-0 row, or the very first row whatever its indent, starts a
							// new root. The stack is cleared so that no later row can attach to an
							// earlier branch.
							if (indentLevel == 0 || lastActivity == null)
							{
								Activities.Add(tempActivity);
								lastActivity = tempActivity;
								lastIndentLevel = 0;
								parents.Clear(); // *Safety*
							}
							else if (indentLevel > lastIndentLevel)
							{
								lastActivity.ChildActivities.Add(tempActivity);
								parents.Push(lastActivity);
								lastActivity = tempActivity;
								// The level is increased by one, not set to indentLevel, so a jump
								// of several levels nests only one level deep.
								lastIndentLevel++;
							}
							else
							{
								// The number of levels to climb back up. When it is 0 the new row
								// becomes a sibling under the parent currently on top of the
								// stack.
								int difference = lastIndentLevel - indentLevel;
								for (int i = 1; i <= difference; i++)
								{
									parents.Pop();
								}

								DataBoundActivity parent = parents.Peek();
								parent.ChildActivities.Add(tempActivity);
								lastActivity = tempActivity;

								lastIndentLevel = lastIndentLevel - difference;
							}

							// Data is transferred only after the activity is placed in the tree,
							// so it already has its parent collection.
							tempActivity.TransferDataFromBoundToSelf();
							if (!string.IsNullOrEmpty(tempActivity.PredecessorIndexString))
							{
								bindDepActivities.Add(tempActivity);
							}
							if (this.SortOrderBinding == null)
								tempActivity.SortOrder = sortOrder;	
							sortOrder++;
						}
					}
					
					// WBS IDs are set in one pass after the whole tree exists rather than once per
					// insert.
					DataBoundActivities.UpdateChildWBSIDs(); // Do this all at once at the end.
				}
				finally
				{
					IsBuildingModel = false;
				}
			}
				
			// This second phase runs in its own DelayUpdates scope, after the tree and WBS IDs are
			// complete.
			using (DelayUpdates du = new DelayUpdates())
			{
				try
				{
					IsBuildingModel = true;
					foreach (var item in bindDepActivities) // Don't use the OrderedDependencyList here since the WBS needs to be initialized here.
					{
						ProcessPredecessorsAndAddDependencies(item);
					}

					if (this.EnforceDependencyConstraints)
					{
						// When enforcement is on, constraints are applied in the order given by
						// OrderedDependencyList over all dependencies.
						OrderedDependencyList ordDeps = new OrderedDependencyList(this.Dependencies);
						foreach (IActivity item in ordDeps)
						{
							ApplyDependencyConstraints(item);
						}
					}
				}
				finally
				{
					IsBuildingModel = false;
				}
			}
		}

		/// <summary>
		/// Reconfigures the activity based on the associated  MelleRa.Windows.Controls.Gantt.Model.IActivityDependency.
		/// This takes place based on the logic that relates each of the predecessor AwActivity's with the current AwActivity based on the DependencyType.
		/// </summary>
		/// <remarks>
		/// If you are changing the start and end dates of a  MelleRa.Windows.Controls.Gantt.Model.IActivity 
		/// and do not want constraints to be applied, you should not call this method.
		/// </remarks>
		public void ApplyDependencyConstraints(IActivity activity)
		{
			IList<IActivityDependency> predDeps = this.Dependencies.GetPredecessors(activity);
			foreach (IActivityDependency dep in predDeps)
			{
				dep.EnsureActivityOrder();
			}
		}

		/// <summary>
		/// Optimization flag used when building the model to tell the system
		/// </summary>
		public static bool IsBuildingModel { get; set; }

		/// <summary>
		/// Overridable method to provide the User code with a way to optionally return a custom version of the DataBoundActivity.
		/// </summary>
		/// <param name="boundObj"></param>
		/// <returns></returns>
		protected virtual DataBoundActivity CreateNewDataBoundActivity(object boundObj)
		{
			return new DataBoundActivity(this, boundObj, IDBinding, SortOrderBinding, NameBinding, IndentLevelBinding, StartTimeBinding, PrefStartTimeBinding, 
				EffortBinding, EndTimeBinding, PredecessorBinding, ProgressPercentBinding, ScheduleBinding, DescBinding, AssignedResourcesBinding, WBSIDBinding);
		}

		void DataBoundGanttModel_ConvertResourceListFromResourceString(object source, ConvertResourceListFromResourceStringEventArgs args)
		{
			if (!args.ConvertBack)
			{
				if (this._resAssgnStringConverter != null)
					this._resAssgnStringConverter.Convert(args, null, this, null);
				else
				{
					args.Assignments.Clear();
					ConverterUtils.ConvertResourceTextToAssignments(args.ResourceText, this.GanttResources, args.Assignments);
				}
			}
			else
			{
				if (this._resAssgnStringConverter != null)
					this._resAssgnStringConverter.ConvertBack(args, null, this, null);
				else
					args.ResourceText = ConverterUtils.GetResourcesText(args.Assignments, true, false);
			}
		}

		/// <summary>
		/// Turns the activity's predecessor string into dependency objects. Entries that name an
		/// unknown ID, or that CanAddNewDependency refuses, are skipped without reporting an error.
		/// The string is then rebuilt from the dependencies that were actually created.
		/// </summary>
		private void ProcessPredecessorsAndAddDependencies(DataBoundActivity newActivity)
		{
			if (!string.IsNullOrEmpty(newActivity.PredecessorIndexString))
			{
				int[] predIDs;
				DependencyType[] depTypes;
				TimeSpan[] lags;
				string errorMsg;
				ProcessPredecessorString(newActivity.PredecessorIndexString, this.LagStringUnitsInHours, out predIDs, out depTypes, out lags, out errorMsg);

				// This flag is cleared before UpdatePredecessorString below, so that call runs as
				// a normal update.
				newActivity.processingPredString = true; // To prevent SortID modification attempt on UpdatePredecessorString during the steps below.
				for (int i = 0; i < predIDs.Length; i++)
				{
					IActivity refActivity = this[predIDs[i]];
					if (refActivity != null)
						if (this.CanAddNewDependency(refActivity, newActivity))
							CreateNewDependencyInternal(refActivity, newActivity, depTypes[i], lags[i], true); // Ignore validation determination here.
				}
				newActivity.processingPredString = false;

				newActivity.UpdatePredecessorString();
			}
		}

		/// <summary>
		/// Returns the validity of the PredecessorString while creating its version that uses the sortorder instead of the
		/// static ID. This is specialized function that is called by PredecessorValueConverter.
		/// </summary>
		/// <param name="predIndexString"></param>
		/// <param name="editedActivity"></param>
		/// <param name="errorMessage"></param>
		/// <returns></returns>
		public bool ValidatePredecessorString(string predIndexString, IActivity editedActivity, out string errorMessage)
		{
			errorMessage = string.Empty;

			// ASSUMPTION: A valid predecessor string has all SortIDs that are valid.
			if (!string.IsNullOrEmpty(predIndexString))
			{
				int[] predIDs;
				DependencyType[] depTypes;
				TimeSpan[] lags;
				// Parse errors fail validation before any lookup happens. After that, every entry
				// must name an existing activity, and the first one that does not is reported.
				ProcessPredecessorString(predIndexString, this.LagStringUnitsInHours, out predIDs, out depTypes, out lags, out errorMessage);
				if (!string.IsNullOrEmpty(errorMessage))
					return false;

				for (int i = 0; i < predIDs.Length; i++)
				{
					IActivity refActivity = this[predIDs[i]];
					if (refActivity == null)
					{
						errorMessage = predIDs[i] + " is not a valid Activity ID";
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Processes a predecessor string of the form "1SS,2FF+2,3FS"
		/// </summary>
		/// <param name="predString"></param>
		/// <param name="predIDs"></param>
		/// <param name="depTypes"></param>
		/// <param name="lags"></param>
		public static void ProcessPredecessorString(string predString, double lagStringUnitsInHours, out int[] predIDs, out DependencyType[] depTypes, out TimeSpan[] lags, out string errorMessage)
		{
			errorMessage = string.Empty;
			IList<int> tempList = new List<int>();
			IList<DependencyType> tempDepTypes = new List<DependencyType>();
			IList<TimeSpan> tempLags = new List<TimeSpan>();

			if (!string.IsNullOrEmpty(predString))
			{
				string[] depStrs = predString.Split(new char[] { ',' });
				foreach (string ds in depStrs)
				{
					string sds = ds.Trim();
					if (sds.Length == 0)
						continue;

					string[] activityDetails = null;

					bool pos = true;
					// A minus sign anywhere in the entry makes it a negative lag. The text before
					// the first '-' is the ID and type, and the text after it is the lag.
					if (sds.Contains('-'))
					{
						activityDetails = sds.Split(new char[] { '-' });
						pos = false;
					}
					else
					{
						activityDetails = sds.Split(new char[] { '+' });
					}

					int actID = -1;
					DependencyType type = DependencyType.FinishToStart;
					TimeSpan lag = TimeSpan.Zero;

					string activityID = activityDetails[0].Trim();

					if (!int.TryParse(activityID, out actID))
					{
						// A non-numeric entry must be at least 2 characters, because its last two
						// characters are taken as the dependency type.
						if (activityID.Length < 2)
						{
							errorMessage += string.Format("Unexpected string encountered: {0}. (Valid examples: 10, 10SS, 5FS, etc.)", activityID);
							continue;
						}

						actID = -1;
						string depType = activityID.Substring(activityID.Length - 2, 2);
						activityID = activityID.Substring(0, activityID.Length - 2);

						if (!int.TryParse(activityID, out actID)) // Activity ID is a string, that is, it is non-numeric
						{
							actID = -1;
							errorMessage += activityID + " is not a valid ID (number).";
						}

						// An unknown type is recorded in the error message, but the entry is still
						// kept, using FinishToStart.
						if (actID != -1)
							if (!TryParse(depType, out type))
								errorMessage += depType + " is not a valid Dependency Type";
					}

					if (!(actID == -1))
					{
						if (activityDetails.Length > 1)
						{
							double lagNum = 0.0;
							// A lag that cannot be parsed is recorded in the error message, but
							// the entry is still kept with a zero lag.
							if (!double.TryParse(activityDetails[1].Trim(), out lagNum))
								errorMessage += activityDetails[1].Trim() + " is not a valid lag string. Specify a valid number.";

							lag = TimeSpan.FromHours(lagNum * lagStringUnitsInHours);
							if (!pos)
								lag = -lag;
						}

						if (tempList.IndexOf(actID) == -1) // Unique item?
						{
							tempList.Add(actID);
							tempDepTypes.Add(type);
							tempLags.Add(lag);
						}
					}
				}
			}

			predIDs = new int[tempList.Count];
			tempList.CopyTo(predIDs, 0);

			depTypes = new DependencyType[tempDepTypes.Count];
			tempDepTypes.CopyTo(depTypes, 0);

			lags = new TimeSpan[tempLags.Count];
			tempLags.CopyTo(lags, 0);
		}

		/// <summary>
		/// Builds the ID-based predecessor string in the same format the parser reads. It returns
		/// an empty string when the list is null or empty.
		/// </summary>
		static internal string ConstructPredecessorString(IList<IActivityDependency> dependencies, double lagStringUnitsInHours)
		{
			string retStr = string.Empty;
			if (dependencies != null)
			{
				foreach (IActivityDependency dep in dependencies)
				{
					IActivity predecessor = dep.FromActivity;
					string predecessorIndex = predecessor.ID.ToString();

					switch (dep.Type)
					{
						case DependencyType.FinishToFinish: predecessorIndex += "FF"; break;
						case DependencyType.StartToFinish: predecessorIndex += "SF"; break;
						case DependencyType.StartToStart: predecessorIndex += "SS"; break;
						default: break;
					}
					if (dep.Lag > TimeSpan.Zero)
					{
						predecessorIndex = predecessorIndex + "+" + (dep.Lag.TotalHours / lagStringUnitsInHours).ToString();
					}
					else if (dep.Lag < TimeSpan.Zero)
					{
						predecessorIndex = predecessorIndex + "-" + (-(dep.Lag.TotalHours / lagStringUnitsInHours)).ToString();
					}
					retStr += predecessorIndex;
					retStr += ",";
				}
			}
			return retStr.TrimEnd(new char[] { ',' });
		}

		/// <summary>
		/// Matching ignores case. On failure the type is still set to FinishToStart.
		/// </summary>
		private static bool TryParse(string depType, out DependencyType matchingType)
		{
			depType = depType.ToLower();
			switch (depType)
			{
				case "ss":
					matchingType = DependencyType.StartToStart;
					return true;
				case "sf":
					matchingType = DependencyType.StartToFinish;
					return true;
				case "fs":
					matchingType = DependencyType.FinishToStart;
					return true;
				case "ff":
					matchingType = DependencyType.FinishToFinish;
					return true;
			}

			matchingType = DependencyType.FinishToStart;
			return false;
		}

		protected override ActivitiesCollection CreateActivitiesCollection()
		{
			return new DataBoundActivitiesCollection(null, this);
		}

		private int GetIndent(object boundObject, string path)
		{
			return boundObject.GetValue<int>(path, new StringToIntConverter());
		}

		/// <summary>
		/// Creates a new IActivity from the specified bound object and optionally adds it the underlying <see cref="System.Collections.IEnumerable"/> that is bound to the model.
		/// If the bound object is not added to the underlying IList, it may be added later and the IActivity.ChildActivities should be handled correctly, 
		/// or given to a subsequent call to GanttControl.LoadActivities.
		/// </summary>
		/// <param name="boundObject">The object bound to the ItemsSource.</param>
		/// <returns></returns>
		public override IActivity CreateNewActivity(object boundObject)
		{
			return CreateNewActivity(boundObject, true);
		}

		/// <summary>
		/// Creates a new activity and optionally add it to the bound list (if the bound list is of type <see cref="System.Collections.IList"/>).
		/// </summary>
		/// <param name="boundObject">The boundObject from which to create the new IActivity object.</param>
		/// <param name="addToBoundList">Pass in true to add the object to the list the model is bound to, else
		/// the list will have to modified separately and then completed with a call to GanttControl.LoadActivities or equivalent. 
		/// If you attempt to set this parameter to true for a bound list that is not of type <see cref="System.Collections.IList"/>, 
		/// a <see cref="System.NotSupportedException"/> will be thrown</param>
		/// <returns></returns>
		public override IActivity CreateNewActivity(object boundObject, bool addToBoundList)
		{
			// The bound list is changed before the activity is built. This requires the bound
			// collection to implement IList.
			if (addToBoundList)
			{
				// Add it to the bound list as the first step.
				if (this.BoundCollAsList != null)
				{
					var lst = this.BoundCollAsList;
					lst.Add(boundObject);
				}
				else
					throw new NotSupportedException("The bound ItemsSource should be of type IList to be able to add the new item into it.");
			}

			// No need to raise NewActivityAdded and assign sortorder first.
			int sortOrder = GetNewSortOrder();

			DataBoundActivity act = CreateNewDataBoundActivity(boundObject);
			act.TransferIDFromBoundToSelf(); // Must happen before TransferDataFromBoundToSelf
			act.TransferWBSFromBoundToSelf(); // Must happen before TransferDataFromBoundToSelf
			this.Activities.Add(act);
			act.TransferDataFromBoundToSelf();
			act.SortOrder = sortOrder; // Explicitly assign this new sortorder again since the TransferData overrides it.

			OnNewActivityAdded(new NewActivityAddedEventArgs(act, null, -1));

			// V.IMPORTANT: 
			// If predecessors are specified for activity, then we have to process it.
			this.ProcessPredecessorsAndAddDependencies(act);

			return act;
		}

		/// <summary>
		/// Creates a new IActivityDependency for dependencies between the passed activities.
		/// The dependency is added to the <see cref="MelleRa.Windows.Controls.Gantt.Model.IGanttModel.Dependencies"/> collection,
		/// Set the type or lag as required.
		/// </summary>
		/// <param name="from">The IActivity to get out of the way of when the dependency is processed.</param>
		/// <param name="to">The IActivity to move ahead of.</param>
		/// <param name="type">the <see cref="MelleRa.Windows.Controls.Gantt.Model.DependencyType"/> that defines this dependency.</param>
		/// <param name="lag">A lead or lag TimeSpan.</param>
		/// <returns></returns>
		public override IActivityDependency CreateNewDependency(IActivity from, IActivity to, DependencyType type, TimeSpan lag)
		{
			IActivityDependency newDep = base.CreateNewDependency(from, to, type, lag);
			// The target activity is told about its new predecessor after the base class has
			// created the dependency.
			to.OnAddedPredecessorDependency(newDep);

			return newDep;
		}
	}

	/// <summary>
	/// Represents a special type of IActivities container that can be used to store multiple <see cref="MelleRa.Windows.Controls.Gantt.Model.IActivity"/> objects.
	/// </summary>
	public class DataBoundActivitiesCollection : ActivitiesCollection
	{
		#region ConvertResourceListFromResourceString Event Implementation

		private ConvertResourceListFromResourceStringHandler m_ConvertResourceListFromResourceStringHandler;

		internal event ConvertResourceListFromResourceStringHandler ConvertResourceListFromResourceString
		{
			add { m_ConvertResourceListFromResourceStringHandler = (ConvertResourceListFromResourceStringHandler)System.Delegate.Combine(m_ConvertResourceListFromResourceStringHandler, value); }
			remove { m_ConvertResourceListFromResourceStringHandler = (ConvertResourceListFromResourceStringHandler)System.Delegate.Remove(m_ConvertResourceListFromResourceStringHandler, value); }
		}

		#endregion

		/// <summary>
		/// The two dictionaries mirror each other and are kept in step only through ID
		/// property-change notifications.
		/// </summary>
		Dictionary<int, IActivity> _activityByID = new Dictionary<int, IActivity>();
		Dictionary<IActivity, int> _idByActivity = new Dictionary<IActivity, int>();

		int _indentLevel = 0;

		public DataBoundActivitiesCollection(IActivity parent, IGanttModel model)
			: base(parent, model)
		{
		}

		/// <summary>
		/// Keeps the ID lookup tables in sync when a child's ID changes.
		/// </summary>
		/// <param name="child"></param>
		/// <param name="e"></param>
		protected override void OnChildPropertyChanged(IActivity child, System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.OnChildPropertyChanged(child, e);

			if (e.PropertyName == "ID")
			{
				// The entry under the old ID is removed first, so a changed ID does not leave a
				// stale mapping behind.
				if (_idByActivity.ContainsKey(child))
				{
					int oldId = _idByActivity[child];
					_activityByID.Remove(oldId);
					_idByActivity.Remove(child);
				}

				_activityByID[child.ID] = child;
				_idByActivity[child] = child.ID;
			}
		}

		protected override void SubscribeToChildEvents(IActivity activity)
		{
			// Every child must be a DataBoundActivity. The child takes the collection's indent
			// level when it is added.
			DataBoundActivity dbactivity = activity as DataBoundActivity;
			dbactivity.ConvertResourceListFromResourceString += new ConvertResourceListFromResourceStringHandler(dbActivity_ConvertResourceListFromResourceString);
			dbactivity.IndentLevel = this.IndentLevel;

			base.SubscribeToChildEvents(activity);
		}

		void dbActivity_ConvertResourceListFromResourceString(object source, ConvertResourceListFromResourceStringEventArgs args)
		{
			this.OnConvertResourceListFromResourceString(args);
		}

		protected override void UnsubscribeToChildEvents(IActivity activity)
		{
			DataBoundActivity dbactivity = activity as DataBoundActivity;
			dbactivity.ConvertResourceListFromResourceString -= new ConvertResourceListFromResourceStringHandler(dbActivity_ConvertResourceListFromResourceString);
			base.UnsubscribeToChildEvents(activity);
		}

		internal void OnConvertResourceListFromResourceString(ConvertResourceListFromResourceStringEventArgs args)
		{
			if (m_ConvertResourceListFromResourceStringHandler != null)
				m_ConvertResourceListFromResourceStringHandler(this, args);
		}

		protected internal int IndentLevel
		{
			get { return this._indentLevel; }
			set
			{
				// A new indent level is pushed down to every child, and only when the value
				// actually changes.
				if (this._indentLevel != value)
				{
					this._indentLevel = value;
					OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("IndentLevel"));
					foreach (DataBoundActivity child in this)
						child.IndentLevel = value;
				}
			}
		}

		public IActivity GetActivityById(int id)
		{
			if (_activityByID.ContainsKey(id))
			{
				return _activityByID[id];
			}
			return null;
		}

		/// <summary>
		/// Returns -1 when the activity is not indexed here.
		/// </summary>
		public int GetIdByActivity(IActivity child)
		{
			if (_idByActivity.ContainsKey(child))
				return _idByActivity[child];
			return -1;
		}
	}
}
