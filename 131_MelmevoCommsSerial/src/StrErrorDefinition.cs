namespace Melmevo.Comms.Serial
{
	/// <summary>
	/// A structure to define the STR Error messages. The error message, and the description about the error and suggestion of resolution.
	/// </summary>
	public class StrErrorDefinition
	{
		#region Fields

		/// <summary>
		/// The error message.
		/// </summary>
		public readonly string Error;

		/// <summary>
		/// The description and resolution.
		/// </summary>
		public readonly string Description;

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="StrErrorDefinition"/> class.
		/// </summary>
		/// <param name="error">The error message.</param>
		/// <param name="description">The description and resolution.</param>
		public StrErrorDefinition(string error, string description)
		{
			// Both strings are stored as given, with no null check, and do not change after
			// construction.
			this.Error = error;
			this.Description = description;
		}

		#endregion Constructors
	}
}
