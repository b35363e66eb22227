/*
 * Exposes the application's user settings as typed properties over the generated
 * Properties.Settings.Default store, and one set of public members serves both
 * IApplicationSettings interfaces. Each getter reads a stored value and converts it where needed:
 * ints become enums, ulongs become SignalType, and pairs of doubles become a Geodetic. Each setter
 * writes the raw value back and calls the inherited OnPropertyChanged with the property's name.
 * Writes stay in the in-memory store until Save persists it. The two serial caches live only in
 * fields and never reach the store. The constructor rewrites a stored MapQwest map provider to
 * Bing before the instance is handed out.
 */
using System;
using System.Collections.Generic;
using Melmevo.Almanacs;
using Melmevo.Geodetics;
using Melmevo.Gnss;
using Melmevo.Gnss.SatGen;
using Melmevo.MapsLibrary.Model;
using Melmevo.SatGen;
using Melmevo.SatGen.Core;
using Melmevo.Utilities;
using Properties = Melmevo.SatGen.Properties;

/// <summary>
/// Provides access to class for serializing and deserializing user settings.
/// </summary>
internal partial class AppSettings : BaseService, Melmevo.SatGen.IApplicationSettings, Melmevo.SatGen.Core.IApplicationSettings
{
    #region Fields

    /// <summary>
    /// Serial strings keyed by a ulong, held only in memory for this instance. Save never writes
    /// it, so its entries are gone when the process ends. It starts empty and is exposed by
    /// reference through CachedLabSatRTSerialsDictionary.
    /// </summary>
    private Dictionary<ulong, string> cachedLabSatRTSerials;

    /// <summary>
    /// String-keyed counterpart of the cache above, held only in memory. It is exposed through
    /// CachedLabSat4RTDictionary, so the property name does not match the field name.
    /// </summary>
    private Dictionary<string, string> cachedLabSat4RTSerials;

    #endregion

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="AppSettings"/> class.
    /// </summary>
    public AppSettings()
    {
        // Both caches are created first, so the dictionary properties return a usable empty
        // dictionary until a caller assigns something else through their setters.
        cachedLabSatRTSerials = new Dictionary<ulong, string>();
        cachedLabSat4RTSerials = new Dictionary<string, string>();

        //Migrate from mapqwest to bing
        if (DefaultMapProvider == MapProvider.MapQwest)
        {
            // This assignment goes through the DefaultMapProvider setter. The in-memory setting
            // becomes Bing and a change notification fires while the object is still being
            // constructed. The persisted store keeps MapQwest until Save is called, so this check
            // and rewrite repeat on every construction until then.
            DefaultMapProvider = MapProvider.Bing;
        }
    }

    #endregion

    #region Properties

    #region SatGen Settings

    /// <inheritdoc />
    public SatCountLimitMode SatCountLimitMode
    {
        get
        {
            // The store holds an int, and the cast does not check its range. A stored number that
            // matches no SatCountLimitMode member comes back as that raw value instead of failing.
            // The same applies to every int-backed enum property below.
            return (SatCountLimitMode)Properties.Settings.Default.SatCountLimitMode;
        }
        set
        {
            // Like most setters here, this writes and notifies even when the new value equals the
            // stored one. Only the scripting setters further down skip equal values.
            Properties.Settings.Default.SatCountLimitMode = (int)value;
            this.OnPropertyChanged(nameof(SatCountLimitMode));
        }
    }

    /// <inheritdoc />
    public int AutomaticSatCountLimit
    {
        get
        {
            // No range check is made. Zero, a negative number or a very large int is stored and
            // returned exactly as assigned.
            return Properties.Settings.Default.AutomaticSatCountLimit;
        }
        set
        {
            Properties.Settings.Default.AutomaticSatCountLimit = value;
            this.OnPropertyChanged(nameof(AutomaticSatCountLimit));
        }
    }

    /// <inheritdoc />
    public int GpsSatCountLimit
    {
        get
        {
            return Properties.Settings.Default.GpsSatCountLimit;
        }
        set
        {
            // Each constellation has its own stored limit. Setting one changes neither
            // AutomaticSatCountLimit nor the other constellations; how the limits combine is
            // decided by whatever reads SatCountLimitMode.
            Properties.Settings.Default.GpsSatCountLimit = value;
            this.OnPropertyChanged(nameof(GpsSatCountLimit));
        }
    }

    /// <inheritdoc />
    public int GlonassSatCountLimit
    {
        get
        {
            return Properties.Settings.Default.GlonassSatCountLimit;
        }
        set
        {
            Properties.Settings.Default.GlonassSatCountLimit = value;
            this.OnPropertyChanged(nameof(GlonassSatCountLimit));
        }
    }

    /// <inheritdoc />
    public int GalileoSatCountLimit
    {
        get
        {
            return Properties.Settings.Default.GalileoSatCountLimit;
        }
        set
        {
            Properties.Settings.Default.GalileoSatCountLimit = value;
            this.OnPropertyChanged(nameof(GalileoSatCountLimit));
        }
    }

