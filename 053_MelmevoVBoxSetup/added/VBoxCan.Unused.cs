namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The CAN output files name the text of an unused signal through this class; within the
    /// module namespace the name VBoxCan is this page, not its resource class.
    /// </summary>
    public partial class VBoxCan
    {
        /// <summary>The name given to a signal that carries nothing.</summary>
        internal static string Unused => Properties.VBoxCan.Unused;
    }
}
