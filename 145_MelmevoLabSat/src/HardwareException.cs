#region Using directives

using System;

#endregion

namespace Melmevo.LabSat
{
    /// <summary>
    /// Allows you to take a look at exceptions communicating with LabSat
    /// </summary>
    public class HardwareException : Exception
    {
        #region Properties

        /// <summary>
        /// Gets the error code returned by the unmanaged function or 0
        /// </summary>
        public int Code { get; protected set; }

        #endregion
        #region Constructor(s)

        public HardwareException()
        {
        }

        public HardwareException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// The message is used as a format string with the code as {0}.
        /// </summary>
        internal HardwareException(string message, int code)
            : base(String.Format(message, code))
        {
            Code = code;
        }

        /// <summary>
        /// The unsigned driver code is cast to int for Code, so values above int.MaxValue come out
        /// negative.
        /// </summary>
        internal HardwareException(string message, uint code)
            : base(String.Format(message, code))
        {
            Code = (int) code;
        }

        /// <summary>
        /// This overload formats the message with the parameter but leaves Code at 0.
        /// </summary>
        internal HardwareException(string message, object param)
            : base(String.Format(message, param))
        {
        }

        #endregion
    }
}
