using System;

namespace Melmevo.Utilities
{
    /// <summary>
    /// Event data of one value.
    /// </summary>
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T value)
        {
            Parameter = value;
        }

        public T Parameter { get; }
    }
}
