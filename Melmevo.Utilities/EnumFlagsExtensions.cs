using System;
using System.Collections.Generic;

namespace Melmevo.Utilities
{
    public static partial class Extensions
    {
        /// <summary>
        /// The single-bit values of a flags enumeration that are set in the value, lowest bit first.
        /// </summary>
        public static IEnumerable<Enum> ToFlags(this Enum value)
        {
            ulong bits = Convert.ToUInt64(value);
            for (int bit = 0; bit < 64; bit++)
            {
                ulong flag = 1UL << bit;
                if ((bits & flag) != 0)
                {
                    yield return (Enum)Enum.ToObject(value.GetType(), flag);
                }
            }
        }
    }
}
