namespace Melmevo.VBoxFileProcessor.Plugins
{
    /// <summary>
    /// An entry of the plug-in chain that can be dragged: where it may go and what it is over.
    /// </summary>
    public interface IDragItem
    {
        /// <summary>The entry the dragged one is currently over.</summary>
        IDragItem DragOverItem { get; set; }

        /// <summary>False while the entry is being dragged out of its place.</summary>
        bool Visible { get; set; }

        bool CanHaveItemAfter { get; }

        bool CanHaveItemBefore { get; }
    }
}
