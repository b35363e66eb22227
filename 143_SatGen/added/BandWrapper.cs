using System.Collections;
using System.Collections.Generic;

namespace Melmevo.Gnss.SatGen
{
    /// <summary>
    /// One band as a sequence of bands, for a channel that carries a single band.
    /// </summary>
    internal sealed class BandWrapper<T> : IEnumerable<T>
    {
        private readonly T band;

        internal BandWrapper(T band)
        {
            this.band = band;
        }

        public IEnumerator<T> GetEnumerator()
        {
            yield return band;
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
