using System;

namespace Melmevo.Comms.Serial
{
	/// <summary>
	/// A class used to define the structure of a command.
	/// </summary>
	public struct StrCommandDefinition
	{
		#region Fields

		/// <summary>
		/// The command code.
		/// </summary>
		public readonly Byte Command;

		/// <summary>
		/// The number of allowed retries.
		/// </summary>
		public readonly Byte RetryCount;

		/// <summary>
		/// The command length.
		/// </summary>
		public readonly Int16? Length;

		/// <summary>
		/// The expected response length.
		/// </summary>
		public readonly Int16? ResponseLength;

		/// <summary>
		/// Time to wait (milliseconds) for a response before a timeout is triggers.
		/// </summary>
		public readonly Int32 Timeout;

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="StrCommandDefinition"/> struct.
		/// </summary>
		/// <param name="command">The command code.</param>
		/// <param name="retryCount">The number of allowed retries.</param>
		/// <param name="length">The command length.</param>
		/// <param name="responseLength">The expected response length.</param>
		/// <param name="timeout">Time to wait for a response before a timeout is triggers.</param>
		public StrCommandDefinition(Byte command, Byte retryCount, Int16? length, Int16? responseLength, Int32 timeout = 5000)
		{
			// Length and ResponseLength may be null and are not checked here. Timeout is in
			// milliseconds and defaults to 5000. RetryCount is a byte, so it is at most 255.
			this.Command = command;
			this.RetryCount = retryCount;
			this.Length = length;
			this.ResponseLength = responseLength;
			this.Timeout = timeout;
		}

		#endregion Constructors
	}
}
