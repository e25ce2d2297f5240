namespace MelleRa.Windows.Controls
{
    /// <summary>
    /// An item whose display is updated in part (for a given tag) or as a whole.
    /// </summary>
    public interface IUIUpdateable
    {
        void PartialUpdate(object tag);

        void TotalUpdate();
    }
}
