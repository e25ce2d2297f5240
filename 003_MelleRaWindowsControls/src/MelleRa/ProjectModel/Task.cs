/*
 * Declares the three project task types and the handler signature for sort-order change events.
 */
namespace MelleRa.ProjectModel
{
    public enum ProjectTaskType
    {
        FixedUnits,
        FixedDuration,
        FixedWork,
      
    }

    public delegate void SortOrderChangedEventHandler(object sender, SortOrderChangedEventArgs args);
}
