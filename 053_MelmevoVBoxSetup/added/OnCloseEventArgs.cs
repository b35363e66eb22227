using System;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Closing of the custom baud rate dialog: the bit timing chosen, or null when it was
    /// cancelled.
    /// </summary>
    public class OnCloseEventArgs : EventArgs
    {
        public OnCloseEventArgs(BitTimingSetting bitTimingSetting)
        {
            BitTimingSetting = bitTimingSetting;
        }

        public BitTimingSetting BitTimingSetting { get; }
    }
}