    /// <inheritdoc />
    public int BeiDouSatCountLimit
    {
        get
        {
            return Properties.Settings.Default.BeiDouSatCountLimit;
        }
        set
        {
            Properties.Settings.Default.BeiDouSatCountLimit = value;
            this.OnPropertyChanged(nameof(BeiDouSatCountLimit));
        }
    }

    /// <inheritdoc />
    public int NavicSatCountLimit
    {
        get
        {
            return Properties.Settings.Default.NavicSatCountLimit;
        }
        set
        {
            Properties.Settings.Default.NavicSatCountLimit = value;
            this.OnPropertyChanged(nameof(NavicSatCountLimit));
        }
    }

    /// <inheritdoc />
    public int SbasSatCountLimit
    {
        get
        {
            // SBAS limit, stored independently like the other per-constellation limits.
            return Properties.Settings.Default.SbasSatCountLimit;
        }
        set
        {
            Properties.Settings.Default.SbasSatCountLimit = value;
            this.OnPropertyChanged(nameof(SbasSatCountLimit));
        }
    }

    /// <inheritdoc />
    public ImportMode ImportMode
    {
        get
        {
            // The backing setting has an Import_ prefix, as do the import options that follow up
            // to CsvDelimiter. The property names drop that prefix, so search for the prefixed
            // name when tracing storage.
            return (ImportMode)Properties.Settings.Default.Import_ImportMode;
        }
        set
        {
            Properties.Settings.Default.Import_ImportMode = (int)value;
            this.OnPropertyChanged(nameof(ImportMode));
        }
    }

    /// <inheritdoc />
    public bool KmlUseHeightAsStopTime
    {
        get
        {
            // A plain bool passed straight through; nothing here acts on it. It is only kept for
            // the KML import code to read.
            return Properties.Settings.Default.Import_KmlUseHeightAsStopTime;
        }
        set
        {
            Properties.Settings.Default.Import_KmlUseHeightAsStopTime = value;
            this.OnPropertyChanged(nameof(KmlUseHeightAsStopTime));
        }
    }

    /// <inheritdoc />
    public int KmlRepeatCount
    {
        get
        {
            return Properties.Settings.Default.Import_KmlRepeatCount;
        }
        set
        {
            // Stored unchecked, so zero or a negative repeat count is kept as given.
            Properties.Settings.Default.Import_KmlRepeatCount = value;
            this.OnPropertyChanged(nameof(KmlRepeatCount));
        }
    }

    /// <inheritdoc />
    public bool NmeaSmoothData
    {
        get
        {
            return Properties.Settings.Default.Import_NmeaSmoothData;
        }
        set
        {
            Properties.Settings.Default.Import_NmeaSmoothData = value;
            this.OnPropertyChanged(nameof(NmeaSmoothData));
        }
    }

    /// <inheritdoc />
    public int NmeaSmoothingLevel
    {
        get
        {
            // No range is enforced here for the smoothing level. Its meaning and valid bounds are
            // left to the NMEA import code, and it is stored separately from the NmeaSmoothData
            // switch.
            return Properties.Settings.Default.Import_NmeaSmoothingLevel;
        }
        set
        {
            Properties.Settings.Default.Import_NmeaSmoothingLevel = value;
            this.OnPropertyChanged(nameof(NmeaSmoothingLevel));
        }
    }

    /// <inheritdoc />
    public bool NmeaUseRmcVtgGroundSpeed
    {
        get
        {
            return Properties.Settings.Default.Import_NmeaUseRmcVtgGroundSpeed;
        }
        set
        {
            Properties.Settings.Default.Import_NmeaUseRmcVtgGroundSpeed = value;
            this.OnPropertyChanged(nameof(NmeaUseRmcVtgGroundSpeed));
        }
    }

    /// <inheritdoc />
    public bool CsvInDegrees
    {
        get
        {
            return Properties.Settings.Default.Import_CsvInDegrees;
        }
        set
        {
            Properties.Settings.Default.Import_CsvInDegrees = value;
            this.OnPropertyChanged(nameof(CsvInDegrees));
        }
    }

    /// <inheritdoc />
    public char CsvDelimiter
    {
        get
        {
            // Stored as a single char, so a delimiter longer than one character cannot be
            // represented.
            return Properties.Settings.Default.Import_CsvDelimiter;
        }
        set
        {
            Properties.Settings.Default.Import_CsvDelimiter = value;
            this.OnPropertyChanged(nameof(CsvDelimiter));
        }
    }

    /// <inheritdoc />
    public OutputDevice OutputDevice
    {
        get
        {
            // OutputDevice and OutputMode are two separate int settings. Setting one never changes
            // the other, so any combination, matching or not, can be stored.
            return (OutputDevice)Properties.Settings.Default.OutputDevice;
        }
        set
        {
            Properties.Settings.Default.OutputDevice = (int)value;
            this.OnPropertyChanged(nameof(OutputDevice));
        }
    }

