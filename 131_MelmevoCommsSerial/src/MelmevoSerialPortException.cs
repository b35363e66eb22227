namespace Melmevo.Comms.Serial
{
    using System;

    /// <summary>
    /// Exception class for the Melmevo Serial Port.
    /// </summary>
    public class MelmevoSerialPortException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the MelmevoSerialPortException class. 
        /// </summary>
        /// <param name="message">A <see cref="string"/> that describes the error.</param>
        public MelmevoSerialPortException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the MelmevoSerialPortException class.
        /// This external constructor specifies the error message and inner exception of a the <see cref="MelmevoSerialPortException"/>.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The actual exception that has been thrown.</param>
        public MelmevoSerialPortException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
