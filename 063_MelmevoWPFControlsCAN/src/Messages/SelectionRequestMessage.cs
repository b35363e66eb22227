using Melmevo.WPF.Controls.CAN.Enums;

namespace Melmevo.WPF.Controls.CAN.Messages
{
    /// <summary>
    /// Wraps one signal so a single handler owns selection state.
    /// </summary>
    public sealed class SelectionRequestMessage : WrappedSignalBase
    {
        //Point of this is to allow something to manage selecting and deselecting of items for selection & the analyser
        private SelectionRequestMessage(CanSignalWrapper canSignalWrapper)
            : base(canSignalWrapper) { }

        public static SelectionRequestMessage Create(CanSignalWrapper canSignalWrapper)
            => new(canSignalWrapper);
    }
}