    /// <inheritdoc />
    public OutputMode OutputMode
    {
        get
        {
            return (OutputMode)Properties.Settings.Default.OutputMode;
        }
        set
        {
            Properties.Settings.Default.OutputMode = (int)value;
            this.OnPropertyChanged(nameof(OutputMode));
        }
    }

    /// <inheritdoc />
    public string OutputFileFolderLS1
    {
        get
        {
            // Each output folder is kept as a separate string setting, one per output format. No
            // existence or format check happens here, and the value is returned exactly as stored.
            return Properties.Settings.Default.OutputFileFolderLS1;
        }
        set
        {
            Properties.Settings.Default.OutputFileFolderLS1 = value;
            this.OnPropertyChanged(nameof(OutputFileFolderLS1));
        }
    }

    /// <inheritdoc />
    public string OutputFileFolderLS2
    {
        get
        {
            return Properties.Settings.Default.OutputFileFolderLS2;
        }
        set
        {
            Properties.Settings.Default.OutputFileFolderLS2 = value;
            this.OnPropertyChanged(nameof(OutputFileFolderLS2));
        }
    }

    /// <inheritdoc />
    public string OutputFileFolderLS3
    {
        get
        {
            return Properties.Settings.Default.OutputFileFolderLS3;
        }
        set
        {
            Properties.Settings.Default.OutputFileFolderLS3 = value;
            this.OnPropertyChanged(nameof(OutputFileFolderLS3));
        }
    }

    /// <inheritdoc />
    public string OutputFileFolderLS4
    {
        get
        {
            return Properties.Settings.Default.OutputFileFolderLS4;
        }
        set
        {
            Properties.Settings.Default.OutputFileFolderLS4 = value;
            this.OnPropertyChanged(nameof(OutputFileFolderLS4));
        }
    }

    /// <inheritdoc />
    public string OutputFileFolderLS3W
    {
        get
        {
            return Properties.Settings.Default.OutputFileFolderLS3W;
        }
        set
        {
            Properties.Settings.Default.OutputFileFolderLS3W = value;
            this.OnPropertyChanged(nameof(OutputFileFolderLS3W));
        }
    }

    /// <inheritdoc />
    public string OutputFileFolderNMEA
    {
        get
        {
            return Properties.Settings.Default.OutputFileFolderNMEA;
        }
        set
        {
            Properties.Settings.Default.OutputFileFolderNMEA = value;
            this.OnPropertyChanged(nameof(OutputFileFolderNMEA));
        }
    }

    /// <inheritdoc />
    public string OutputFileFolderKML
    {
        get
        {
            return Properties.Settings.Default.OutputFileFolderKML;
        }
        set
        {
            Properties.Settings.Default.OutputFileFolderKML = value;
            this.OnPropertyChanged(nameof(OutputFileFolderKML));
        }
    }

    /// <inheritdoc />
    public string OutputFileFolderCSV
    {
        get
        {
            return Properties.Settings.Default.OutputFileFolderCSV;
        }
        set
        {
            Properties.Settings.Default.OutputFileFolderCSV = value;
            this.OnPropertyChanged(nameof(OutputFileFolderCSV));
        }
    }

    /// <inheritdoc />
    public string OutputFileFolderTunnelSat
    {
        get
        {
            return Properties.Settings.Default.OutputFileFolderTunnelSat;
        }
        set
        {
            Properties.Settings.Default.OutputFileFolderTunnelSat = value;
            this.OnPropertyChanged(nameof(OutputFileFolderTunnelSat));
        }
    }

    /// <inheritdoc />
    public ulong LabSatRTSerialNumber
    {
        get
        {
            // A single ulong stored directly. It is independent of the in-memory serial cache, and
            // changing one does not update the other.
            return Properties.Settings.Default.LabSatRTSerialNumber;
        }
        set
        {
            Properties.Settings.Default.LabSatRTSerialNumber = value;
            this.OnPropertyChanged(nameof(LabSatRTSerialNumber));
        }
    }

    /// <inheritdoc />
    public Dictionary<ulong, string> CachedLabSatRTSerialsDictionary
    {
        // The getter returns the live dictionary. Callers that add or remove entries change this
        // instance's cache without any change notification; only replacing the whole dictionary
        // through the setter raises one.
        get { return this.cachedLabSatRTSerials; }
        set
        {
            // There is no null check. Assigning null makes later reads return null, and the
            // constructor's empty dictionary is not restored.
            cachedLabSatRTSerials = value;
            this.OnPropertyChanged(nameof(CachedLabSatRTSerialsDictionary));
        }
    }
    /// <inheritdoc />
    public string LabSat4RTIPAddress
    {
        get
        {
            // Kept as a plain string. No parsing or address validation is done here;
            // LabSat4RTIPAddressManualEntry is stored alongside it as a separate flag.
            return Properties.Settings.Default.LabSat4RTIPAddress;
        }
        set
        {
            Properties.Settings.Default.LabSat4RTIPAddress = value;
            this.OnPropertyChanged(nameof(LabSat4RTIPAddress));
        }
    }

