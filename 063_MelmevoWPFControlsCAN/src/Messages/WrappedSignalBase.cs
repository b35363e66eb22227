/*
 * Wraps a CAN signal wrapper as the message value and adds the same string-keyed property bag as
 * MessagePropertiesBase, which it cannot inherit because it already derives from
 * ValueChangedMessage.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Melmevo.WPF.Controls.CAN.Messages
{
    public class WrappedSignalBase : ValueChangedMessage<CanSignalWrapper>, IMessageProperties
    {
        private Dictionary<string, object> Properties { get; } = new();

        protected WrappedSignalBase(CanSignalWrapper canSignalWrapper) : base(canSignalWrapper) { }

        public void SetProperty(string key, object value) => Properties[key] = value;

        /// <summary>
        /// Works like MessagePropertiesBase.GetProperty: a missing key gives (false, default), and
        /// a value of the wrong type throws at the cast.
        /// </summary>
        public (bool Found, T value) GetProperty<T>(string key)
            => Properties.TryGetValue(key, out var value)
                ? (true, (T) value)
                : (false, default);
    }
}
