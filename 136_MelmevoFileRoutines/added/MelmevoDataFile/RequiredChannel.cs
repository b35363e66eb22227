using System;

namespace Melmevo.FileRoutines.MelmevoDataFile
{
    /// <summary>
    /// The standard channels a load should keep; a channel not asked for stays null in the result.
    /// </summary>
    [Flags]
    public enum RequiredChannel
    {
        None = 0,
        Satellites = 1 << 0,
        UtcTime = 1 << 1,
        Latitude = 1 << 2,
        Longitude = 1 << 3,
        Speed = 1 << 4,
        Heading = 1 << 5,
        Height = 1 << 6,
        VerticalVelocity = 1 << 7,
        SpeedQuality = 1 << 8,
        TriggerEventTime = 1 << 9,
        GpsSatellites = 1 << 10,
        GlonassSatellites = 1 << 11,
        GpsLongitudinalAcceleration = 1 << 12,
        GpsLateralAcceleration = 1 << 13,
        SolutionType = 1 << 14,
        AviFiles = 1 << 15,
        Can = 1 << 16,
        // a circuit file (*.circuit.vbo): its positions only, the points of the circuit's outline
        CIRFileData = Latitude | Longitude,
    }
}
