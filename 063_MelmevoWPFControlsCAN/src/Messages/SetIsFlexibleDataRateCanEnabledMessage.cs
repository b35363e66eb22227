/*
 * Carries the new CAN FD enabled flag as its boolean value and is built only through Create.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Melmevo.WPF.Controls.CAN.Messages
{
    public sealed class SetIsFlexibleDataRateCanEnabledMessage : ValueChangedMessage<bool>
    {
        private SetIsFlexibleDataRateCanEnabledMessage(bool isFlexibleDataRateCanEnabled)
            : base(isFlexibleDataRateCanEnabled) { }

        public static SetIsFlexibleDataRateCanEnabledMessage
            Create(bool isFlexibleDataRateCanEnabled)
            => new(isFlexibleDataRateCanEnabled);
    }
}
