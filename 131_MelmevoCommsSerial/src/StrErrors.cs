using System.Collections.Generic;
using System.Collections.ObjectModel;
using Melmevo.Comms.Serial.Properties;

namespace Melmevo.Comms.Serial
{
	/// <summary>
	/// A list of standard Race Technology error codes with a description of the error, common to all string type devices.
	/// </summary>
	public static class StrErrors
	{
		#region Fields

		/// <summary>
		/// Gets The list of error message definitions.
		/// </summary>
		public static ReadOnlyCollection<StrErrorDefinition> List;

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Initializes static members of the <see cref="StrErrors"/> class.
		/// </summary>
		static StrErrors()
		{
			// Entries appear in List in exactly this order. Texts come from the resource file and
			// are read once, when the class is first used, in the culture current at that moment.
			List<StrErrorDefinition> list = new List<StrErrorDefinition>
			{
				new StrErrorDefinition(Resources.NoResponse, Resources.NoResponseDescription),
				new StrErrorDefinition(Resources.IncorrectResponse, Resources.IncorrectResponseDescription),
				new StrErrorDefinition(Resources.FailChecksum, Resources.FailChecksumDescription),
				new StrErrorDefinition(Resources.UnknownCommand, Resources.UnknownCommandDescription),
				new StrErrorDefinition(Resources.FailUnlock, Resources.FailUnlockDescription),
				new StrErrorDefinition(Resources.MemoryLocked, Resources.MemoryLockedDescription),
				new StrErrorDefinition(Resources.InvalidAddress, Resources.InvalidAddressDescription),
				new StrErrorDefinition(Resources.UploadLength, Resources.UploadLengthDescription),
				new StrErrorDefinition(Resources.InvalidSectors, Resources.InvalidSectorsDescription),
				new StrErrorDefinition(Resources.FailSetSerial, Resources.FailSetSerialDescription),
				new StrErrorDefinition(Resources.FailSetSecurity, Resources.FailSetSecurityDescription),
			};

			// The read-only wrapper stops entries being added, removed or replaced through List.
			List = new ReadOnlyCollection<StrErrorDefinition>(list);
		}

		#endregion Constructors
	}
}
