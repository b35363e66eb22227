using System;

namespace Melmevo.Global
{
    /// <summary>
    /// Raised when a record cannot carry a checksum, e.g. it is shorter than the checksum itself.
    /// </summary>
    public class CheckSumException : Exception
    {
        public CheckSumException(string message) : base(message)
        {
        }
    }
}
