/*
 * Carries the result of a signal edit: the edited signal, the original signal, a numeric token and
 * an optional name. Because it derives from MessagePropertiesBase, senders can also attach extra
 * key-value properties.
 */
using Melmevo.DataSource.CanFd;

namespace Melmevo.WPF.Controls.CAN.Messages
{
    public sealed class HideSignalEditorMessage : MessagePropertiesBase
    {
        public CanFdFullSignal Signal { get; }
        public CanFdFullSignal Original { get; }
        public long Token { get; }
        public string SignalName { get; }

        private HideSignalEditorMessage(CanFdFullSignal editedSignal, CanFdFullSignal originalSignal, long token)
        {
            Signal = editedSignal;
            Original = originalSignal;
            Token = token;
        }

        /// <summary>
        /// Chains to the three-argument constructor and then sets SignalName, which the other
        /// overloads leave null.
        /// </summary>
        private HideSignalEditorMessage(CanFdFullSignal editedSignal, CanFdFullSignal originalSignal, long token,
            string signalName) : this(editedSignal, originalSignal, token) => SignalName = signalName;

        /// <summary>
        /// Without a token argument, the token is 0, the default for long.
        /// </summary>
        public static HideSignalEditorMessage
            Create(CanFdFullSignal editedSignal, CanFdFullSignal originalSignal) =>
            new(editedSignal, originalSignal, default);

        public static HideSignalEditorMessage Create(CanFdFullSignal editedSignal, CanFdFullSignal originalSignal,
            long token) => new(editedSignal, originalSignal, token);

        public static HideSignalEditorMessage Create(CanFdFullSignal editedSignal, CanFdFullSignal originalSignal,
            long token, string signalName) => new(editedSignal, originalSignal, token, signalName);
    }
}
