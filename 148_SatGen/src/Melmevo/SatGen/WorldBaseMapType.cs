namespace Melmevo.SatGen;

/// <summary>
/// The available world base map types.
/// </summary>
public enum WorldBaseMapType
{
    //BlueMarble
    BlueMarble = 10,

    //ContourBlack
    ContourBlack = 030,

    //ContourWhite
    ContourWhite = 040
}
