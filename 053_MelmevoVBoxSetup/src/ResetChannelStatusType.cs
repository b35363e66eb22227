/*
 * Public enum of channel reset statuses; implicit numbering makes None, value 0, its default.
 */
namespace Melmevo.VBox.Setup
{
    public enum ResetChannelStatusType
    {
        None,
        Default,
        ModuleNotFound
    }
}
