using System.Configuration;

namespace Melmevo.SatGen.Properties
{
    /// <summary>
    /// The program's user settings (stored per user by the .NET configuration system). The settings file that the
    /// designer reads is not in the tree: the settings are the ones the code reads and writes, each with the type its
    /// callers use; the defaults are the types' own except where noted in the README.
    /// </summary>
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        private static readonly Settings DefaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => DefaultInstance;

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int AlmanacProvider
        {
            get => (int)this[nameof(AlmanacProvider)];
            set => this[nameof(AlmanacProvider)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int AltitudeDatum
        {
            get => (int)this[nameof(AltitudeDatum)];
            set => this[nameof(AltitudeDatum)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double Attenuation
        {
            get => (double)this[nameof(Attenuation)];
            set => this[nameof(Attenuation)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool AttenuationEnabled
        {
            get => (bool)this[nameof(AttenuationEnabled)];
            set => this[nameof(AttenuationEnabled)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int AutomaticSatCountLimit
        {
            get => (int)this[nameof(AutomaticSatCountLimit)];
            set => this[nameof(AutomaticSatCountLimit)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string BeiDouAlmanacFolder
        {
            get => (string)this[nameof(BeiDouAlmanacFolder)];
            set => this[nameof(BeiDouAlmanacFolder)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool BeiDouAttenuationsLinked
        {
            get => (bool)this[nameof(BeiDouAttenuationsLinked)];
            set => this[nameof(BeiDouAttenuationsLinked)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int BeiDouSatCountLimit
        {
            get => (int)this[nameof(BeiDouSatCountLimit)];
            set => this[nameof(BeiDouSatCountLimit)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public ulong BeiDouSignals
        {
            get => (ulong)this[nameof(BeiDouSignals)];
            set => this[nameof(BeiDouSignals)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool CheckForUpdatesAutomatically
        {
            get => (bool)this[nameof(CheckForUpdatesAutomatically)];
            set => this[nameof(CheckForUpdatesAutomatically)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CustomLeapSeconds
        {
            get => (string)this[nameof(CustomLeapSeconds)];
            set => this[nameof(CustomLeapSeconds)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double DefaultApexDistanceLimit
        {
            get => (double)this[nameof(DefaultApexDistanceLimit)];
            set => this[nameof(DefaultApexDistanceLimit)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double DefaultMapLatitude
        {
            get => (double)this[nameof(DefaultMapLatitude)];
            set => this[nameof(DefaultMapLatitude)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double DefaultMapLongitude
        {
            get => (double)this[nameof(DefaultMapLongitude)];
            set => this[nameof(DefaultMapLongitude)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int DefaultMapProvider
        {
            get => (int)this[nameof(DefaultMapProvider)];
            set => this[nameof(DefaultMapProvider)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("12")]
        public int DefaultMapZoom
        {
            get => (int)this[nameof(DefaultMapZoom)];
            set => this[nameof(DefaultMapZoom)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("01:00:00")]
        public TimeSpan DefaultScenarioSimulationLength
        {
            get => (TimeSpan)this[nameof(DefaultScenarioSimulationLength)];
            set => this[nameof(DefaultScenarioSimulationLength)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("2000-01-01T00:00:00")]
        public DateTime DefaultScenarioSimulationTime
        {
            get => (DateTime)this[nameof(DefaultScenarioSimulationTime)];
            set => this[nameof(DefaultScenarioSimulationTime)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double DefaultTargetSpeed
        {
            get => (double)this[nameof(DefaultTargetSpeed)];
            set => this[nameof(DefaultTargetSpeed)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string DocumentManager
        {
            get => (string)this[nameof(DocumentManager)];
            set => this[nameof(DocumentManager)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int Dynamics
        {
            get => (int)this[nameof(Dynamics)];
            set => this[nameof(Dynamics)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("00:00:00")]
        public TimeSpan EndDelay
        {
            get => (TimeSpan)this[nameof(EndDelay)];
            set => this[nameof(EndDelay)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string GalileoAlmanacFolder
        {
            get => (string)this[nameof(GalileoAlmanacFolder)];
            set => this[nameof(GalileoAlmanacFolder)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool GalileoAttenuationsLinked
        {
            get => (bool)this[nameof(GalileoAttenuationsLinked)];
            set => this[nameof(GalileoAttenuationsLinked)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int GalileoSatCountLimit
        {
            get => (int)this[nameof(GalileoSatCountLimit)];
            set => this[nameof(GalileoSatCountLimit)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public ulong GalileoSignals
        {
            get => (ulong)this[nameof(GalileoSignals)];
            set => this[nameof(GalileoSignals)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string GlonassAlmanacFolder
        {
            get => (string)this[nameof(GlonassAlmanacFolder)];
            set => this[nameof(GlonassAlmanacFolder)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool GlonassAttenuationsLinked
        {
            get => (bool)this[nameof(GlonassAttenuationsLinked)];
            set => this[nameof(GlonassAttenuationsLinked)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int GlonassSatCountLimit
        {
            get => (int)this[nameof(GlonassSatCountLimit)];
            set => this[nameof(GlonassSatCountLimit)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public ulong GlonassSignals
        {
            get => (ulong)this[nameof(GlonassSignals)];
            set => this[nameof(GlonassSignals)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string GpsAlmanacFolder
        {
            get => (string)this[nameof(GpsAlmanacFolder)];
            set => this[nameof(GpsAlmanacFolder)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool GpsAttenuationsLinked
        {
            get => (bool)this[nameof(GpsAttenuationsLinked)];
            set => this[nameof(GpsAttenuationsLinked)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int GpsSatCountLimit
        {
            get => (int)this[nameof(GpsSatCountLimit)];
            set => this[nameof(GpsSatCountLimit)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public ulong GpsSignals
        {
            get => (ulong)this[nameof(GpsSignals)];
            set => this[nameof(GpsSignals)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue(",")]
        public char Import_CsvDelimiter
        {
            get => (char)this[nameof(Import_CsvDelimiter)];
            set => this[nameof(Import_CsvDelimiter)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool Import_CsvInDegrees
        {
            get => (bool)this[nameof(Import_CsvInDegrees)];
            set => this[nameof(Import_CsvInDegrees)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int Import_ImportMode
        {
            get => (int)this[nameof(Import_ImportMode)];
            set => this[nameof(Import_ImportMode)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public int Import_KmlRepeatCount
        {
            get => (int)this[nameof(Import_KmlRepeatCount)];
            set => this[nameof(Import_KmlRepeatCount)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool Import_KmlUseHeightAsStopTime
        {
            get => (bool)this[nameof(Import_KmlUseHeightAsStopTime)];
            set => this[nameof(Import_KmlUseHeightAsStopTime)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool Import_NmeaSmoothData
        {
            get => (bool)this[nameof(Import_NmeaSmoothData)];
            set => this[nameof(Import_NmeaSmoothData)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int Import_NmeaSmoothingLevel
        {
            get => (int)this[nameof(Import_NmeaSmoothingLevel)];
            set => this[nameof(Import_NmeaSmoothingLevel)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool Import_NmeaUseRmcVtgGroundSpeed
        {
            get => (bool)this[nameof(Import_NmeaUseRmcVtgGroundSpeed)];
            set => this[nameof(Import_NmeaUseRmcVtgGroundSpeed)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int IonosphericModel
        {
            get => (int)this[nameof(IonosphericModel)];
            set => this[nameof(IonosphericModel)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool IsQueueDocked
        {
            get => (bool)this[nameof(IsQueueDocked)];
            set => this[nameof(IsQueueDocked)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int LabSat2RTOutputReferenceClock
        {
            get => (int)this[nameof(LabSat2RTOutputReferenceClock)];
            set => this[nameof(LabSat2RTOutputReferenceClock)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("127.0.0.1")]
        public string LabSat4RTIPAddress
        {
            get => (string)this[nameof(LabSat4RTIPAddress)];
            set => this[nameof(LabSat4RTIPAddress)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool LabSat4RTIPAddressManualEntry
        {
            get => (bool)this[nameof(LabSat4RTIPAddressManualEntry)];
            set => this[nameof(LabSat4RTIPAddressManualEntry)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int LabSat4RTOutputReferenceClock
        {
            get => (int)this[nameof(LabSat4RTOutputReferenceClock)];
            set => this[nameof(LabSat4RTOutputReferenceClock)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double LabSat4RTPPSDelay
        {
            get => (double)this[nameof(LabSat4RTPPSDelay)];
            set => this[nameof(LabSat4RTPPSDelay)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool LabSat4RTUsePPSDelay
        {
            get => (bool)this[nameof(LabSat4RTUsePPSDelay)];
            set => this[nameof(LabSat4RTUsePPSDelay)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public ulong LabSatRTSerialNumber
        {
            get => (ulong)this[nameof(LabSatRTSerialNumber)];
            set => this[nameof(LabSatRTSerialNumber)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("en")]
        public string Language
        {
            get => (string)this[nameof(Language)];
            set => this[nameof(Language)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastReleaseNotesVersionDisplayed
        {
            get => (string)this[nameof(LastReleaseNotesVersionDisplayed)];
            set => this[nameof(LastReleaseNotesVersionDisplayed)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool Maximised
        {
            get => (bool)this[nameof(Maximised)];
            set => this[nameof(Maximised)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string NavicAlmanacFolder
        {
            get => (string)this[nameof(NavicAlmanacFolder)];
            set => this[nameof(NavicAlmanacFolder)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool NavicAttenuationsLinked
        {
            get => (bool)this[nameof(NavicAttenuationsLinked)];
            set => this[nameof(NavicAttenuationsLinked)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int NavicSatCountLimit
        {
            get => (int)this[nameof(NavicSatCountLimit)];
            set => this[nameof(NavicSatCountLimit)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public ulong NavicSignals
        {
            get => (ulong)this[nameof(NavicSignals)];
            set => this[nameof(NavicSignals)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string OpenScenarioFolder
        {
            get => (string)this[nameof(OpenScenarioFolder)];
            set => this[nameof(OpenScenarioFolder)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool OrbitalTrajectoryAdvancedMode
        {
            get => (bool)this[nameof(OrbitalTrajectoryAdvancedMode)];
            set => this[nameof(OrbitalTrajectoryAdvancedMode)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool OrbitalTrajectoryArgumentOfPerigeeIsDegrees
        {
            get => (bool)this[nameof(OrbitalTrajectoryArgumentOfPerigeeIsDegrees)];
            set => this[nameof(OrbitalTrajectoryArgumentOfPerigeeIsDegrees)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool OrbitalTrajectoryInclinationIsDegrees
        {
            get => (bool)this[nameof(OrbitalTrajectoryInclinationIsDegrees)];
            set => this[nameof(OrbitalTrajectoryInclinationIsDegrees)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool OrbitalTrajectoryLongitudeOfAscendingNodeIsDegrees
        {
            get => (bool)this[nameof(OrbitalTrajectoryLongitudeOfAscendingNodeIsDegrees)];
            set => this[nameof(OrbitalTrajectoryLongitudeOfAscendingNodeIsDegrees)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool OrbitalTrajectoryMeanAnomalyIsDegrees
        {
            get => (bool)this[nameof(OrbitalTrajectoryMeanAnomalyIsDegrees)];
            set => this[nameof(OrbitalTrajectoryMeanAnomalyIsDegrees)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int OutputDevice
        {
            get => (int)this[nameof(OutputDevice)];
            set => this[nameof(OutputDevice)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string OutputFileFolderCSV
        {
            get => (string)this[nameof(OutputFileFolderCSV)];
            set => this[nameof(OutputFileFolderCSV)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string OutputFileFolderKML
        {
            get => (string)this[nameof(OutputFileFolderKML)];
            set => this[nameof(OutputFileFolderKML)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string OutputFileFolderLS1
        {
            get => (string)this[nameof(OutputFileFolderLS1)];
            set => this[nameof(OutputFileFolderLS1)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string OutputFileFolderLS2
        {
            get => (string)this[nameof(OutputFileFolderLS2)];
            set => this[nameof(OutputFileFolderLS2)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string OutputFileFolderLS3
        {
            get => (string)this[nameof(OutputFileFolderLS3)];
            set => this[nameof(OutputFileFolderLS3)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string OutputFileFolderLS3W
        {
            get => (string)this[nameof(OutputFileFolderLS3W)];
            set => this[nameof(OutputFileFolderLS3W)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string OutputFileFolderLS4
        {
            get => (string)this[nameof(OutputFileFolderLS4)];
            set => this[nameof(OutputFileFolderLS4)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string OutputFileFolderNMEA
        {
            get => (string)this[nameof(OutputFileFolderNMEA)];
            set => this[nameof(OutputFileFolderNMEA)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string OutputFileFolderTunnelSat
        {
            get => (string)this[nameof(OutputFileFolderTunnelSat)];
            set => this[nameof(OutputFileFolderTunnelSat)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int OutputMode
        {
            get => (int)this[nameof(OutputMode)];
            set => this[nameof(OutputMode)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool OutputRMCInNMEA
        {
            get => (bool)this[nameof(OutputRMCInNMEA)];
            set => this[nameof(OutputRMCInNMEA)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool OutputVTGInNMEA
        {
            get => (bool)this[nameof(OutputVTGInNMEA)];
            set => this[nameof(OutputVTGInNMEA)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int Quantization
        {
            get => (int)this[nameof(Quantization)];
            set => this[nameof(Quantization)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int RouteDefinitionMode
        {
            get => (int)this[nameof(RouteDefinitionMode)];
            set => this[nameof(RouteDefinitionMode)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int RouteDefinitionPerformanceLimit
        {
            get => (int)this[nameof(RouteDefinitionPerformanceLimit)];
            set => this[nameof(RouteDefinitionPerformanceLimit)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int SatCountLimitMode
        {
            get => (int)this[nameof(SatCountLimitMode)];
            set => this[nameof(SatCountLimitMode)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SaveScenarioFolder
        {
            get => (string)this[nameof(SaveScenarioFolder)];
            set => this[nameof(SaveScenarioFolder)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SbasAlmanacFolder
        {
            get => (string)this[nameof(SbasAlmanacFolder)];
            set => this[nameof(SbasAlmanacFolder)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool SbasAttenuationsLinked
        {
            get => (bool)this[nameof(SbasAttenuationsLinked)];
            set => this[nameof(SbasAttenuationsLinked)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int SbasSatCountLimit
        {
            get => (int)this[nameof(SbasSatCountLimit)];
            set => this[nameof(SbasSatCountLimit)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public ulong SbasSignals
        {
            get => (ulong)this[nameof(SbasSignals)];
            set => this[nameof(SbasSignals)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double ScriptStartPositionLat
        {
            get => (double)this[nameof(ScriptStartPositionLat)];
            set => this[nameof(ScriptStartPositionLat)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double ScriptStartPositionLong
        {
            get => (double)this[nameof(ScriptStartPositionLong)];
            set => this[nameof(ScriptStartPositionLong)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("00:00:00")]
        public TimeSpan StartDelay
        {
            get => (TimeSpan)this[nameof(StartDelay)];
            set => this[nameof(StartDelay)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int TroposphericModel
        {
            get => (int)this[nameof(TroposphericModel)];
            set => this[nameof(TroposphericModel)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UseElevation
        {
            get => (bool)this[nameof(UseElevation)];
            set => this[nameof(UseElevation)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UseTimelineEventsInOutput
        {
            get => (bool)this[nameof(UseTimelineEventsInOutput)];
            set => this[nameof(UseTimelineEventsInOutput)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int WorldBaseMap
        {
            get => (int)this[nameof(WorldBaseMap)];
            set => this[nameof(WorldBaseMap)] = value;
        }
    }
}
