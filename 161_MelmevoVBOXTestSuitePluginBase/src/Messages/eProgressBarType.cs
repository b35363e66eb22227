/*
 * Distinguishes a pre- or post-processing progress bar from a status one.
 */
namespace Melmevo.VBOXTestSuite.PluginBase.Messages
{
    public enum eProgressBarType
    {
        PreOrPostProcess,
        Status
    }
}
