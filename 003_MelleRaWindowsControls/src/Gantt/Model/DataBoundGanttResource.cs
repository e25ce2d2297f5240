/*
 * A resource whose name, ID and schedule are read live from a bound data object. Each of those
 * values uses a binder that is created only when its Binding is supplied. Changes on the name and
 * schedule binders become property-change notifications, while the ID binder has no handler.
 * Lookups fall back from name to ID to the object's ToString, and from ID to name.
 */
using MelleRa.Windows.Controls.Gantt.Utils;
using System.Windows.Data;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// Resource class for DataBound implementation. This class supports data-binding mechanisms.
    /// </summary>
    public class DataBoundGanttResource : BaseGanttResource
    {
        /// <summary>
        /// A null binding leaves its binder null, and the getters below treat that null as the cue
        /// to fall back.
        /// </summary>
        public DataBoundGanttResource(object boundObject, Binding resourceNameBinding, Binding resourceIDBinding, Binding resourceScheduleBinding)
        {
            _boundObj = boundObject;
            if (resourceIDBinding != null)
                _resIDbinder = new ValueBinder<string>(boundObject, resourceIDBinding);

            if (resourceNameBinding != null)
            {
                _resNamebinder = new ValueBinder<string>(boundObject, resourceNameBinding);
                _resNamebinder.ValueChanged += new System.EventHandler(_resNamebinder_ValueChanged);
            }

            if (resourceScheduleBinding != null)
            {
                _resScheduleBinder = new ValueBinder<WorkTimeSchedule>(boundObject, resourceScheduleBinding);
                _resScheduleBinder.ValueChanged += new System.EventHandler(_resScheduleBinder_ValueChanged);
            }
        }

        void _resScheduleBinder_ValueChanged(object sender, System.EventArgs e)
        {
            OnPropertyChanged("Schedule");
        }

        void _resNamebinder_ValueChanged(object sender, System.EventArgs e)
        {
            OnPropertyChanged("ResourceName");
        }

        /// <summary>
        /// Follows ResourceName's fallback chain, so a resource with no bindings shows the bound
        /// object's own text.
        /// </summary>
        public override string ToString()
        {
            return ResourceName;
        }

        ValueBinder<string> _resNamebinder;
        ValueBinder<string> _resIDbinder;
        ValueBinder<WorkTimeSchedule> _resScheduleBinder;
        object _boundObj;

        public override string ResourceName
        {
            get
            {
                if (_resNamebinder != null)
                    return _resNamebinder.Value;
                else if (_resIDbinder != null)
                    return _resIDbinder.Value;
                else
                    return _boundObj.ToString();
            }
            set
            {
                // Only a changed value is written, and only when a name binding exists; otherwise
                // the assignment is dropped without error. With only an ID binding, ResourceName
                // reads the ID but cannot change it.
                if (ResourceName != value)
                {
                    if (_resNamebinder != null)
                        _resNamebinder.Value = value;
                }
            }
        }

        /// <summary>
        /// Returns the bound resource's ID, if the corresponding binding is available, otherwise uses the name.
        /// </summary>
        public override string ResourceID
        {
            get
            {
                if (_resIDbinder != null)
                    return _resIDbinder.Value;
                else
                    return ResourceName;
            }
            set
            {
                // The ID can change only in the data object itself; this setter always throws.
                throw new System.Exception("Chaging the bound resource's ID via DataBoundGanttResource.ResourceID property is not supported.");
            }
        }

        public override WorkTimeSchedule Schedule
        {
            get
            {
                // Without a schedule binding the resource has no schedule of its own and returns
                // null.
                if (_resScheduleBinder != null)
                    return _resScheduleBinder.Value;
                else
                    return null;
            }
            set
            {
                throw new System.Exception("Chaging the bound resource's schedule via DataBoundGanttResource.Schedule property is not supported.");
            }
        }
    }
}
