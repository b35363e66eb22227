using System;

namespace Melmevo.Comms
{
	/// <summary>
	/// An exception for handling specific errors associated with working with Melmevo hardware.
	/// </summary>
	public class MelmevoSerialPortException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MelmevoSerialPortException"/> class.
		/// </summary>
		/// <param name="message">A message which describes the exception.</param>
		public MelmevoSerialPortException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MelmevoSerialPortException"/> class.
		/// </summary>
		/// <param name="message">A message which describes the exception.</param>
		/// <param name="innerException">Exception that is the root cause of the current exception.</param>
		public MelmevoSerialPortException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
