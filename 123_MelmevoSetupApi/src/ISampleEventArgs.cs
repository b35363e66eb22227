using System.Runtime.InteropServices;

namespace Melmevo.SetupApi
{
    /// <summary>
    /// Sample event argument list sent to any applications subscribled to the API sample event.
    /// </summary>
    [ComVisible(true)]
    public interface ISampleEventArgs
    {
        /// <summary>
        /// Data collected from all devices.
        /// </summary>
        double[] Data { get; }

        /// <summary>
        /// GNSS lock satellites.
        /// </summary>
        byte Satellites { get; }
        /// <summary>
        /// The remaining members carry the same values and units as the ChannelData properties of
        /// the same name.
        /// </summary>
        bool Dgps { get; }
        bool BrakeTrigger { get; }
        bool DualAntenna { get; }
        double UtcTime { get; }
        double Latitude { get; }
        double Longitude { get; }
        double Speed { get; }
        double Heading { get; }
        double Height { get; }
        double VerticalVelocity { get; }
        double LongitudinalAcceleration { get; }
        double LateralAcceleration { get; }
        byte GlonassSatellites { get; }
        byte GpsSatellites { get; }
        /// <summary>
        /// Declared as short, so a serial number above 32767 cannot be shown here.
        /// </summary>
        short SerialNumber { get; }
        int KalmanFilterCode { get; }
        int SolutionType { get; }
        double VelocityQuality { get; }
        double TriggerEventTime { get; }
    }
}
