/// <summary>
/// Where a satellite's orbit data comes from and what state it is in (set by the almanac and ephemeris
/// readers, and by WithSignal when a copy is made).
/// </summary>
internal enum SatelliteStatus
{
    Raw,
    Parsed,
    Almanac,
    Ephemeris,
    Calculated,
    Propagated,
    ClockPropagated,
    Predicted,
    Projected,
    Extended,
    Updated,
    Healthy,
    Unhealthy,
}
