using System.Collections.Generic;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Holds the high speed logging module CAN settings for an <see cref="IRcf"/> item.
    /// </summary>
    public struct RcfCanSettings 
    {
        /// <summary>
        /// Bitrate Value Register (part 1 high byte).
        /// </summary>
        public readonly byte Btr0;

        /// <summary>
        /// Bitrate Value Register (part 2 low byte).
        /// </summary>
        public readonly byte Btr1;

        /// <summary>
        /// Controls the CAN bus Listen Only, Self Test and Sleep functions of the MCP2515.
        /// </summary>
        public readonly byte CanBusConfiguration;

        /// <summary>
        /// Value to enable/disable CAN termination.
        /// </summary>
        public readonly byte CanTermination;

        /// <summary>
        /// The closed CAN bus. This holds the <see cref="CanSetting.SerialNumber"/> of the module
        /// that is allowed to log information on the CAN bus of the high speed logging module.
        /// </summary>
        public readonly int ClosedCanBus;

        /// <summary>
        /// Holds the <see cref="CanPassThroughChannel"/> used for CAN pass trough.
        /// </summary>
        public readonly List<CanPassThroughChannel> CanPassThrough;

        /// <summary>
        /// Holds the <see cref="CanTxIdentifier"/> items associated with the Tx messages.
        /// </summary>
        public readonly List<CanTxIdentifier> CanTxIdentifiers;

        /// <summary>
        /// True if CAN Delay is to be enabled.
        /// </summary>
        public readonly bool IsCanDelayEnabled;

        /// <summary>
        /// The CAN TX update rate of the High Speed Logging Module.
        /// </summary>
        public readonly int UpdateRate;

        /// <summary>
        /// The lists are copied so the caller's lists can change without affecting these settings;
        /// a null list stays null rather than becoming empty.
        /// </summary>
        internal RcfCanSettings(
            byte btr0, 
            byte btr1, 
            byte busConfiguration, 
            int closedCanBus, 
            byte termination, 
            List<CanTxIdentifier> txIdentifiers, 
            List<CanPassThroughChannel> passThrough,
            bool isCanDelayEnabled,
            int updateRate)
        {
            Btr0 = btr0;
            Btr1 = btr1;
            CanBusConfiguration = busConfiguration;
            ClosedCanBus = closedCanBus;
            CanTermination = termination;
            CanTxIdentifiers = txIdentifiers is not null ? new List<CanTxIdentifier>(txIdentifiers) : null;
            CanPassThrough = passThrough is not null ? new List<CanPassThroughChannel>(passThrough) : null;
            IsCanDelayEnabled = isCanDelayEnabled;
            UpdateRate = updateRate;
        }
    }
}
