/*
 * Wrappers that hold 16-bit values in swapped byte order. Core.Maths.ByteSwap is applied when a
 * number is converted in and again when it is converted out, so the implicit conversions
 * round-trip to the number that was assigned while the field keeps the swapped form.
 */
namespace Melmevo.Comms.Serial
{
	internal class ByteSwapped
	{
		internal struct Int16
		{
			#region Constructors

			/// <inheritdoc/>
			private Int16(short value) { this.data = value; }

			#endregion Constructors

			#region Operators

			/// <inheritdoc/>
			public static implicit operator short(Int16 value) { return Core.Maths.ByteSwap(value.data); }

			/// <inheritdoc/>
			public static implicit operator Int16(short value) { return new Int16(Core.Maths.ByteSwap(value)); }

			#endregion Operators

			#region Methods

			/// <inheritdoc/>
			public override string ToString()
			{
				// Swaps back before formatting, so the text shows the assigned value and not the
				// stored field.
				return Core.Maths.ByteSwap(this.data).ToString();
			}

			#endregion Methods

			#region Fields

			private short data;

			#endregion Fields
		}

		public struct UInt16
		{
			/// <inheritdoc/>
			private UInt16(ushort value) { this.data = value; }

			/// <inheritdoc/>
			public static implicit operator ushort(UInt16 value) { return Core.Maths.ByteSwap(value.data); }

			/// <inheritdoc/>
			public static implicit operator UInt16(ushort value) { return new UInt16(Core.Maths.ByteSwap(value)); }

			/// <inheritdoc/>
			public override string ToString()
			{
				return Core.Maths.ByteSwap(this.data).ToString();
			}

			#region Fields

			/// <summary>
			/// Stored swapped, as in Int16; the constructor is private, so values enter only
			/// through the implicit conversion, which applies the swap.
			/// </summary>
			private ushort data;

			#endregion Fields
		}
	}
}
