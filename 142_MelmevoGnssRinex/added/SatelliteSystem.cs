namespace Melmevo.Gnss.Rinex;

/// <summary>
/// RINEX satellite system letters.
/// </summary>
public enum SatelliteSystem : ushort
{
    Unknown = 0,
    GPS = 'G',
    GPS_ONLY = GPS,
    Glonass = 'R',
    Galileo = 'E',
    BeiDou = 'C',
    QZSS = 'J',
    NavIC = 'I',
    SBAS = 'S',
    Mixed = 'M',
}
