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
        /// Builds a structure of the given type from the start of the bytes.
        /// </summary>
        public static object Create(this byte[] data, Type type)
        {
            int size = Marshal.SizeOf(type);
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(data, 0, buffer, size);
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
    }
}