    /// <inheritdoc />
    public bool LabSat4RTIPAddressManualEntry
    {
        get
        {
            return Properties.Settings.Default.LabSat4RTIPAddressManualEntry;
        }
        set
        {
            Properties.Settings.Default.LabSat4RTIPAddressManualEntry = value;
            this.OnPropertyChanged(nameof(LabSat4RTIPAddressManualEntry));
        }
    }

    /// <inheritdoc />
    public Dictionary<string, string> CachedLabSat4RTDictionary
    {
        // Returns the live string-keyed cache, so in-place edits raise no notification. The setter
        // replaces the reference without a null check, and Save never persists the contents.
        get { return this.cachedLabSat4RTSerials; }
        set
        {
            this.cachedLabSat4RTSerials = value;
            this.OnPropertyChanged(nameof(CachedLabSat4RTDictionary));
        }
    }

    /// <inheritdoc />
    public bool LabSat4RTUsePPSDelay
    {
        get
        {
            return true;
        }
        set
        {
            Properties.Settings.Default.LabSat4RTUsePPSDelay = true;
            this.OnPropertyChanged(nameof(LabSat4RTUsePPSDelay));
        }
    }

    /// <inheritdoc />
    public double LabSat4RTPPSDelay
    {
        get
        {
            // A double stored as given, with no unit conversion or range check in this class.
            return Properties.Settings.Default.LabSat4RTPPSDelay;
        }
        set
        {
            Properties.Settings.Default.LabSat4RTPPSDelay = value;
            this.OnPropertyChanged(nameof(LabSat4RTPPSDelay));
        }
    }



    /// <inheritdoc />
    public LabSat2RTOutputReferenceClock LabSat2RTOutputReferenceClock
    {
        // Each device family has its own reference-clock enum and its own int setting, so the two
        // clocks are chosen independently.
        get { return (LabSat2RTOutputReferenceClock)Properties.Settings.Default.LabSat2RTOutputReferenceClock; }
        set
        {
            Properties.Settings.Default.LabSat2RTOutputReferenceClock = (int)value;
            this.OnPropertyChanged(nameof(LabSat2RTOutputReferenceClock));
        }
    }

    /// <inheritdoc />
    public LabSat4RTOutputReferenceClock LabSat4RTOutputReferenceClock
    {
        get { return (LabSat4RTOutputReferenceClock)Properties.Settings.Default.LabSat4RTOutputReferenceClock; }
        set
        {
            Properties.Settings.Default.LabSat4RTOutputReferenceClock = (int)value;
            this.OnPropertyChanged(nameof(LabSat4RTOutputReferenceClock));
        }
    }

    /// <inheritdoc />
    public bool UseTimelineEventsInOutput
    {
        // Only stored here; which outputs consult it is decided elsewhere.
        get { return Properties.Settings.Default.UseTimelineEventsInOutput; }
        set
        {
            Properties.Settings.Default.UseTimelineEventsInOutput = value;
            this.OnPropertyChanged(nameof(UseTimelineEventsInOutput));
        }
    }

    /// <inheritdoc />
    public bool OutputVTGInNMEA
    {
        // The VTG and RMC switches are independent bools, so both, either or neither can be
        // enabled.
        get { return Properties.Settings.Default.OutputVTGInNMEA; }
        set
        {
            Properties.Settings.Default.OutputVTGInNMEA = value;
            this.OnPropertyChanged(nameof(OutputVTGInNMEA));
        }
    }

    /// <inheritdoc />
    public bool OutputRMCInNMEA
    {
        get { return Properties.Settings.Default.OutputRMCInNMEA; }
        set
        {
            Properties.Settings.Default.OutputRMCInNMEA = value;
            this.OnPropertyChanged(nameof(OutputRMCInNMEA));
        }
    }

    /// <inheritdoc />
    public AlmanacProvider AlmanacProvider
    {
        // The provider choice and the per-constellation almanac folders below are separate
        // settings. Changing the provider leaves the stored folder paths untouched.
        get { return (AlmanacProvider)Properties.Settings.Default.AlmanacProvider; }
        set
        {
            Properties.Settings.Default.AlmanacProvider = (int)value;
            this.OnPropertyChanged(nameof(AlmanacProvider));
        }
    }

    /// <inheritdoc />
    public string GpsAlmanacFolder
    {
        // A folder path returned exactly as stored, with no existence check. Each constellation
        // keeps its own folder setting.
        get { return Properties.Settings.Default.GpsAlmanacFolder; }
        set
        {
            Properties.Settings.Default.GpsAlmanacFolder = value;
            this.OnPropertyChanged(nameof(GpsAlmanacFolder));
        }
    }

    /// <inheritdoc />
    public string GlonassAlmanacFolder
    {
        get { return Properties.Settings.Default.GlonassAlmanacFolder; }
        set
        {
            Properties.Settings.Default.GlonassAlmanacFolder = value;
            this.OnPropertyChanged(nameof(GlonassAlmanacFolder));
        }
    }

