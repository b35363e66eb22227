/*
 * Gives read and write access to a CAN pass-through usage value.
 */
namespace Melmevo.VBox.Setup
{
    public interface ISupportsCanPassThroughUsage
    {
        CanPassThroughUsage CanPassThroughUsage { get; set; }
    }
}
