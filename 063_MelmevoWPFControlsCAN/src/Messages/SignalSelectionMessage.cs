/*
 * Reports a signal selection. Each message is tagged with the name of the calling type and an id
 * taken from the current UTC ticks.
 */
using System;
using System.Diagnostics;

namespace Melmevo.WPF.Controls.CAN.Messages
{
    public class SignalSelectionMessage : WrappedSignalBase
    {
        /// <summary>
        /// Defaults to true and can be set, so a sender can change it to false after Create.
        /// </summary>
        public bool SignalSelected { get; set; } = true;

        protected SignalSelectionMessage(CanSignalWrapper canSignalWrapper) : base(canSignalWrapper) { }

        public static SignalSelectionMessage Create(CanSignalWrapper canSignalWrapper)
        {
            //Get the type of the caller
            var originSource = new StackTrace().GetFrame(1).GetMethod()?.DeclaringType?.Name;
            var message = new SignalSelectionMessage(canSignalWrapper);
            // Frame 1 of the stack trace is the method that called Create; Origin is null when
            // that method or its declaring type is unavailable.
            message.SetProperty("Origin", originSource);
            // Stored as a long, so read it back with GetProperty<long>.
            message.SetProperty("MessageId", DateTime.UtcNow.Ticks);
            return message;
        }
    }
}
