/*
 * Keeps, for each resource, an observable list of the activities assigned to it. The lists follow
 * the model's NewActivityAdded and ActivityRemoved events and each activity's Assignments property
 * changes. Adding an activity reads its assignments into the matching lists. Removing one drops it
 * from the list of every resource in the model's GanttResources. An Assignments change is handled
 * as a removal followed by an addition, which also leaves the activity with exactly one
 * PropertyChanged subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    public class ResourceAssignmentTracker
    {
        public ResourceAssignmentTracker(IGanttModel model)
        {
            this.Model = model;
            model.NewActivityAdded += new NewActivityAddedEventHandler(model_NewActivityAdded);
            model.ActivityRemoved += new ActivityEventHandler(model_ActivityRemoved);

            // process any existing activities
            foreach (IActivity activity in model.AllActivities) OnActivityAdded(activity);
        }

        void model_ActivityRemoved(object sender, ActivityEventArgs args)
        {
            ProcessActivityRemovedRecursively(args.Activity); 
        }

        void model_NewActivityAdded(object sender, NewActivityAddedEventArgs args)
        {
            OnActivityAdded(args.NewActivity);
        }
        
        
        /// <summary>
        /// Provides a list of activities assigned to the specified resource in an observable collection. 
        /// Any newly added or removed activities to this resource are also reflected in the list returned.
        /// </summary>
        /// <param name="resource"></param>
        /// <returns></returns>
        public ObservableCollection<IActivity> GetResourceActivityList(IGanttResource resource)
        {
            // Lists are created on first request and then kept, so a list handed out before any
            // assignment exists still receives later additions.
            if (!activitiesByResources.ContainsKey(resource)) activitiesByResources[resource] = new ObservableCollection<IActivity>();

            return activitiesByResources[resource];
        }
        private IGanttModel Model { get; set; }

        Dictionary<IGanttResource, ObservableCollection<IActivity>> activitiesByResources = new Dictionary<IGanttResource, ObservableCollection<IActivity>>();


        private void OnActivityAdded(IActivity activity)
        {
            activity.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(activity_PropertyChanged);
            foreach (ResourceAssignment assignment in activity.Assignments)
            {
                // Adds one entry per assignment, so an activity goes into a resource's list once
                // for each assignment naming that resource.
                GetResourceActivityList(assignment.Resource).Add(activity);
            }
        }

        void activity_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Assignments")
            {
                OnActivityRemoved(sender as IActivity);
                OnActivityAdded(sender as IActivity);
            }
        }


        private void ProcessActivityRemovedRecursively(IActivity activity)
        {
            OnActivityRemoved(activity);
            // Descendants are unregistered too, walking ChildActivities depth-first.
            foreach (IActivity child in activity.ChildActivities) ProcessActivityRemovedRecursively(child);
        }
        private void OnActivityRemoved(IActivity activity)
        {
            activity.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(activity_PropertyChanged);
            // Only resources in Model.GanttResources are checked, and looking each one up creates
            // an empty list for any resource that had none.
            foreach (var res in Model.GanttResources)
            {
                if (GetResourceActivityList(res).Contains(activity))
                {
                    GetResourceActivityList(res).Remove(activity);
                }
            }
        }
    }
}
