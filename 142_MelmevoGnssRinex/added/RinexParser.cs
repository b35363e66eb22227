/*
 * Gives the partial RinexParser a parameterless constructor that fills both parser slots, so
 * routing works without any parser being supplied.
 */
namespace Melmevo.Gnss.Rinex;

/// <summary>
/// Without parsers given, the router uses this class's own version 2 reading for version 2 files and
/// the GPS version 4 navigation reader for version 4 files.
/// </summary>
public partial class RinexParser
{
    public RinexParser()
    {
        V2Parser = this;
        V4Parser = new V4.GpsNavigationMessageV4Parser();
    }
}
