namespace Melmevo.Core
{
    /// <summary>
    /// The CRC-16 polynomials of a unit's serial protocol. The values are not in the sources; they
    /// are chosen once here and the unit stand-in uses the same ones (see the README).
    /// </summary>
    public enum PolynomialUnitType : ushort
    {
        /// <summary>The message checksum: the CRC-16 CCITT polynomial x^16 + x^12 + x^5 + 1.</summary>
        User = 0x1021,

        /// <summary>The key that unlocks the settings memory, computed from the unit's seed: the CRC-16 (IBM) polynomial x^16 + x^15 + x^2 + 1.</summary>
        Unlock = 0x8005,
    }
}
