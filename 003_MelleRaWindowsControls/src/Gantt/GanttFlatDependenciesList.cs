namespace MelleRa.Windows.Controls.Gantt
{
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using MelleRa.Windows.Controls.Gantt.Model;
    using MelleRa.Windows.Controls.Gantt.Utils;
    using MelleRa.Windows.Controls.Gantt.View;

    /// <summary>
    /// Maintains the list of dependency views, kept in sync with the model's dependencies.
    /// </summary>
    /// <remarks>Should handle management of collection changes and is responsible for CREATING new dependency views.</remarks>
	public class GanttFlatDependenciesList : LookUpList<IActivityDependency, IDependencyView>
    {
        private GanttFlatActivitiesList activityViewsList;
        private GanttControl chart;
        private IGanttModel model;

        /// <summary>
        /// Initialization of the list and access to model
        /// </summary>
        /// <param name="model"></param>
        public GanttFlatDependenciesList(IGanttModel model, GanttFlatActivitiesList activityViewsList, GanttControl chart)
        {
            this.activityViewsList = activityViewsList;
            this.chart = chart;
            this.model = model;

            // Views are built before the model subscription, so model changes made during
            // construction are not mirrored.
            CreateFromModel(model);

            // listen to changes to the model
            this.model.Dependencies.CollectionChanged += Dependencies_CollectionChanged;
        }

        /// <summary>
        /// The key is the view's DataSource cast to IActivityDependency; a DataSource of another
        /// type gives a null key, which the dictionary rejects.
        /// </summary>
        protected override IActivityDependency GetKeyFromValue(IDependencyView value)
        {
            return value.DataSource as IActivityDependency;
        }

        /// <summary>
        /// Handle collection changed event from model ensuring the derived collection always stays in sync with the model. 
        /// </summary>
        private void Dependencies_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IActivityDependency source;

            // a reset carries no items, so rebuild the views from the model
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                CreateFromModel(this.model);
                return;
            }

            // remove the mapped dependencies too
            if (e.OldItems != null)
            {
                foreach (object item in e.OldItems)
                {
                    source = (IActivityDependency)item;
                    // Only removes views this list created; a dependency with no mapped view is
                    // skipped rather than failing.
                    if (ContainsKey(source))
                        base.Remove(this[source]);
                }
            }

            // map the new items
            if (e.NewItems != null)
            {
                foreach (object item in e.NewItems)
                {
                    source = (IActivityDependency)item;
                    // A new view per added dependency; adding a dependency already present throws
                    // the duplicate-key exception from LookUpList.
                    base.Add(CreateNew(source));
                }
            }
        }

        /// <summary>
        /// Will create a list of dependency views from a given model
        /// </summary>
        private void CreateFromModel(IGanttModel model)
        {
            // Clearing first raises Reset, which also empties the key dictionary before the
            // model's dependencies are mapped.
            base.Clear();
            foreach (IActivityDependency modelActivity in model.Dependencies)
                base.Add(CreateNew(modelActivity));
        }

        private GanttDependencyView CreateNew(IActivityDependency dep)
        {
            return new GanttDependencyView(dep, activityViewsList, chart);
        }
    }
}
