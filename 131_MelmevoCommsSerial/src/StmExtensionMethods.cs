/*
 * Extension methods that build an STM command frame as a lazy IEnumerable<Byte>, appending
 * big-endian integers, a command byte with its complement, count-prefixed lists and an XOR
 * checksum. Append and Concat are deferred, so nothing is produced until the sequence is
 * enumerated, and each enumeration reruns the whole chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.Comms.Serial
{
	internal static class StmExtensionMethods
	{
		/// <summary>
		/// With two or more bytes the checksum is the XOR of all of them, so 0x01, 0x02 appends
		/// 0x03; a single byte gets its complement instead, so 0x44 appends 0xBB. An empty sequence
		/// throws from First.
		/// </summary>
		internal static IEnumerable<Byte> AddStmChecksum(this IEnumerable<Byte> @this) => @this.Count() > 1 ? @this.Append((Byte)@this.Aggregate((a, b) => (Byte)(a ^ b))) : @this.Append((Byte)~@this.First());

		#region Integer Types
		internal static IEnumerable<Byte> Add(this IEnumerable<Byte> @this, UInt32 data) => @this.Append((Byte)(data >> 24))
																						 .Append((Byte)(data >> 16))
																						 .Append((Byte)(data >> 8))
																						 .Append((Byte)(data));

		internal static IEnumerable<Byte> Add(this IEnumerable<Byte> @this, UInt16 data) => @this.Append((Byte)(data >> 8)).Append((Byte)(data));
		#endregion Integer Types

		#region Command Types
		/// <summary>
		/// Writes the command byte followed by its bitwise complement, so 0x11 is followed by 0xEE.
		/// </summary>
		internal static IEnumerable<Byte> AddStmCommand(this IEnumerable<Byte> @this, StmCommands command) => @this.Append((Byte)(command)).Append((Byte)(~(Byte)(command)));
		#endregion Command Types

		#region Array Types
		private static IEnumerable<Byte> Add<T>(this IEnumerable<Byte> @this, IEnumerable<T> data, Func<IEnumerable<Byte>, T, IEnumerable<Byte>> fn) => data.Aggregate(@this, (lb, v) => fn(lb, v));

		/// <summary>
		/// The count is sent minus one, high byte first, then each UInt16 big-endian; three pages
		/// give 00 02.
		/// </summary>
		internal static IEnumerable<Byte> Add(this IEnumerable<Byte> @this, List<UInt16> data) => @this.Append((Byte)((data.Count - 1) >> 8))
																							.Append((Byte)(data.Count - 1))
																							.Add(data, (lb, page) => lb.Add(page));

		/// <summary>
		/// The count is one byte minus one, so an empty list writes 0xFF, and each byte is widened
		/// to UInt16 and written as two bytes.
		/// </summary>
		internal static IEnumerable<Byte> Add(this IEnumerable<Byte> @this, List<Byte> data) => @this.Append((Byte)(data.Count - 1))
																						  .Add(data, (lb, page) => lb.Add((UInt16)page));

		internal static IEnumerable<Byte> Add(this IEnumerable<Byte> @this, IEnumerable<Byte> data) => @this.Concat(data);
		#endregion Array Types

		#region Byte List
		/// <summary>
		/// These List overloads change and return the same list, unlike the IEnumerable ones, which
		/// return new sequences.
		/// </summary>
		internal static List<Byte> Append(this List<Byte> @this, Byte data) { @this.Add(data); return @this; }
		internal static List<Byte> Append(this List<Byte> @this, List<Byte> data)
		{
			data.Aggregate(@this, (lb, b) => lb.Append(b));
			return @this;
		}
		#endregion Byte List
	}
}