    /// <inheritdoc />
    public string GalileoAlmanacFolder
    {
        get { return Properties.Settings.Default.GalileoAlmanacFolder; }
        set
        {
            Properties.Settings.Default.GalileoAlmanacFolder = value;
            this.OnPropertyChanged(nameof(GalileoAlmanacFolder));
        }
    }

    /// <inheritdoc />
    public string BeiDouAlmanacFolder
    {
        get { return Properties.Settings.Default.BeiDouAlmanacFolder; }
        set
        {
            Properties.Settings.Default.BeiDouAlmanacFolder = value;
            this.OnPropertyChanged(nameof(BeiDouAlmanacFolder));
        }
    }

    /// <inheritdoc />
    public string NavicAlmanacFolder
    {
        get { return Properties.Settings.Default.NavicAlmanacFolder; }
        set
        {
            Properties.Settings.Default.NavicAlmanacFolder = value;
            this.OnPropertyChanged(nameof(NavicAlmanacFolder));
        }
    }

    /// <inheritdoc />
    public string SbasAlmanacFolder
    {
        get { return Properties.Settings.Default.SbasAlmanacFolder; }
        set
        {
            Properties.Settings.Default.SbasAlmanacFolder = value;
            this.OnPropertyChanged(nameof(SbasAlmanacFolder));
        }
    }

    /// <inheritdoc />
    public SignalType GpsSignals
    {
        // The store holds a ulong that is cast back to SignalType. The setter converts the enum's
        // numeric value with a ulong cast, and a stored number that matches no declared member is
        // returned unchanged as a SignalType. Each constellation's signal selection is stored
        // separately.
        get { return (SignalType)Properties.Settings.Default.GpsSignals; }
        set
        {
            Properties.Settings.Default.GpsSignals = (ulong)value;
            this.OnPropertyChanged(nameof(GpsSignals));
        }
    }

    /// <inheritdoc />
    public SignalType GalileoSignals
    {
        get { return (SignalType)Properties.Settings.Default.GalileoSignals; }
        set
        {
            Properties.Settings.Default.GalileoSignals = (ulong)value;
            this.OnPropertyChanged(nameof(GalileoSignals));
        }
    }

    /// <inheritdoc />
    public SignalType GlonassSignals
    {
        get { return (SignalType)Properties.Settings.Default.GlonassSignals; }
        set
        {
            Properties.Settings.Default.GlonassSignals = (ulong)value;
            this.OnPropertyChanged(nameof(GlonassSignals));
        }
    }

    /// <inheritdoc />
    public SignalType BeiDouSignals
    {
        get { return (SignalType)Properties.Settings.Default.BeiDouSignals; }
        set
        {
            Properties.Settings.Default.BeiDouSignals = (ulong)value;
            this.OnPropertyChanged(nameof(BeiDouSignals));
        }
    }

    /// <inheritdoc />
    public SignalType NavicSignals
    {
        get { return (SignalType)Properties.Settings.Default.NavicSignals; }
        set
        {
            Properties.Settings.Default.NavicSignals = (ulong)value;
            this.OnPropertyChanged(nameof(NavicSignals));
        }
    }

    /// <inheritdoc />
    public SignalType SbasSignals
    {
        // SBAS signals, stored the same way as the other constellations.
        get { return (SignalType)Properties.Settings.Default.SbasSignals; }
        set
        {
            Properties.Settings.Default.SbasSignals = (ulong)value;
            this.OnPropertyChanged(nameof(SbasSignals));
        }
    }

    /// <inheritdoc />
    public bool AttenuationEnabled
    {
        get
        {
            // The global enable flag and the Attenuation value are separate settings. Turning the
            // flag off keeps the stored attenuation value for when it is turned back on.
            return Properties.Settings.Default.AttenuationEnabled;
        }
        set
        {
            Properties.Settings.Default.AttenuationEnabled = value;
            this.OnPropertyChanged(nameof(AttenuationEnabled));
        }
    }

    /// <inheritdoc />
    public double Attenuation
    {
        get
        {
            // A double with no range check, so a negative or very large value is stored as given.
            return Properties.Settings.Default.Attenuation;
        }
        set
        {
            Properties.Settings.Default.Attenuation = value;
            this.OnPropertyChanged(nameof(Attenuation));
        }
    }

    /// <inheritdoc />
    public bool GpsAttenuationsLinked
    {
        get
        {
            // One linked flag per constellation, each stored independently. This class only keeps
            // the flags and applies no attenuation values based on them.
            return Properties.Settings.Default.GpsAttenuationsLinked;
        }
        set
        {
            Properties.Settings.Default.GpsAttenuationsLinked = value;
            this.OnPropertyChanged(nameof(GpsAttenuationsLinked));
        }
    }

