using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.Libraries.Adas;
using Melmevo.Utilities;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Unit types (high byte) of the external modules the module checks for by name: the CAN
    /// stream output unit, whose records carry a unit type with high byte 100.
    /// </summary>
    internal enum ExternalModuleType : ushort
    {
        CanStreamOut = 100,
    }

    /// <summary>
    /// The unit's API records the module names: the attitude sensor's record, whose channels are
    /// offered for CAN output when the IMU is not used.
    /// </summary>
    internal static class VBoxApi
    {
        public const RecordId AttitudeSensorVbbId = RecordId.Attitude;
    }

    /// <summary>
    /// The channels of the unit's GNSS module in its API, by index (chosen; README): the fix (the
    /// solution type), latitude and longitude (in minutes).
    /// </summary>
    internal enum ApiGnssSubmoduleChannelIndex
    {
        FIX = 0,
        LAT = 1,
        LON = 2,
    }

    /// <summary>The fix channel's values, as NMEA's GSA fix mode (1 no fix, 2 a 2D fix, 3 a 3D fix).</summary>
    internal enum ApiGnssChannelFixValue
    {
        NoFix = 1,
        Fix2D = 2,
        Fix3D = 3,
    }

    /// <summary>The raw IMUs that can aid the Kalman filter (chosen from the record ids the module names for IMUs).</summary>
    internal static class ImuSource
    {
        public static readonly IReadOnlyCollection<RecordId> RawImuSources = new[] { RecordId.SerialImu, RecordId.SerialImu05, RecordId.Evo_Imu2 };
    }

    internal static class ApiModuleTargetExtensions
    {
        /// <summary>The target number (1 to 4) of an APEX mobile module, 1 for any other module.</summary>
        public static int GetTarget(this IVBoxApiModule module) =>
            module.VbbId == RecordId.APEXMobileModule4 ? 4
            : module.VbbId == RecordId.APEXMobileModule3 ? 3
            : module.VbbId == RecordId.APEXMobileModule2 ? 2 : 1;
    }

    /// <summary>
    /// A position shown on the ADAS map preview (the subject or a target): latitude and longitude
    /// in minutes and its label.
    /// </summary>
    internal sealed class SubjectZone : BasePropertyChanged, ISignPost
    {
        private string label;
        private LongitudeMinutes? longitude;
        private LatitudeMinutes? latitude;
        private DistanceMetres? altitude;

        public SubjectZone(double latitudeMinutes, double longitudeMinutes, string label)
        {
            latitude = new LatitudeMinutes(latitudeMinutes);
            longitude = new LongitudeMinutes(longitudeMinutes);
            this.label = label;
        }

        public Guid Id { get; } = Guid.NewGuid();

        public string Label
        {
            get => label;
            set
            {
                label = value;
                RaisePropertyChanged();
            }
        }

        public LongitudeMinutes? Longitude
        {
            get => longitude;
            set
            {
                longitude = value;
                RaisePropertyChanged();
            }
        }

        public LatitudeMinutes? Latitude
        {
            get => latitude;
            set
            {
                latitude = value;
                RaisePropertyChanged();
            }
        }

        public DistanceMetres? Altitude
        {
            get => altitude;
            set
            {
                altitude = value;
                RaisePropertyChanged();
            }
        }
    }

    /// <summary>
    /// The switches of a front panel of type 1, each offered as a channel of the front panel's
    /// record (chosen; README: four switches).
    /// </summary>
    internal static class FrontPanelSwitchTypes
    {
        public const int Count = 4;

        public static IEnumerable<byte> GetSwitchTypes() => Enumerable.Range(1, Count).Select(i => (byte)i);
    }

    /// <summary>A switch of the front panel as a channel of its record: "Switch n", logged when asked.</summary>
    internal sealed class FrontPanelSwitch : VBoxApiChannelBase
    {
        public FrontPanelSwitch(byte switchType, bool isBeingLogged)
            : base(RecordId.FrontPanel, (byte)(switchType - 1), ("Switch " + switchType, string.Empty, 1f, 0f, isBeingLogged ? Comms.Serial.ComPort.ApiProtocol.ChannelStatusBits.LogRequired : Comms.Serial.ComPort.ApiProtocol.ChannelStatusBits.None, new byte[0]))
        {
        }
    }

    /// <summary>
    /// The revision of a Septentrio GNSS engine (the VBOX 3i ADAS units): the revision text the
    /// unit reported, shown as the Javad engines' is; the engine type is not told apart.
    /// </summary>
    internal static class Septentrio
    {
        public static GpsEngineType GetRevision(MelmevoGpsModule vbox, ref string gpsRevision)
        {
            var engineType = string.IsNullOrEmpty(gpsRevision) ? GpsEngineType.NonMated : GpsEngineType.Unknown;
            gpsRevision = Properties.BaseModulesResources.Revision + " : " + (string.IsNullOrEmpty(gpsRevision) ? Properties.BaseModulesResources.Unavailable : gpsRevision);
            return engineType;
        }
    }
}
