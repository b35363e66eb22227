/*
 * Gives read and write access to the VBoxCan output settings object.
 */
namespace Melmevo.VBox.Setup
{
    public interface IVBoxCanOutput
    {
        VBoxCan VBoxCan { get; set; }
    }
}
