/*
 * Extends wheel speed input with a flag and an array of EEPROM channel entries.
 */
namespace Melmevo.VBox.Setup
{
    public interface IChannelInfo_tWheelSpeedInput : IWheelSpeedInput
    {
        bool UseWheelSpeedModuleChannels { get; }

        Eeprom.ChannelInfo_t[] WheelSpeedModuleChannels { get; set; }
    }
}
