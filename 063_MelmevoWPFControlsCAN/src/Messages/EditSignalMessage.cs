/*
 * Carries a signal to edit together with a numeric token and an optional signal name. Both
 * constructors are private, so it can only be built through the three Create overloads.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Melmevo.DataSource.CanFd;

namespace Melmevo.WPF.Controls.CAN.Messages
{
    /// <summary>
    /// Message indicating a Signal should be passed for editing
    /// </summary>
    public sealed class EditSignalMessage : ValueChangedMessage<CanFdFullSignal>
    {
        /// <summary>
        /// The second constructor chains here, so Token is always set before SignalName.
        /// </summary>
        private EditSignalMessage(CanFdFullSignal signal, long token) : base(signal) => Token = token;
        private EditSignalMessage(CanFdFullSignal signal, long token, string signalName) : this(signal, token) =>
            SignalName = signalName;

        public long Token { get; }
        public string SignalName { get; }

        /// <summary>
        /// With no arguments, the signal is null and the token is 0, the default for long;
        /// SignalName stays null in both shorter overloads.
        /// </summary>
        public static EditSignalMessage
            Create(CanFdFullSignal canFdFullSignal = null)
            => new(canFdFullSignal, default);
        public static EditSignalMessage Create(CanFdFullSignal canFdFullSignal, long token)
            => new(canFdFullSignal, token);
        public static EditSignalMessage Create(CanFdFullSignal canFdFullSignal, long token, string signalName)
            => new(canFdFullSignal, token, signalName);
    }
}
