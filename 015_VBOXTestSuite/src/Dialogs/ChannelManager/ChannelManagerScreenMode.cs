/*
 * Names the six screen modes of the channel manager, two of them custom.
 */
namespace VBOXTestSuite.Dialogs.ChannelManager
{
    public enum ChannelManagerScreenMode
    {
        Main,
        MathsChannel,
        VehicleData,
        MelmevoModule,
        CustomScreen1,
        CustomScreen2
    }
}
