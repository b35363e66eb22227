/*
 * Holds the user-settable device options; changes take effect through Save, which the replayer
 * calls after setting Quantization or switching the device's channel mode.
 */
namespace Melmevo.LabSat
{
    public interface IUserConfiguration
    {
        ReferenceClock ReferenceClock { get; set; }

        ChannelMode ChannelMode { get; set; }

        /// <summary>
        /// Gets or sets the quantization.
        /// </summary>
        byte Quantization { get; set; }

        ChannelBand ChannelABand { get; set; }

        ChannelBand ChannelBBand { get; set; }

        ReferenceClockOutput ReferenceClockOutput { get; set; }

        bool ChannelADio { get; set; }

        bool ChannelBDio { get; set; }

        /// <summary>
        /// Commits the values set above to the device.
        /// </summary>
        void Save();
    }
}
