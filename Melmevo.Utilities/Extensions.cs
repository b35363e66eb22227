using System.Collections.Generic;

namespace Melmevo.Utilities
{
    /// <summary>
    /// General extension methods.
    /// </summary>
    public static partial class Extensions
    {
        /// <summary>
        /// Copies a sequence into an array of the given length; missing elements stay zero, extra ones are dropped.
        /// </summary>
        public static T[] ToArray<T>(this IEnumerable<T> source, int length)
        {
            T[] result = new T[length];
            int i = 0;
            foreach (T item in source)
            {
                if (i == length)
                {
                    break;
                }

                result[i++] = item;
            }

            return result;
        }

        /// <summary>
        /// Runs a linear feedback shift register for the given number of chips.
        /// Element i of the state is stage i + 1; each step outputs the last stage, shifts every stage
        /// up by one and feeds the XOR of the tapped stages back into stage 1. The state is not changed.
        /// </summary>
        /// <param name="state">Initial register contents, one 0/1 value per stage.</param>
        /// <param name="taps">Zero-based stage indexes of the feedback polynomial terms.</param>
        /// <param name="count">Number of chips to produce.</param>
        public static IEnumerable<byte> LFSR(this uint[] state, int[] taps, int count)
        {
            uint[] register = (uint[])state.Clone();
            int last = register.Length - 1;
            for (int n = 0; n < count; n++)
            {
                uint feedback = 0;
                foreach (int tap in taps)
                {
                    feedback ^= register[tap];
                }

                yield return (byte)register[last];

                for (int i = last; i > 0; i--)
                {
                    register[i] = register[i - 1];
                }

                register[0] = feedback & 1;
            }
        }
    }
}
