/*
 * Delegate types for model and activity events; each takes the sender and an args object through
 * which handlers read or return values.
 */
namespace MelleRa.Windows.Controls.Gantt.Model
{
    public delegate void ActivityEventHandler(object sender, ActivityEventArgs args);

    public delegate void AdjustStartTimeForConstraintsEventHandler(object sender, AdjustStartTimeEventArgs args);

    /// <summary>
    /// Its first parameter is named source, not sender, unlike the others here.
    /// </summary>
    public delegate void ConvertResourceListFromResourceStringHandler(object source, ConvertResourceListFromResourceStringEventArgs args);

    public delegate void NewActivityAddedEventHandler(object sender, NewActivityAddedEventArgs args);

    public delegate void ProvideDefaultWBSIDHandler(object sender, ProvideDefaultWBSIDEventArgs args);

    /// <summary>
    /// A handler decides through args.Enforce.
    /// </summary>
    public delegate void ShouldEnforceDependencyConstraintsHandler(object sender, EnforceDependencyConstraintsEventArgs args);
}
