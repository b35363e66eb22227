/*
 * Holds a CAN identifier with its data bytes, copying the given array element by element so later
 * changes to the caller's array don't reach Data.
 */
using System;

namespace Melmevo.Comms.Serial
{
	internal class CanBootloaderCommandDefinition
	{
		internal CanBootloaderCommandDefinition(Int32 identifier, Byte[] data)
		{
			this.Identifier = identifier;
			this.Data = new Byte[data.Length];

			for (int i = 0; i < data.Length; i++)
			{
				this.Data[i] = data[i];
			}
		}

		internal Int32 Identifier { get; private set; }
		internal Byte[] Data { get; set; }
	}
}