    /// <inheritdoc />
    public bool GalileoAttenuationsLinked
    {
        get
        {
            return Properties.Settings.Default.GalileoAttenuationsLinked;
        }
        set
        {
            Properties.Settings.Default.GalileoAttenuationsLinked = value;
            this.OnPropertyChanged(nameof(GalileoAttenuationsLinked));
        }
    }

    /// <inheritdoc />
    public bool GlonassAttenuationsLinked
    {
        get
        {
            return Properties.Settings.Default.GlonassAttenuationsLinked;
        }
        set
        {
            Properties.Settings.Default.GlonassAttenuationsLinked = value;
            this.OnPropertyChanged(nameof(GlonassAttenuationsLinked));
        }
    }

    /// <inheritdoc />
    public bool BeiDouAttenuationsLinked
    {
        get
        {
            return Properties.Settings.Default.BeiDouAttenuationsLinked;
        }
        set
        {
            Properties.Settings.Default.BeiDouAttenuationsLinked = value;
            this.OnPropertyChanged(nameof(BeiDouAttenuationsLinked));
        }
    }

    /// <inheritdoc />
    public bool NavicAttenuationsLinked
    {
        get
        {
            return Properties.Settings.Default.NavicAttenuationsLinked;
        }
        set
        {
            Properties.Settings.Default.NavicAttenuationsLinked = value;
            this.OnPropertyChanged(nameof(NavicAttenuationsLinked));
        }
    }

    /// <inheritdoc />
    public bool SbasAttenuationsLinked
    {
        get
        {
            return Properties.Settings.Default.SbasAttenuationsLinked;
        }
        set
        {
            Properties.Settings.Default.SbasAttenuationsLinked = value;
            this.OnPropertyChanged(nameof(SbasAttenuationsLinked));
        }
    }

    /// <inheritdoc />
    public string DefaultScenarioName
    {
        // Read-only and taken from the Resources class, not the settings store. It has no setter,
        // raises no notification and is unaffected by Save.
        get { return Melmevo.SatGen.Properties.Resources.UntitledScenarioName; }
    }

    /// <inheritdoc />
    public string DefaultScript
    {
        // Also read-only, supplied by the ScriptExamples resource. Every read returns whatever
        // that resource holds; nothing is cached here.
        get { return Melmevo.SatGen.Properties.ScriptExamples.New; }
    }

    #endregion

    #region Scenario Settings

    /// <inheritdoc />
    public TimeSpan StartDelay
    {
        get
        {
            // TimeSpan settings are stored as given. No check stops a negative delay, and
            // StartDelay and EndDelay are not compared with each other.
            return Properties.Settings.Default.StartDelay;
        }
        set
        {
            Properties.Settings.Default.StartDelay = value;
            this.OnPropertyChanged(nameof(StartDelay));
        }
    }

    /// <inheritdoc />
    public TimeSpan EndDelay
    {
        get
        {
            return Properties.Settings.Default.EndDelay;
        }
        set
        {
            Properties.Settings.Default.EndDelay = value;
            this.OnPropertyChanged(nameof(EndDelay));
        }
    }

    /// <inheritdoc />
    public GravitationalModel AltitudeDatum
    {
        // The property is named AltitudeDatum but its type is GravitationalModel. It is backed by
        // an int setting, like the other enums.
        get { return (GravitationalModel)Properties.Settings.Default.AltitudeDatum; }
        set
        {
            Properties.Settings.Default.AltitudeDatum = (int)value;
            this.OnPropertyChanged(nameof(AltitudeDatum));
        }
    }

    /// <inheritdoc />
    public bool UseElevation
    {
        get { return Properties.Settings.Default.UseElevation; }
        set
        {
            Properties.Settings.Default.UseElevation = value;
            this.OnPropertyChanged(nameof(UseElevation));
        }
    }

    /// <inheritdoc />
    public Quantization Quantization
    {
        // The cast is unchecked, like the other enum properties, so the stored int comes back even
        // if no Quantization member matches it.
        get { return (Quantization)Properties.Settings.Default.Quantization; }
        set
        {
            Properties.Settings.Default.Quantization = (int)value;
            this.OnPropertyChanged(nameof(Quantization));
        }
    }

    /// <inheritdoc />
    public double DefaultTargetSpeed
    {
        get
        {
            // A double stored as given. No unit conversion or lower bound is applied here.
            return Properties.Settings.Default.DefaultTargetSpeed;
        }
        set
        {
            Properties.Settings.Default.DefaultTargetSpeed = value;
            this.OnPropertyChanged(nameof(DefaultTargetSpeed));
        }
    }

    /// <inheritdoc />
    public Melmevo.SatGen.Core.Dynamics Dynamics
    {
        // The return type is fully qualified as Melmevo.SatGen.Core.Dynamics so the cast targets
        // that specific enum; the backing setting is an int.
        get { return (Melmevo.SatGen.Core.Dynamics)Properties.Settings.Default.Dynamics; }
        set
        {
            Properties.Settings.Default.Dynamics = (int)value;
            this.OnPropertyChanged(nameof(Dynamics));
        }
    }

