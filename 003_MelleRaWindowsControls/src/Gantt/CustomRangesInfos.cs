/*
 * Keeps fixed custom ranges in an observable collection. Through an event, it also lets handlers
 * supply repeating ranges on demand for a given view window.
 */
using System.Collections.ObjectModel;

namespace MelleRa.Windows.Controls.Gantt
{
    public class CustomRangesInfos
    {
        public event CustomRangeInformationEventHandler ProvideRepeatingCustomRanges;

        ObservableCollection<CustomRangeInfo> _discreetCustomRanges;
        public ObservableCollection<CustomRangeInfo> DiscreetCustomRanges
        {
            get => _discreetCustomRanges;
            private set => _discreetCustomRanges = value;
        }


        public CustomRangesInfos()
        {
            DiscreetCustomRanges = new ObservableCollection<CustomRangeInfo>();
        }

        /// <summary>
        /// Internal trigger for the event. With no subscribers it does nothing, and
        /// args.CustomRanges stays as the caller built it.
        /// </summary>
        internal void RaiseProvideRepeatingCustomRanges(CustomRangeInformationEventArgs args)
        {
            if (ProvideRepeatingCustomRanges != null)
                ProvideRepeatingCustomRanges(this, args);
        }
    }
}
