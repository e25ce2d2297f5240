namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// Defines an instance of an assignment of an <see cref="IGanttResource"/> to an <see cref="IActivity"/>.
    /// </summary>
    public class ResourceAssignment
    {
        /// <summary>
        /// Initializes a new instance of a <see cref="ResourceAssignment"/> with the specified resource and 100% allocation units.
        /// </summary>
        /// <param name="resource">The <see cref="IGanttResource"/> to be assigned.</param>
        /// <example>An assignment of resource <b>Fred</b> with 50% allocation units implies that Fred's efforts are 50% available to this activity.</example>
        public ResourceAssignment(IGanttResource resource)
            : this(resource, 100)
        {
        }

        /// <summary>
        /// Initializes a new instance of a <see cref="ResourceAssignment"/> with the specified resource and allocation units.
        /// </summary>
        /// <param name="resource">The <see cref="IGanttResource"/> to be assigned.</param>
        /// <param name="allocUnits">The allocation units.</param>
        /// <example>An assignment of resource <b>Fred</b> with 50% allocation units implies that Fred's efforts are 50% available to this activity.</example>
        public ResourceAssignment(IGanttResource resource, double allocUnits)
        {
            // The resource is stored as given; a null resource is not rejected here.
            Resource = resource;
            // Allocation is capped at 100000 percent, so 250000 is stored as 100000. Negative and
            // zero values are kept as they are.
            AllocationUnits = allocUnits < 100000 ? allocUnits : 100000;
        }

        /// <summary>
        /// Gets the <see cref="IGanttResource"/>.
        /// </summary>
        public IGanttResource Resource { get; private set; }

        /// <summary>
        /// Gets the allocation units.
        /// </summary>
        /// <example>An assignment of resource <b>Fred</b> with 50% allocation units implies that Fred's efforts are 50% available to the assigned activity.</example>
        public double AllocationUnits { get; private set; }
    }
}
