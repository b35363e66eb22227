/*
 * Extension methods that build a serial payload in a List<Byte>, each appending one field as a
 * one-byte length followed by its bytes, and returning the same list so calls can be chained. The
 * IfRequired variants leave the list untouched when the flag is false, so optional fields can sit
 * inside one chain.
 */
using Melmevo.DataSource;
using System;
using System.Collections.Generic;
using System.Text;

namespace Melmevo.Comms.Serial
{
	internal static class AddDataToPayload
	{
		#region Byte
		internal static List<Byte> AddByte(this List<Byte> @this, Byte data, Boolean addDataLength = true)
		{
			// Passing false writes the bare byte with no length prefix.
			if (addDataLength == true)
				@this.Add(1);

			@this.Add(data);

			return @this;
		}

		internal static List<Byte> AddByteIfRequired(this List<Byte> @this, Byte data, Boolean isRequired) => isRequired ? @this.AddByte(data) : @this;
		#endregion Byte

		#region Byte[]
		internal static List<Byte> AddByteArray(this List<Byte> @this, Byte[] data)
		{
			// The prefix is one byte, so the cast keeps only the low 8 bits: a 300-byte array is
			// prefixed with 44 although all 300 bytes follow.
			@this.Add((Byte)(data.Length));

			foreach (Byte b in data)
				@this.Add(b);

			return @this;
		}

		internal static List<Byte> AddByteArrayIfRequired(this List<Byte> @this, Byte[] data, Boolean isRequired) => isRequired ? @this.AddByteArray(data) : @this;
		#endregion Byte[]

		#region Float
		internal static List<Byte> AddFloat(this List<Byte> @this, Single data)
		{
			@this.Add(4);

			// Union reinterprets the float's bits, and the four bytes are written from b3_MSB down
			// to b0_LSB.
			Union u = new Union
			{
				data = data
			};

			@this.Add(u.b3_MSB);
			@this.Add(u.b2);
			@this.Add(u.b1);
			@this.Add(u.b0_LSB);

			return @this;
		}

		internal static List<Byte> AddFloatIfRequired(this List<Byte> @this, Single data, Boolean isRequired) => isRequired ? @this.AddFloat(data) : @this;
		#endregion Float

		#region Int
		internal static List<Byte> AddInt32(this List<Byte> @this, Int32 data, Boolean addDataLength = true)
		{
			if (addDataLength == true)
				@this.Add(4);

			// Shifts of 24, 16, 8 and 0 give big-endian order: 0x01020304 appends 01 02 03 04.
			for (int i = 3; i >= 0; i--)
				@this.Add((Byte)(data >> (8 * i)));

			return @this;
		}
		#endregion Int

		#region Strings
		internal static List<Byte> AddString(this List<Byte> @this, string value)
		{
			Byte[] strBytes = Encoding.UTF8.GetBytes(value);

			// The prefix counts UTF-8 bytes, not characters, so "é" is prefixed with 2.
			@this.Add((Byte)(strBytes.Length));

			foreach (Byte b in strBytes)
				@this.Add(b);

			return @this;
		}

		internal static List<Byte> AddStringIfRequired(this List<Byte> @this, string value, Boolean isRequired) => isRequired ? @this.AddString(value) : @this;
		#endregion Strings
	}
}
