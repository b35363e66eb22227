/*
 * Carries an expander's expanded state, plus a MessageType token saying which of the two kinds of
 * message this is.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Melmevo.WPF.Controls.CAN.Messages
{
    public sealed class SignalPropertiesExpanderStateChangeMessage : ValueChangedMessage<bool>
    {
        public enum MessageType
        {
            SetExpanderState, ExpanderStateChanged
        }

        /// <summary>
        /// The enum is boxed into an object, so compare it with Equals or a type pattern; ==
        /// against another boxed value compares references.
        /// </summary>
        public object Token { get; }

        private SignalPropertiesExpanderStateChangeMessage(bool isExpanded, MessageType token)
            : base(isExpanded)
        {
            Token = token;
        }

        public static SignalPropertiesExpanderStateChangeMessage
            Create(bool isExpanded, MessageType token)
        {
            return new(isExpanded, token);
        }
    }
}
