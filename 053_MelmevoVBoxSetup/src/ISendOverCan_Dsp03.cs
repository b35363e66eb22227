/*
 * Reports whether sending over CAN is supported and holds the names of the channels sent over CAN.
 */
using System.Collections.Generic;

namespace Melmevo.VBox.Setup
{
    public interface ISendOverCan_Dsp03
    {
        bool IsSendOverCanSupported { get; }


        List<string> ChannelsBeingSentOverCan { get; set; }


    }
}
