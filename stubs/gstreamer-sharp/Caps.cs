// Stand-in for the GStreamer .NET binding (gstreamer-sharp): a media format description made of structures.
using System.Collections;
using System.Collections.Generic;

namespace Gst
{
    public class Caps : IEnumerable
    {
        private readonly List<Structure> structures;

        public Caps(params Structure[] structures)
        {
            this.structures = new List<Structure>(structures);
        }

        /// <summary>
        /// Fixed caps describe exactly one format: one structure whose fields all hold single
        /// values (no lists of choices).
        /// </summary>
        public bool IsFixed
        {
            get { return structures.Count == 1 && structures[0].IsFixed; }
        }

        public IEnumerator GetEnumerator()
        {
            return structures.GetEnumerator();
        }
    }
}
