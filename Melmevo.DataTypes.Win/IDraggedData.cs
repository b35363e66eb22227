namespace Melmevo.DataTypes.Win
{
    /// <summary>
    /// Something the user can drag onto another element: told when the drag starts, when it stops,
    /// and what it was dropped on; Caption is what the drag shows.
    /// </summary>
    public interface IDraggedData
    {
        string Caption { get; }

        void DragStarted();

        void DragStopped();

        void DroppedOn(object target);
    }
}
