using System;
using System.Runtime.InteropServices;

namespace Melmevo.Core
{
    /// <summary>
    /// Converts between the byte image of a unit's memory block and a sequentially laid out
    /// structure describing it.
    /// </summary>
    public static class StructureFunctions
    {
        /// <summary>
        /// Builds a structure of the given type from the start of the bytes; fields past the end of
        /// shorter bytes are zero (the modules make blank models from no bytes, and models of the
        /// first part of a unit's memory before they read the rest).
        /// </summary>
        public static object Create(this byte[] data, Type type)
        {
            int size = Marshal.SizeOf(type);
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(new byte[size], 0, buffer, size);
                Marshal.Copy(data, 0, buffer, Math.Min(data.Length, size));
                return Marshal.PtrToStructure(buffer, type);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// The byte image of a structure, in its marshalled layout.
        /// </summary>
        public static byte[] StructureToByteArray(object structure)
        {
            int size = Marshal.SizeOf(structure);
            byte[] result = new byte[size];
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(structure, buffer, false);
                Marshal.Copy(buffer, result, 0, size);
                return result;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// The text held in a fixed-length byte field of a unit's memory: ASCII up to the first
        /// zero byte (or the whole field when there is none).
        /// </summary>
        public static string ByteArrayToString(this byte[] data)
        {
            if (data == null)
            {
                return string.Empty;
            }

            int length = Array.IndexOf(data, (byte)0);
            return System.Text.Encoding.ASCII.GetString(data, 0, length < 0 ? data.Length : length);
        }

        /// <summary>
        /// A fixed-length byte field holding the text as ASCII, cut to the field and padded with
        /// zeros; with <paramref name="nullTerminated"/> the last byte is kept for the terminating
        /// zero, so at most length - 1 characters are stored.
        /// </summary>
        public static byte[] StringToByteArray(this string value, uint length, bool nullTerminated)
        {
            byte[] result = new byte[length];
            byte[] text = System.Text.Encoding.ASCII.GetBytes(value ?? string.Empty);
            int count = Math.Min(text.Length, (int)length - (nullTerminated ? 1 : 0));
            if (count > 0)
            {
                Array.Copy(text, result, count);
            }

            return result;
        }
    }
}
