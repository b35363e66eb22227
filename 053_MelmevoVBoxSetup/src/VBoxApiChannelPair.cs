/*
 * Groups up to two channels under one row index for display. Channels that are not valid, because
 * they are unusable or hidden, are stored as null, so every member checks for null and treats a
 * missing channel as false. CAN toggling and its change notices are passed to both channels, then
 * the pair raises its own combined CAN notice.
 */
using System;
using Melmevo.Utilities.Win;

namespace Melmevo.VBox.Setup
{
    public class VBoxApiChannelPair : BasePropertyChanged
    {
        internal VBoxApiChannelPair(VBoxApiChannelBase channel1, VBoxApiChannelBase channel2, byte index, bool isReadOnly)
        {
            Channel1 = channel1?.IsValid == true ? channel1 : null;
            Channel2 = channel2?.IsValid == true ? channel2 : null;
            Index = index;
            IsReadOnly = isReadOnly;
        }

        /// <summary>
        /// True when either channel is configured; a pair with both channels null reports false.
        /// </summary>
        public bool IsConfiguredOk => (Channel1?.IsConfiguredOk ?? false) || (Channel2?.IsConfiguredOk ?? false);

        public bool IsBeingSentOverCan => (Channel1?.IsBeingSentOverCan ?? false) || (Channel2?.IsBeingSentOverCan ?? false);

        public bool IsReadOnly { get; private set; }

        public byte Index { get; private set; }

        public VBoxApiChannelBase Channel1 { get; private set; }

        public VBoxApiChannelBase Channel2 { get; private set; }

        internal void RaiseSendOverCanPropertyChanged()
        {
            Channel1?.RaiseSendOverCanPropertyChanged();
            Channel2?.RaiseSendOverCanPropertyChanged();
            RaisePropertyChanged(nameof(IsBeingSentOverCan));
        }

        internal void RaiseSendOverSerialPropertyChanged()
        {
            Channel1?.RaiseSendOverSerialPropertyChanged();
            Channel2?.RaiseSendOverSerialPropertyChanged();
        }

        /// <summary>
        /// Each channel toggles its own CAN flag independently, so two channels that start in
        /// different states end in different states.
        /// </summary>
        internal void SetSendOverCan(bool channelsAreAlwaysLogged)
        {
            Channel1?.SetSendOverCan(channelsAreAlwaysLogged);
            Channel2?.SetSendOverCan(channelsAreAlwaysLogged);
            RaisePropertyChanged(nameof(IsBeingSentOverCan));
        }

        internal void RaiseIsConfiguredOkPropertyChanged()
        {
            RaisePropertyChanged(nameof(IsConfiguredOk));
        }
    }
}
