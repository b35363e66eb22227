/*
 * Carries a new maximum signal count as a uint, with a MultiplexorType token boxed into Token to
 * name the multiplexor type it applies to.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Melmevo.DataSource;

namespace Melmevo.WPF.Controls.CAN.Messages
{
    public sealed class UpdateMaximumSignalsAllowedMessage : ValueChangedMessage<uint>
    {
        private UpdateMaximumSignalsAllowedMessage(uint value, MultiplexorType token)
            : base(value)
        {
            Token = token;
        }

        public object Token { get; }
        
        public static UpdateMaximumSignalsAllowedMessage Create(uint value, MultiplexorType token) => new(value, token);
    }
}