    /// <inheritdoc />
    public double DefaultApexDistanceLimit
    {
        get
        {
            return Properties.Settings.Default.DefaultApexDistanceLimit;
        }
        set
        {
            Properties.Settings.Default.DefaultApexDistanceLimit = value;
            this.OnPropertyChanged(nameof(DefaultApexDistanceLimit));
        }
    }

    /// <inheritdoc />
    public DateTime DefaultScenarioSimulationTime
    {
        // The default start time and length are separate settings. Neither is adjusted to the
        // other or to the delays above.
        get { return Properties.Settings.Default.DefaultScenarioSimulationTime; }
        set
        {
            Properties.Settings.Default.DefaultScenarioSimulationTime = value;
            this.OnPropertyChanged(nameof(DefaultScenarioSimulationTime));
        }
    }

    /// <inheritdoc />
    public TimeSpan DefaultScenarioSimulationLength
    {
        get { return Properties.Settings.Default.DefaultScenarioSimulationLength; }
        set
        {
            Properties.Settings.Default.DefaultScenarioSimulationLength = value;
            this.OnPropertyChanged(nameof(DefaultScenarioSimulationLength));
        }
    }

    #endregion

    #region Atmospheric Model Settings

    /// <inheritdoc />
    public AtmosphericModel IonosphericModel
    {
        // Both atmospheric settings use the same AtmosphericModel enum but separate int settings,
        // so the ionospheric and tropospheric choices can differ.
        get { return (AtmosphericModel)Properties.Settings.Default.IonosphericModel; }
        set
        {
            Properties.Settings.Default.IonosphericModel = (int)value;
            this.OnPropertyChanged(nameof(IonosphericModel));
        }
    }

    /// <inheritdoc />
    public AtmosphericModel TroposphericModel
    {
        get { return (AtmosphericModel)Properties.Settings.Default.TroposphericModel; }
        set
        {
            Properties.Settings.Default.TroposphericModel = (int)value;
            this.OnPropertyChanged(nameof(TroposphericModel));
        }
    }

    /// <inheritdoc />
    public List<LeapSecond> CustomLeapSeconds
    {
        get
        {
            // Each read converts the stored setting through
            // LeapSecondsHelper.LoadCustomLeapSeconds. Repeated reads therefore repeat the
            // conversion and depend on what that helper returns for the stored value.
            return LeapSecondsHelper.LoadCustomLeapSeconds(Properties.Settings.Default.CustomLeapSeconds);
        }
        set
        {
            // The list is converted with SaveCustomLeapSeconds before storing, then a notification
            // fires. Changes reach the store by assigning a list back through this setter.
            Properties.Settings.Default.CustomLeapSeconds = LeapSecondsHelper.SaveCustomLeapSeconds(value);
            this.OnPropertyChanged(nameof(CustomLeapSeconds));
        }
    }

    #endregion

    #region Map Settings

    /// <inheritdoc />
    public Geodetic DefaultMapPosition
    {
        get
        {
            // A new Geodetic is built from two stored doubles on each read, so editing the
            // returned object does not change the stored coordinates.
            return new Geodetic(Properties.Settings.Default.DefaultMapLatitude, Properties.Settings.Default.DefaultMapLongitude);
        }
        set
        {
            // Latitude and longitude are written as two separate settings before a single
            // notification. Any other data the assigned Geodetic carries is not stored.
            Properties.Settings.Default.DefaultMapLatitude = value.Latitude;
            Properties.Settings.Default.DefaultMapLongitude = value.Longitude;
            this.OnPropertyChanged(nameof(DefaultMapPosition));
        }
    }

    /// <inheritdoc />
    public int DefaultMapZoom
    {
        get
        {
            return Properties.Settings.Default.DefaultMapZoom;
        }
        set
        {
            Properties.Settings.Default.DefaultMapZoom = value;
            this.OnPropertyChanged(nameof(DefaultMapZoom));
        }
    }

    /// <inheritdoc />
    public MapProvider DefaultMapProvider
    {
        get
        {
            // The constructor replaces a stored MapQwest value with Bing, so after construction
            // this getter does not return MapQwest unless a caller sets it again.
            return (MapProvider)Properties.Settings.Default.DefaultMapProvider;
        }
        set
        {
            Properties.Settings.Default.DefaultMapProvider = (int)value;
            this.OnPropertyChanged(nameof(DefaultMapProvider));
        }
    }

    #endregion

    #region Scripting Settings

    /// <inheritdoc />
    public RouteDefinition RouteDefinitionMode
    {
        get
        {
            return (RouteDefinition)Properties.Settings.Default.RouteDefinitionMode;
        }
        set
        {
            // Unlike most setters in this class, an equal value returns early with no write and no
            // notification. The check compares against the stored int cast to the enum.
            if (value == (RouteDefinition)Properties.Settings.Default.RouteDefinitionMode)
            {
                return;
            }
            Properties.Settings.Default.RouteDefinitionMode = (int)value;
            this.OnPropertyChanged(nameof(RouteDefinitionMode));
        }
    }

