/*
 * Defines a string-keyed bag of extra values that a message can carry; the base class backs it
 * with a private dictionary.
 */
using System.Collections.Generic;

namespace Melmevo.WPF.Controls.CAN.Messages
{
    public interface IMessageProperties
    {
        void SetProperty(string key, object value);
        (bool Found, T value) GetProperty<T>(string key);
    }

    public abstract class MessagePropertiesBase : IMessageProperties
    {
        private Dictionary<string, object> Properties { get; } = new();

        protected MessagePropertiesBase() { }

        /// <summary>
        /// Setting an existing key replaces its value instead of throwing.
        /// </summary>
        public void SetProperty(string key, object value) => Properties[key] = value;

        /// <summary>
        /// A missing key gives (false, default); a stored value whose type does not match T throws
        /// InvalidCastException at the cast.
        /// </summary>
        public (bool Found, T value) GetProperty<T>(string key)
            => Properties.TryGetValue(key, out var value)
                ? (true, (T) value)
                : (false, default);
    }
}
