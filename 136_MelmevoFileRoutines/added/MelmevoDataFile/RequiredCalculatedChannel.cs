using System;

namespace Melmevo.FileRoutines.MelmevoDataFile
{
    /// <summary>
    /// The channels to work out from the loaded ones.
    /// </summary>
    [Flags]
    public enum RequiredCalculatedChannel
    {
        None = 0,
        Elapsedtime = 1 << 0,
        Distance = 1 << 1,
        CombinedAcceleration = 1 << 2,
        LateralAcceleration = 1 << 3,
        LongitudinalAcceleration = 1 << 4,
        VerticalAcceleration = 1 << 5,
    }
}
