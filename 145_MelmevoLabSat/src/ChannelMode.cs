/*
 * Lists the channel and bit-depth combinations for recording or replay, with Unset at 255 meaning
 * no mode chosen.
 */
using System.ComponentModel;

namespace Melmevo.LabSat
{
    public enum ChannelMode
    {
        [Description("Channel A+B 1 bit")]
        AB1,

        [Description("Channel A 1 bit")]
        A1,

        [Description("Channel B 1 bit")]
        B1,

        [Description("Channel A 2 bit")]
        A2,

        [Description("Channel B 2 bit")]
        B2,

        /// <summary>
        /// The replayer treats each DIO mode as matching the plain 1-bit mode of the same channel.
        /// </summary>
        [Description("Channel A 1 bit + 2 channel DIO")]
        A1DIO,

        [Description("Channel B 1 bit + 2 channel DIO")]
        B1DIO,

        [Description("Not set")]
        Unset = 255
    }
}
