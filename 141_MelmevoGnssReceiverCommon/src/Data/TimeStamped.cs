/*
 * Pairs a value of any type T with a DateTime; both are fixed once constructed.
 */
using System;

namespace Melmevo.Gnss.Receiver.Common.Data
{
    public class TimeStamped<T>
    {
        public TimeStamped(System.DateTime timeStamp, T data)
        {
            TimeStamp = timeStamp;
            Data = data;
        }

        public DateTime TimeStamp { get; }

        public T Data { get; }
    }
}
