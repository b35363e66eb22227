/*
 * Provides helpers that collect only changed channel settings into a request-flag and data-list
 * pair, set or clear channel status bits, and check whether an update and all its per-channel
 * requests succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.Comms.Serial;
using Melmevo.Comms.Serial.ComPort;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;

namespace Melmevo.VBox.Setup
{
    internal static class VboxApiExtensionMethods
    {
        /// <summary>
        /// Meant to be chained once per setting. When current equals old, the pair passes through
        /// unchanged; otherwise the request flag is ORed in and current is appended. Append adds to
        /// the same list in place, and current must be a string, float, ChannelStatusBits or byte
        /// array.
        /// </summary>
        internal static (ChannelRequests, List<object>) AddModifiedData(this (ChannelRequests flagsToSet, List<object> data) @this, ChannelRequests dataToCheck, (object current, object old) channelInformation) => channelInformation.current.Equals(channelInformation.old) ? (@this.flagsToSet, @this.data) : (@this.flagsToSet | dataToCheck, @this.data.Append(channelInformation.current));

        /// <summary>
        /// Compares the arrays element by element, so a differing byte or a differing length marks
        /// ExtraConfig as changed.
        /// </summary>
        internal static (ChannelRequests, List<object>) AddModifiedExtraConfigData(this (ChannelRequests flagsToSet, List<object> data) @this, byte[] current, byte[] old) => current.SequenceEqual(old) ? (@this.flagsToSet, @this.data) : (@this.flagsToSet | ChannelRequests.ExtraConfig, @this.data.Append(current));

        /// <summary>
        /// Example: LOGGED with true ORs that bit in; with false it is masked out, and other bits
        /// are left untouched.
        /// </summary>
        internal static ChannelStatusBits SetChannelStatus(this ChannelStatusBits @this, ChannelStatusBits flagToSet, bool value) => value ? @this | flagToSet : @this & ~flagToSet;

        internal static bool UpdateSuccessful(this (bool success, (ChannelRequests type, bool success)[] requestAndChannelStatus) @this) => @this.success && @this.requestAndChannelStatus.AllRequestsSuccessful();

        /// <summary>
        /// Starts from no bits and sets each flag from the channel. NOTUSABLE is inverted, so it is
        /// set when IsUsable is false.
        /// </summary>
        internal static ChannelStatusBits CurrentStatus(this IVBoxApiChannel @this) => ((ChannelStatusBits)0).SetChannelStatus(ChannelStatusBits.LOGGED, @this.IsBeingLogged).SetChannelStatus(ChannelStatusBits.SERIAL, @this.IsBeingSentOverSerial).SetChannelStatus(ChannelStatusBits.CAN, @this.IsBeingSentOverCan).SetChannelStatus(ChannelStatusBits.NOTUSABLE, !@this.IsUsable).SetChannelStatus(ChannelStatusBits.EXTERNAL, @this.IsExternalCan);

        private static List<object> Append(this List<object> @this, object dataToAppend)
        {
            switch (dataToAppend)
            {
                case string stringValue: @this.Add(stringValue); break;
                case float floatValue: @this.Add(floatValue); break;
                case ChannelStatusBits channelStatus: @this.Add(channelStatus); break;
                case byte[] byteArray: @this.Add(byteArray); break;
                // Any other type, such as a boxed double or int, throws NotImplementedException.
                default: throw new NotImplementedException();
            }

            return @this;
        }
    }
}