    /// <inheritdoc />
    public int RouteDefinitionPerformanceLimit
    {
        get
        {
            return Properties.Settings.Default.RouteDefinitionPerformanceLimit;
        }
        set
        {
            // Same early return for an unchanged int, so reassigning the current limit raises no
            // notification.
            if (value == Properties.Settings.Default.RouteDefinitionPerformanceLimit)
            {
                return;
            }
            Properties.Settings.Default.RouteDefinitionPerformanceLimit = value;
            this.OnPropertyChanged(nameof(RouteDefinitionPerformanceLimit));
        }
    }

    /// <inheritdoc />
    public Geodetic ScriptStartPosition
    {
        get
        {
            // Built fresh from two stored doubles on every read, like DefaultMapPosition but from
            // separate settings.
            return new Geodetic(Properties.Settings.Default.ScriptStartPositionLat, Properties.Settings.Default.ScriptStartPositionLong);
        }
        set
        {
            // Each read of ScriptStartPosition builds a new Geodetic from the store, and the
            // doubles are compared exactly. For example, with 51.5/-0.1 stored, assigning
            // 51.5/-0.1 returns without notification, while 51.5/-0.1000001 writes both values and
            // notifies.
            if (ScriptStartPosition.Latitude == value.Latitude
                && ScriptStartPosition.Longitude == value.Longitude)
            {
                return;
            }
            // Both coordinates are written before the single notification, so a listener never
            // sees only one of them updated.
            Properties.Settings.Default.ScriptStartPositionLat = value.Latitude;
            Properties.Settings.Default.ScriptStartPositionLong = value.Longitude;
            this.OnPropertyChanged(nameof(ScriptStartPosition));
        }
    }

    #endregion

    #region Orbit Sim Settings




    /// <inheritdoc />
    public bool OrbitalTrajectoryAdvancedMode
    {
        get
        {
            // A plain bool flag. This class does not change the unit flags below when it switches.
            return Properties.Settings.Default.OrbitalTrajectoryAdvancedMode;
        }
        set
        {
            Properties.Settings.Default.OrbitalTrajectoryAdvancedMode = value;
            this.OnPropertyChanged(nameof(OrbitalTrajectoryAdvancedMode));
        }
    }

    /// <inheritdoc />
    public bool OrbitalTrajectoryInclinationIsDegrees
    {
        get
        {
            // Each orbital element has its own degrees flag. Only the flag is stored; no stored
            // angle is converted when it changes.
            return Properties.Settings.Default.OrbitalTrajectoryInclinationIsDegrees;
        }
        set
        {
            Properties.Settings.Default.OrbitalTrajectoryInclinationIsDegrees = value;
            this.OnPropertyChanged(nameof(OrbitalTrajectoryInclinationIsDegrees));
        }
    }

    /// <inheritdoc />
    public bool OrbitalTrajectoryLongitudeOfAscendingNodeIsDegrees
    {
        get
        {
            return Properties.Settings.Default.OrbitalTrajectoryLongitudeOfAscendingNodeIsDegrees;
        }
        set
        {
            Properties.Settings.Default.OrbitalTrajectoryLongitudeOfAscendingNodeIsDegrees = value;
            this.OnPropertyChanged(nameof(OrbitalTrajectoryLongitudeOfAscendingNodeIsDegrees));
        }
    }

    /// <inheritdoc />
    public bool OrbitalTrajectoryArgumentOfPerigeeIsDegrees
    {
        get
        {
            return Properties.Settings.Default.OrbitalTrajectoryArgumentOfPerigeeIsDegrees;
        }
        set
        {
            Properties.Settings.Default.OrbitalTrajectoryArgumentOfPerigeeIsDegrees = value;
            this.OnPropertyChanged(nameof(OrbitalTrajectoryArgumentOfPerigeeIsDegrees));
        }
    }

    /// <inheritdoc />
    public bool OrbitalTrajectoryMeanAnomalyIsDegrees
    {
        get
        {
            return Properties.Settings.Default.OrbitalTrajectoryMeanAnomalyIsDegrees;
        }
        set
        {
            Properties.Settings.Default.OrbitalTrajectoryMeanAnomalyIsDegrees = value;
            this.OnPropertyChanged(nameof(OrbitalTrajectoryMeanAnomalyIsDegrees));
        }
    }

    #endregion

    #endregion

    #region Methods

    /// <inheritdoc />
    public void Save()
    {
        try
        {
            // Persists every value the setters have written to the in-memory store. The two serial
            // caches are fields, not settings, so they are not included.
            Properties.Settings.Default.Save();
        }
        catch (Exception e)
        {
            // Any exception is logged and swallowed, so callers get no indication that persisting
            // failed. The in-memory values stay as they were, and a later Save call attempts the
            // write again.
            RLLogger.GetLogger().LogException(e);
        }
    }
    #endregion
}
