namespace Melmevo.VBox.Setup
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Determines the behaviour for the CanPassThrough.
    /// </summary>
    public interface ICanPassThrough
    {
        /// <summary>
        /// Gets or sets the current CanPass Through Settings.
        /// </summary>
        CanPassThrough CanPassThrough { get; set; }

        /// <summary>
        /// Gets the mapping of can passthrough channels from the can hub to the slot can channels.
        /// Used to determine how to send the computed channels to the correct vbox's data channel.
        /// </summary>
        List<Tuple<int, int>> ChannelMapping { get; }

        /// <summary>
        /// Gets the Can Pass Through class and updates it to pickup any changes that have been made.
        /// </summary>
        void GetCanPassThroughDataForEeprom();
    }
}
