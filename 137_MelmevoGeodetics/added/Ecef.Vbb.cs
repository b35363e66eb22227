namespace Melmevo.Geodetics
{
    public readonly partial struct Ecef
    {
        /// <summary>This position north, east and down of the reference; gives the reference's ECEF position too.</summary>
        public LocalTangentPlane ToNed(ref Geodetic reference, out Ecef? referenceEcef)
        {
            var ecef = reference.ToEcef();
            referenceEcef = ecef;
            return this.ToNed(reference, ecef);
        }
    }
}
