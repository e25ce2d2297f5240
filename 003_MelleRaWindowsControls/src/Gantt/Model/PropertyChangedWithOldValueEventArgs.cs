namespace MelleRa.Windows.Controls.Gantt.Model
{
    public class PropertyChangedWithOldValueEventArgs : System.ComponentModel.PropertyChangedEventArgs
    {
        /// <summary>
        /// Property-change notice that also carries the value held before the change.
        /// </summary>
        public PropertyChangedWithOldValueEventArgs(string name, object oldValue)
            : base(name)
        {
            OldValue = oldValue;
        }

        /// <summary>
        /// If the value is a resource collection, it does not reflect the actual old
        /// collection since it will already be the post-updated collection at this point.
        /// This only provides the instances of resources before the update.
        /// </summary>
        public object OldValue { get; private set; }
    }
}
