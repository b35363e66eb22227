/*
 * Holds one lane entrance point: an optional geodetic reference, a local tangent plane position
 * relative to it and a lane id.
 */
using Melmevo.Geodetics;

namespace Melmevo.Libraries.Adas.Extensions
{
    public class SimpleEntrancePoint
    {
        private readonly Geodetic? reference;
        private Ecef? referenceEcef;

        public SimpleEntrancePoint(Geodetic? geodeticReference, LocalTangentPlane location, string id)
        {
            this.reference = geodeticReference;
            this.Point = location;
            this.Id = id;
        }
        public bool Empty => !reference.HasValue;
        public LocalTangentPlane Point { get; }
        public Geodetic? Reference => reference;
        /// <summary>
        /// Converts the reference to ECEF on first access and caches it in referenceEcef; with no
        /// reference it returns a default Ecef on every call without caching, and Empty is true.
        /// </summary>
        public Ecef ReferenceEcef
        {
            get
            {
                if (!this.reference.HasValue)
                {
                    return new Ecef();
                }
                if (!referenceEcef.HasValue)
                {
                    this.referenceEcef = reference.Value.ToEcefEGM96();
                }
                return referenceEcef.Value;
            }
        }
        public string Id { get; }
    }
}
