/// <summary>
/// The code family a signal's samples are built from (Signal.Provider); a channel's track data keeps the
/// satellites' segments per family (SatelliteTrackData.SignalMap).
/// </summary>
internal enum BandId
{
    GpsCA,
    GpsP,
    GpsM,
    GpsL1C,
    GpsL2C,
    GpsL5,
    GlonassCA,
    GlonassSF,
    GlonassL3,
    GalileoE1,
    GalileoE1Prs,
    GalileoE5a,
    GalileoE5b,
    GalileoE5AltBoc,
    GalileoE6,
    BeiDouB1I,
    BeiDouB2I,
    BeiDouB3I,
    BeiDouB1C,
    BeiDouB2a,
    BeiDouB2b,
    NavicSps,
    QzssCA,
    QzssL1C,
    SbasL1,
    SbasL5,
}
