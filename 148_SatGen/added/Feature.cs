/// <summary>
/// The product features held on the licence dongle; each value is the dongle's feature number that
/// <see cref="FeatureLicenseService"/> logs in to. The zero value is never reported as present.
/// The "Feature_" resource strings name the features shown in the title bar.
/// </summary>
internal enum Feature
{
    None = 0,
    BaseFeature = 1,
    Gps = 2,
    Glonass = 3,
    SingleConstellation = 4,
    DualConstellation = 5,
    TripleConstellation = 6,
    RealTime = 7,
    Wideband = 8,
    MultiFrequency = 9,
    Errors = 10,
    NMEA = 11,
    SignalAirRendering = 12,
    Channels1 = 13,
    Channels2 = 14,
    Channels3 = 15,
    Channels4 = 16,
    RP1500SL2 = 17,
    RP1500SL2Lite = 18
}
