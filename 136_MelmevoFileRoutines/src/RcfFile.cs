/*
 * Reads a settings text file for one unit type into an RcfLoaded result that holds only the
 * sections the caller asked for and the file actually contains. LoadRcfFile opens the file with a
 * single TextReader that is consumed in order. CheckFileIsValid reads through the header, version
 * and unit-description lines, then CheckAvailableSections buffers every remaining line and records
 * which section prefixes appear. Each buffered line is offered to every section parser whose bit
 * is both required and available; each parser matches a prefix with CheckForString, splits the
 * brace-enclosed body into tokens and writes results into ref locals owned by LoadRcfFile.
 * Afterwards one settings object is built per loaded section, the thread culture is restored, and
 * LoadAsync runs the same path on a thread-pool task.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Melmevo.Core;
using Melmevo.Utilities;

namespace Melmevo.FileRoutines
    {
    public partial class RcfFile
        {
        /// <summary>
        /// Bit flags with one distinct bit per section, so a set of sections fits in one value. The
        /// loader uses it for what the caller requires, what the file contains and what was
        /// actually parsed. None is zero and never changes a mask when ORed in.
        /// </summary>
        [Flags]
        public enum FileSection
            {
            None                = 0b00000000,
            Can                 = 0b00000001,
            Logging             = 0b00000010,
            Gps                 = 0b00000100,
            InternalAD          = 0b00001000,
            InternalVci         = 0b00010000,
            Adas                = 0b00100000,
            InternalSlipAngle   = 0b01000000,
            OutputConfigure     = 0b10000000,
            Mfd                 = 0b100000000,
            Robot               = 0b1000000000,
            }

        /// <summary>
        /// Outcome of a load; each named member carries a localizable description key. OK is a
        /// second name for Success with the same underlying value, so a comparison against either
        /// matches the same result.
        /// </summary>
        public enum FileStatus
            {
            [LocalizableDescription("FileStatus_IncorrectUnitType", typeof(Resources))]
            IncorrectUnitType,
            [LocalizableDescription("FileStatus_UnknownError", typeof(Resources))]
            UnknownError,
            [LocalizableDescription("FileStatus_Success", typeof(Resources))]
            Success,
            [LocalizableDescription("FileStatus_Cancelled", typeof(Resources))]
            Cancelled,
            [LocalizableDescription("FileStatus_InvalidFileType", typeof(Resources))]
            InvalidFileType,
            [LocalizableDescription("FileStatus_FileVersionNotSupported", typeof(Resources))]
            FileVersionNotSupported,
            [LocalizableDescription("FileStatus_SectionsSavedNotFound", typeof(Resources))]
            SectionsSavedNotFound,
            [LocalizableDescription("FileStatus_VBoxSettingsNotFound", typeof(Resources))]
            VBoxSettingsNotFound,
            [LocalizableDescription("FileStatus_VBoxOptionsSectionNotFound", typeof(Resources))]
            VBoxOptionsSectionNotFound,
            [LocalizableDescription("FileStatus_FileNotForThisUnit", typeof(Resources))]
            FileNotForThisUnit,
            OK = Success,
            }

        public partial class RcfLoaded
            {
            /// <summary>
            /// The three readonly fields are fixed by the constructor. Every settings property
            /// below keeps its default unless LoadRcfFile assigns it, which happens only for
            /// sections whose bit is in SectionsLoaded, or, for module, dump and wheel-speed data,
            /// under their own conditions. The internal setters let only this assembly fill them.
            /// </summary>
            public readonly FileSection SectionsLoaded;
            public readonly FileStatus Status;
            /// <summary>
            /// Null when the unit type was rejected or the file did not exist, and in the failure
            /// result built by LoadAsync.
            /// </summary>
            public readonly FileInfo TheFile;

            /// <summary>
            /// Built whenever the Adas bit is set, even if only an adasv2 - { line set it; in that
            /// case the adas - { values keep their starting defaults of mode 1 and zeros.
            /// </summary>
            public RcfAdasSettings AdasSettings
                {
                get;
                internal set;
                }

            /// <summary>
            /// Assigned only when the Adas bit is set and the parsed adasv2 settings have a
            /// non-null Mode, which an accepted adasv2 - { line provides.
            /// </summary>
            public RcfAdasV2Settings AdasV2Settings
                {
                get;
                internal set;
                }

            /// <summary>
            /// Rebuilt from the modules of an adas modules info line; left unset when that line was
            /// absent or yielded no modules.
            /// </summary>
            public List<RcfModule> AdasModules
            {
                get;
                internal set;
            }

            public byte ModuleCount
                {
                get;
                internal set;
                }

            /// <summary>
            /// Assigned only together with LogTelemMemoryDump, and only when that list is non-empty
            /// and this dump has a nonzero address.
            /// </summary>
            public RcfMemoryDump ExternalModulesMemoryDump
                {
                get;
                internal set;
                }

            public List<RcfMemoryDump> LogTelemMemoryDump
            {
                get;
                internal set;
            }

            /// <summary>
            /// Modules from external module, CanHubv2 or API Modules lines. Left null when a module
            /// error was flagged and the memory-dump condition for LogTelemMemoryDump did not hold.
            /// </summary>
            public List<RcfExternalModule> ExternalModules
                {
                get;
                internal set;
                }

            public RcfCanSettings CanSettings
                {
                get;
                internal set;
                }

            public RcfGpsSettings GpsSettings
                {
                get;
                internal set;
                }

            public RcfAtoDSettings InternalAtoDSettings
                {
                get;
                internal set;
                }

            /// <summary>
            /// Internal VCI modules from internal vci, additional internal vci, can02_01 and
            /// can02_02 lines, in file order; the plain internal vci line gives serial number 0.
            /// </summary>
            public List<RcfExternalModule> InternalVciSettings
                {
                get;
                internal set;
                }

            public RcfLoggingSettings LoggingSettings
                {
                get;
                internal set;
                }

            public RcfSlipAngleSettings SlipAngleSettings
                {
                get;
                internal set;
                }

            public RcfOutputConfigureSettings OutputConfigureSettings
                {
                get;
                internal set;
                }

            public RcfOutputConfigureLevelSettings OutputConfigureLevelSettings
                {
                get;
                internal set;
                }

            /// <summary>
            /// Eight raw lines in fixed order: configver, eeprom, display, config, target,
            /// accel/decel, splits and preset. A slot is null when its line was not found.
            /// </summary>
            public List<string> MfdStrings
                {
                get;
                internal set;
                }

            /// <summary>
            /// Text between the first opening brace and the trailing closing braces of the robot -
            /// { line.
            /// </summary>
            public string RobotSettings
                {
                get;
                internal set;
                }

            /// <summary>
            /// One memory dump per group of the Wheel Speed Inputs line; parsed regardless of which
            /// sections were required.
            /// </summary>
            public List<RcfMemoryDump> WheelSpeedInputs
                {
                get;
                internal set;
                }

            public RcfLoaded(FileInfo theFile, FileStatus status, FileSection loadedSections)
                {
                TheFile = theFile;
                Status = status;
                SectionsLoaded = loadedSections;
                }
            }

        /// <summary>
        /// ORs every declared FileSection value together. With the ten flag bits from 0b1 to
        /// 0b1000000000 plus None, the result is 0b1111111111, which is 1023. It is computed on
        /// every access, so a new enum member is included without changing this getter.
        /// </summary>
        public static FileSection AllSections
            {
            get
                {
                FileSection allSections = FileSection.None;

                foreach (FileSection section in Enum.GetValues(typeof(FileSection)).Cast<FileSection>())
                    {
                    allSections |= section;
                    }

                return allSections;
                }
            }

        /// <summary>
        /// Lowest header version CheckFileIsValid accepts; together with VBoxSettingsVersion it
        /// forms the inclusive range 8 to 9.
        /// </summary>
        public static int MinimumVBoxSettingsVersion => 8;

        /// <summary>
        /// Highest accepted version. Version 9 is also where module lines gain a fifth
        /// send-over-CAN field in LoadAdas and LoadSlipAngle.
        /// </summary>
        public static int VBoxSettingsVersion => 9;

        public RcfFile()
            {
            }

        /// <summary>
        /// Loads on the calling thread and returns the result directly; no completion callback is
        /// passed.
        /// </summary>
        public static RcfLoaded Load(short unitType, byte subType, string fileName, FileSection requiredSettings)
            {
            return LoadRcfFile(unitType, subType, fileName, requiredSettings, null);
            }

        /// <summary>
        /// Runs the load on a thread-pool task. The result only reaches the caller through
        /// loadComplete, which runs on that worker thread. If the load throws, loadComplete
        /// receives a result with status UnknownError and no sections loaded.
        /// </summary>
        public static void LoadAsync(short unitType, byte subType, string fileName, FileSection requiredSettings, Action<RcfLoaded> loadComplete)
            {
            // The task is started but not returned, so callers cannot await or observe it except
            // through loadComplete.
            Task.Factory.StartNew(() =>
                {
                RcfLoaded result;
                // LoadRcfFile switches the thread culture to en-GB and restores it only at its
                // normal end, so this captured value is what puts the pool thread's culture back
                // after a throw.
                var culture = Thread.CurrentThread.CurrentCulture;
                try
                    {
                    result = LoadRcfFile(unitType, subType, fileName, requiredSettings, null);
                    }
                catch (Exception)
                    {
                    Thread.CurrentThread.CurrentCulture = culture;
                    result = new RcfLoaded(null, FileStatus.UnknownError, FileSection.None);
                    }
                loadComplete?.Invoke(result);
                });
            }

        /// <summary>
        /// Reads every remaining line into a list and, for each line, sets the bit of any section
        /// whose prefix it starts with, ignoring case. It must run after CheckFileIsValid on the
        /// same reader, so lines already consumed by the validity check are neither buffered nor
        /// parsed.
        /// </summary>
        static List<string> CheckAvailableSections(TextReader reader, out FileSection availableSettings)
            {
            availableSettings = FileSection.None;
            List<string> lines = new List<string>();
            string readerLIne;

            while ((readerLIne = reader.ReadLine()) != null)
                {
                lines.Add(readerLIne);

                // The prefix tests are independent ifs, so one line can set several bits: a
                // can02_01 line sets both Can and InternalVci, and an adasv2 line sets Adas
                // because it also starts with adas.
                if (readerLIne.StartsWith("can", StringComparison.OrdinalIgnoreCase))
                    {
                    availableSettings |= FileSection.Can;
                    }
                if (readerLIne.StartsWith("logging", StringComparison.OrdinalIgnoreCase))
                    {
                    availableSettings |= FileSection.Logging;
                    }
                if (readerLIne.StartsWith("gps", StringComparison.OrdinalIgnoreCase))
                    {
                    availableSettings |= FileSection.Gps;
                    }
                // elm and time offset lines are parsed by LoadGps, so they mark the Gps section as
                // present.
                if (readerLIne.StartsWith("elm", StringComparison.OrdinalIgnoreCase))
                    {
                    availableSettings |= FileSection.Gps;
                    }
                if (readerLIne.StartsWith("time offset", StringComparison.OrdinalIgnoreCase))
                    {
                    availableSettings |= FileSection.Gps;
                    }
                if (readerLIne.StartsWith("internal ad", StringComparison.OrdinalIgnoreCase))
                    {
                    availableSettings |= FileSection.InternalAD;
                    }
                if (readerLIne.StartsWith("internal vci", StringComparison.OrdinalIgnoreCase) ||
                    readerLIne.StartsWith("can02_01", StringComparison.OrdinalIgnoreCase) || readerLIne.StartsWith("can02_02", StringComparison.OrdinalIgnoreCase))
                    {
                    availableSettings |= FileSection.InternalVci;
                    }
                if (readerLIne.StartsWith("adas", StringComparison.OrdinalIgnoreCase))
                    {
                    availableSettings |= FileSection.Adas;
                    }
                if (readerLIne.StartsWith("slip", StringComparison.OrdinalIgnoreCase))
                    {
                    availableSettings |= FileSection.InternalSlipAngle;
                    }
                // Covers both op config and op config level settings lines.
                if (readerLIne.StartsWith("op config", StringComparison.OrdinalIgnoreCase))
                    {
                    availableSettings |= FileSection.OutputConfigure;
                    }
                // Only the configver line flags Mfd; the eeprom, display and other MFD lines are
                // parsed only once this bit is present.
                if (readerLIne.StartsWith("mfd configver", StringComparison.OrdinalIgnoreCase))
                    {
                    availableSettings |= FileSection.Mfd;
                    }
                if (readerLIne.StartsWith("robot", StringComparison.OrdinalIgnoreCase))
                    {
                    availableSettings |= FileSection.Robot;
                    }
                }

            return lines;
            }

        /// <summary>
        /// Moves the reader forward through the header to decide whether the file suits this unit,
        /// stopping as soon as it has seen enough and leaving the reader positioned for
        /// CheckAvailableSections. status is only ever set to InvalidFileType or
        /// FileVersionNotSupported here; the caller sets Success when true is returned.
        /// </summary>
        static bool CheckFileIsValid(TextReader reader, short unitType, byte subType, ref FileStatus status, out int fileVersion)
            {
            // Same unit and sub type test that LoadRcfFile uses to choose the API module parser.
            bool isAdas = unitType == 60 && subType > 96;
            bool fileIsValid = false;
            fileVersion = -1;

            // Remains the result when no rcf header line with at least five dot-separated parts is
            // found.
            status = FileStatus.InvalidFileType;
            string readerLIne;
            bool canSearch = false;

            while ((readerLIne = reader.ReadLine()) != null)
                {
                // Case-sensitive, unlike the section prefixes. After removing the rcf prefix and
                // its space, the rest is split on dots and the fifth part is the version: a header
                // such as rcf a.b.c.d.9 gives version 9, which is inside the accepted range and
                // starts the section search.
                if (readerLIne.StartsWith("rcf "))
                    {
                    readerLIne = readerLIne.Remove(0, 4);

                    string[] words = readerLIne.FastSplit('.', StringSplitOptions.None);

                    if (words.Length >= 5)
                        {
                        // From here a recognised header with an unusable version reports
                        // FileVersionNotSupported rather than InvalidFileType; the loop keeps
                        // reading, so a later header line can still be accepted.
                        status = FileStatus.FileVersionNotSupported;

                        if (int.TryParse(words[4], out fileVersion))
                            {
                            if (fileVersion >= MinimumVBoxSettingsVersion && fileVersion <= VBoxSettingsVersion)
                                {
                                canSearch = true;
                                break;
                                }
                            }
                        }
                    }
                }
            if (canSearch)
                {
                // Search for Sections Saved
                canSearch = false;
                // Skips forward to the exact [Sections Saved] line; different casing or extra text
                // does not match.
                while (null != (readerLIne = reader.ReadLine()))
                    {
                    if (string.Equals(readerLIne, "[Sections Saved]"))
                        {
                        canSearch = true;
                        break;
                        }
                    }

                if (canSearch)
                    {
                    // Inside [Sections Saved], the first of VBOX Settings, ADAS Settings or an
                    // empty line ends the scan; other lines are skipped.
                    while (null != (readerLIne = reader.ReadLine()))
                        {
                        if (string.Equals(readerLIne, "VBOX Settings"))
                            {
                            // VBOX Settings only counts for a nonzero unit type. The reader moves
                            // to the next line starting with [, which must be [VBOX Options]
                            // followed directly by a VBOX - { description line.
                            if (unitType != 0)
                                {
                                while (null != (readerLIne = reader.ReadLine()))
                                    {
                                    if (readerLIne.StartsWith("["))
                                        {
                                        if (string.Equals(readerLIne, "[VBOX Options]"))
                                            {
                                            readerLIne = reader.ReadLine();
                                            if (readerLIne.StartsWith("VBOX - {"))
                                                {
                                                // Keeps the text after the first {. For unit type 60
                                                // it must begin with VBox3iv3 when the sub type is
                                                // above 96 and with VB3 otherwise; any other unit
                                                // type leaves the file invalid.
                                                string str = readerLIne.Remove(0, readerLIne.IndexOf("{") + 1);

                                                switch (unitType)
                                                    {
                                                    case 60:
                                                        fileIsValid = isAdas ? str.StartsWith("VBox3iv3") : str.StartsWith("VB3");
                                                        break;
                                                    }
                                                }
                                            }
                                        // The first bracketed line ends the search whether or not
                                        // it was [VBOX Options].
                                        break;
                                        }
                                    }
                                }
                                break;
                            }
                        else if (string.Equals(readerLIne, "ADAS Settings"))
                            {
                            // ADAS Settings only counts for unit type 0, and the file is valid
                            // when the next bracketed line is exactly [ADAS Options].
                            if (unitType == 0)
                                {
                                while (null != (readerLIne = reader.ReadLine()))
                                    {
                                    if (readerLIne.StartsWith("["))
                                        {
                                        if (string.Equals(readerLIne, "[ADAS Options]"))
                                            {
                                            fileIsValid = true;
                                            }
                                        break;
                                        }
                                    }
                                }
                            break;
                            }
                        else if (string.IsNullOrEmpty(readerLIne))
                            {
                            // An empty line inside [Sections Saved] before either settings line
                            // leaves the file invalid.
                            break;
                            }
                        }
                    }
                }
            return fileIsValid;
            }

        /// <summary>
        /// Tests whether line starts with requiredString, ignoring case, and if so splits the rest
        /// into tokens. On no match, strings keeps whatever it held before and false is returned.
        /// </summary>
        static bool CheckForString(string requiredString, string line, ref string[] strings)
            {
            bool success = false;

            if (line.StartsWith(requiredString, StringComparison.OrdinalIgnoreCase))
                {
                line = line.Substring(requiredString.Length, line.Length - requiredString.Length - 1);
                // Empty entries are removed, so runs of spaces never produce empty tokens; names
                // containing spaces are split across tokens and rejoined by ReadString.
                strings = line.FastSplit(' ', StringSplitOptions.RemoveEmptyEntries);
                success = true;
                }

            return success;
            }

        /// <summary>
        /// Load the RCF file with given parameters.
        /// </summary>
        /// <param name="unitType">Unit Type to load.</param>
        /// <param name="subType">Sub type to load</param>
        /// <param name="fileName">Full path to the file.</param>
        /// <param name="loadComplete">The action to perform when complete.</param>
        static RcfLoaded LoadRcfFile(short unitType, byte subType, string fileName, FileSection requiredSettings, Action<RcfLoaded> loadComplete)
            {
            // Every parsed value lives in these locals and is passed by ref to the line parsers. A
            // parser may overwrite a value each time a matching line appears, and the last write
            // wins. The objects in RcfLoaded are built from these locals only after all lines have
            // been read.
            FileInfo fileInfo = null;
            FileStatus status = FileStatus.IncorrectUnitType;
            byte baudRate = 0;
            byte dgpsMode = 0;
            int rs232BaudRate = 0;
            int elevationMask = 0;
            // Default ADAS mode, kept when no adas - { line supplies one; AdasSettings can still
            // be built when only an adasv2 line set the Adas bit.
            int mode = 1;
            ushort elevationMaskV2 = 0;
            bool robotBlend = false;
            byte multiTarget = 0;
            float smoothingDistance = 0.0f;
            float smoothingSpeedThreshold = 0.0f;
            List<RcfChannelSettings> adChannelConfig = null;
            bool isHighSpeedLogging = false;
            List<CanTxIdentifier> canTxIds = null;
            List<CanPassThroughChannel> canPassThrough = null;
            List<CanTxIdentifier> adasCanTxID = null;
            RcfImuLeverArmSettings imuLeverArm = new RcfImuLeverArmSettings(false, 0, 0, 0);
            RcfRoofMountSettings roofMountIMU = new RcfRoofMountSettings();
            RcfKalmanFilterSettings kalmanFilter = new RcfKalmanFilterSettings();
            List<RcfExternalModule> internalVciSettings = new List<RcfExternalModule>();
            RcfOutputConfigureSettings outputSettings = new RcfOutputConfigureSettings();
            RcfOutputConfigureLevelSettings levelSettings = new RcfOutputConfigureLevelSettings();
            List<RcfModule> modules = null;
            RcfLoggingSettings logAndTelem = new RcfLoggingSettings();
            RcfModule slipModule = new RcfModule();
            RcfSlipOffsets slipOffsets = new RcfSlipOffsets();
            List<RcfExternalModule> externalModules = new List<RcfExternalModule>();
            bool externalModuleError = false;
            RcfMemoryDump externalModulesMemoryDump = new RcfMemoryDump();
            List<RcfMemoryDump> logTelemMemoryDump = new List<RcfMemoryDump>();
            List<RcfMemoryDump> wheelSpeedInputs = null;
            byte canBtr0 = 0;
            byte canBtr1 = 0;
            int canBusConfiguration = 0;
            int closedCanBus = 0;
            int termination = 0;
            bool isCanDelayEnabled = false;
            int canUpdateRate = 0;
            string mfdConfigVer = null;
            string mfdEeprom = null;
            string mfdDisplay = null;
            string mfdConfig = null;
            string mfdTarget = null;
            string mfdAccelDecel = null;
            string mfdSpits = null;
            string mfdPreSet = null;
            string robotSettings = null;
            bool slipOn = false;
            FileSection sectionsLoaded = FileSection.None;
            int fileVersion = 0;
            RcfAdasV2Settings adasV2 = default;
            float? testDirectionHeadingReference = null;

            // The number parsing below uses the thread culture, so it is pinned to en-GB, where
            // the decimal separator is a dot, and restored before returning.
            var currentCulture = new CultureInfo(Thread.CurrentThread.CurrentCulture.Name);
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");

            // Only unit type 60, or unit type 0 with sub type 0, is handled; anything else returns
            // IncorrectUnitType without touching the file.
            if (unitType == 60 ||
                ((unitType == 0) && (subType == 0)))
                {
                status = FileStatus.InvalidFileType;

                if (File.Exists(fileName))
                    {
                    fileInfo = new FileInfo(fileName);

                    // FileShare.Read lets other readers keep the file open while it is parsed. The
                    // text is decoded with the Windows-1252 code page.
                    using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                        using (TextReader reader = new StreamReader(fileStream, Encoding.GetEncoding(1252)))
                            {
                            // The validity check and the section scan share this reader, so the
                            // scan sees only the lines after the point where the check stopped.
                            if (CheckFileIsValid(reader, unitType, subType, ref status, out fileVersion))
                                {
                                status = FileStatus.Success;
                                var sections = CheckAvailableSections(reader, out var availableSettings);

                                // A section bit is set as soon as one of its lines parses, and a
                                // later failing line does not clear it.
                                foreach (var line in sections)
                                    {
                                    if (SettingRequired(requiredSettings, availableSettings, FileSection.Gps))
                                        {
                                        if (LoadGps(line, ref dgpsMode, ref baudRate, ref rs232BaudRate, ref elevationMaskV2,
                                                    ref elevationMask, ref robotBlend,
                                                    ref imuLeverArm, ref roofMountIMU, ref kalmanFilter))
                                            {
                                            sectionsLoaded |= FileSection.Gps;
                                            }
                                        }

                                    // Both ADAS parsers run on every line and either can set the
                                    // Adas bit: LoadAdas for adas - { and ADAS CAN or module
                                    // lines, LoadAdasV2 for the adasv2 - { main line.
                                    if (SettingRequired(requiredSettings, availableSettings, FileSection.Adas))
                                        {
                                        if (LoadAdas(line, fileVersion, ref mode, ref multiTarget, ref smoothingDistance, ref smoothingSpeedThreshold, ref adasCanTxID, ref modules))
                                            {
                                            sectionsLoaded |= FileSection.Adas;
                                            }
                                        }

                                    if (SettingRequired(requiredSettings, availableSettings, FileSection.Adas))
                                        {
                                        if (LoadAdasV2(line, fileVersion, ref adasV2, ref testDirectionHeadingReference))
                                            {
                                            sectionsLoaded |= FileSection.Adas;
                                            }
                                        }

                                    if (SettingRequired(requiredSettings, availableSettings, FileSection.Can))
                                        {
                                        if (LoadCan(line, ref canBtr0, ref canBtr1, ref canBusConfiguration, ref closedCanBus,
                                                    ref canTxIds, ref termination, ref canPassThrough, ref isCanDelayEnabled, ref canUpdateRate))
                                            {
                                            sectionsLoaded |= FileSection.Can;
                                            }
                                        }

                                    if (SettingRequired(requiredSettings, availableSettings, FileSection.InternalAD))
                                        {
                                        if (LoadInternalAtoD(line, fileVersion, ref adChannelConfig, ref isHighSpeedLogging))
                                            {
                                            sectionsLoaded |= FileSection.InternalAD;
                                            }
                                        }

                                    if (SettingRequired(requiredSettings, availableSettings, FileSection.InternalVci))
                                        {
                                        if (LoadInternalVci(line, fileVersion, ref internalVciSettings))
                                            {
                                            sectionsLoaded |= FileSection.InternalVci;
                                            }
                                        }

                                    if (SettingRequired(requiredSettings, availableSettings, FileSection.OutputConfigure))
                                        {
                                        if (LoadOutputConfigure(line, ref outputSettings, ref levelSettings))
                                            {
                                            sectionsLoaded |= FileSection.OutputConfigure;
                                            }
                                        }

                                    if (SettingRequired(requiredSettings, availableSettings, FileSection.Logging))
                                        {
                                        if (LoadLogging(line, ref logAndTelem))
                                            {
                                            sectionsLoaded |= FileSection.Logging;
                                            }
                                        }

                                    if (SettingRequired(requiredSettings, availableSettings, FileSection.InternalSlipAngle))
                                        {
                                        if (LoadSlipAngle(line, fileVersion, ref slipOn, ref slipModule, ref slipOffsets))
                                            {
                                            sectionsLoaded |= FileSection.InternalSlipAngle;
                                            }
                                        }

                                    if (SettingRequired(requiredSettings, availableSettings, FileSection.Mfd))
                                        {
                                        if (LoadMfd(line, ref mfdConfigVer, ref mfdEeprom, ref mfdDisplay, ref mfdConfig, ref mfdTarget, ref mfdAccelDecel, ref mfdSpits, ref mfdPreSet))
                                            {
                                            sectionsLoaded |= FileSection.Mfd;
                                            }
                                        }

                                    if (SettingRequired(requiredSettings, availableSettings, FileSection.Robot))
                                        {
                                        if (LoadRobot(line, ref robotSettings))
                                            {
                                            sectionsLoaded |= FileSection.Robot;
                                            }
                                        }

                                    // Module, dump and wheel-speed parsing ignores
                                    // requiredSettings and availableSettings and runs for every
                                    // buffered line. Unit 60 with a sub type above 96 reads API
                                    // Modules and CanHubv2 lines; all other units read external
                                    // module, log and telemetry, and module configuration lines
                                    // directly.
                                    if (unitType == 60 && subType > 96)
                                        {
                                        LoadApiModules(line, fileVersion, ref externalModules, ref externalModuleError, ref logTelemMemoryDump, ref externalModulesMemoryDump);
                                        }
                                    else
                                        {
                                        LoadExternalModules(line, fileVersion, ref externalModules, ref logTelemMemoryDump, ref externalModulesMemoryDump, ref externalModuleError);
                                        }

                                    LoadWheelSpeedInputs(line, ref wheelSpeedInputs);
                                    }
                                }
                            }
                    }
                else
                    {
                    // A missing file is reported as Cancelled rather than as an error.
                    status = FileStatus.Cancelled;
                    }
                }
            else
                {
                status = FileStatus.IncorrectUnitType;
                }

            // The result is built even on failure. With no sections loaded, ExternalModules is
            // still set to an empty list below, because no module error was flagged.
            RcfLoaded rcfLoaded = new RcfLoaded(fileInfo, status, sectionsLoaded);

            if ((sectionsLoaded & FileSection.Can) == FileSection.Can)
                {
                // Convert.ToByte throws OverflowException if the bus configuration or termination
                // is above 255; a termination value from LoadCan is at most 3. canTxIds and
                // canPassThrough stay null when their lines were absent.
                rcfLoaded.CanSettings = new RcfCanSettings(canBtr0, canBtr1, Convert.ToByte(canBusConfiguration), closedCanBus,
                                                           Convert.ToByte(termination), canTxIds, canPassThrough, isCanDelayEnabled,
                                                           canUpdateRate);
                }

            if ((sectionsLoaded & FileSection.Adas) == FileSection.Adas)
                {
                rcfLoaded.AdasSettings = new RcfAdasSettings(
                                                     mode,
                                                     multiTarget,
                                                     smoothingDistance,
                                                     smoothingSpeedThreshold, adasCanTxID);
                // Each parsed module is rebuilt with new RcfModule from its five fields into a
                // list sized to the module count.
                if (modules != null && modules.Count > 0)
                    {
                    rcfLoaded.AdasModules = new List<RcfModule>(modules.Count);

                    for (int i = 0; i < modules.Count; i++)
                        {
                        rcfLoaded.AdasModules.Add(
                                                               new RcfModule(
                                                                             modules[i].SerialNumber,
                                                                             modules[i].ChannelCount,
                                                                             modules[i].LogStatus,
                                                                             modules[i].SerialStatus,
                                                                             modules[i].SendOverCanStatus
                                                                            ));
                        }
                    }

                if (adasV2.Mode != null)
                    {
                    rcfLoaded.AdasV2Settings = new RcfAdasV2Settings(adasV2, testDirectionHeadingReference);
                    }
                }

            if ((sectionsLoaded & FileSection.InternalAD) == FileSection.InternalAD)
                {
                rcfLoaded.InternalAtoDSettings = new RcfAtoDSettings(adChannelConfig, isHighSpeedLogging);
                }

            if ((sectionsLoaded & FileSection.InternalVci) == FileSection.InternalVci)
                {
                rcfLoaded.InternalVciSettings = new List<RcfExternalModule>(internalVciSettings);
                }

            if ((sectionsLoaded & FileSection.OutputConfigure) == FileSection.OutputConfigure)
                {
                rcfLoaded.OutputConfigureSettings = new RcfOutputConfigureSettings(outputSettings.AnalogueSettings, outputSettings.FrequencySettings);
                // Level settings are kept only when the parsed object reports Configured;
                // otherwise the property gets the type's default.
                rcfLoaded.OutputConfigureLevelSettings = levelSettings.Configured ? new RcfOutputConfigureLevelSettings(levelSettings.ChannelNumber, levelSettings.Condition, levelSettings.TriggerValue, levelSettings.Hyseresis) : default;
                }

            if ((sectionsLoaded & FileSection.Gps) == FileSection.Gps)
                {
                // Arguments match LoadGps by position, not by name: baudRate holds the value
                // LoadGps calls optimisation, rs232BaudRate its baud rate, elevationMaskV2 the elm
                // value and elevationMask the time offset. Convert.ToSByte throws
                // OverflowException for a time offset outside -128 to 127.
                rcfLoaded.GpsSettings = new RcfGpsSettings(
                                                   dgpsMode,
                                                   baudRate,
                                                   rs232BaudRate,
                                                   elevationMaskV2,
                                                   Convert.ToSByte(elevationMask),
                                                   robotBlend,
                                                   imuLeverArm,
                                                   roofMountIMU,
                                                   kalmanFilter);
                }

            if ((sectionsLoaded & FileSection.InternalSlipAngle) == FileSection.InternalSlipAngle)
                {
                rcfLoaded.SlipAngleSettings = new RcfSlipAngleSettings(slipOn, slipModule, slipOffsets);
                }

            if ((sectionsLoaded & FileSection.Logging) == FileSection.Logging)
                {
                // As with level settings, logging is kept only when Configured is true; otherwise
                // the property gets the default.
                rcfLoaded.LoggingSettings = logAndTelem.Configured ? new RcfLoggingSettings(logAndTelem.Logging1, logAndTelem.Telemetry1, logAndTelem.LogSpeed, logAndTelem.SerialSpeed, logAndTelem.StopLogDelay, logAndTelem.LogContinuous, logAndTelem.AdvancedConditions) : default;
                }

            if ((sectionsLoaded & FileSection.Mfd) == FileSection.Mfd)
                {
                // The order is fixed so that consumers can index the slots by position.
                rcfLoaded.MfdStrings =  new List<string>
                    {
                mfdConfigVer,
                mfdEeprom,
                mfdDisplay,
                mfdConfig,
                mfdTarget,
                mfdAccelDecel,
                mfdSpits,
                mfdPreSet
                    };
                }

            if ((sectionsLoaded & FileSection.Robot) == FileSection.Robot)
                {
                rcfLoaded.RobotSettings = robotSettings;
                }

            // Dump data is attached only as a set: at least one log and telemetry dump and a
            // module-configuration dump with a nonzero address. Otherwise the module list alone is
            // attached when no module error was flagged, so ExternalModules can be an empty list
            // or left null.
            if (logTelemMemoryDump.Count > 0 && externalModulesMemoryDump.Address != 0)
                {
                rcfLoaded.LogTelemMemoryDump = new List<RcfMemoryDump>(logTelemMemoryDump);
                rcfLoaded.ExternalModulesMemoryDump = new RcfMemoryDump(externalModulesMemoryDump.Address, externalModulesMemoryDump.Data);
                rcfLoaded.ExternalModules = new List<RcfExternalModule>(externalModules);
                }
            else if (!externalModuleError)
                {
                rcfLoaded.ExternalModules = new List<RcfExternalModule>(externalModules);
                }

            // Each dump is rebuilt from its address and data into a new list; the property stays
            // null when no Wheel Speed Inputs line was accepted.
            if (wheelSpeedInputs != null)
                {
                rcfLoaded.WheelSpeedInputs = new List<RcfMemoryDump>(wheelSpeedInputs.Count);

                foreach (var dump in wheelSpeedInputs)
                    {
                    rcfLoaded.WheelSpeedInputs.Add(new RcfMemoryDump(dump.Address, dump.Data));
                    }
                }

            // Restores the culture captured at entry; this is reached only when nothing above
            // threw.
            Thread.CurrentThread.CurrentCulture = currentCulture;

            // Both shown callers pass null, so the result normally leaves only through the return
            // value.
            loadComplete?.Invoke(rcfLoaded);
            return rcfLoaded;
            }

        /// <summary>
        /// Parses the adasv2 line family. Only the main adasv2 - { line returns true; the sub-lines
        /// update the value held in settings but report false, so on their own they never mark the
        /// Adas section loaded. The main line replaces whatever settings held.
        /// </summary>
        static bool LoadAdasV2(string line, int fileVersion, ref RcfAdasV2Settings settings, ref float? testDirectionHeadingReference)
            {
            bool success = false;

            string[] strings = null;

            // Six tokens are needed: mode, then latitude, longitude and altitude as doubles, then
            // vehicle speed and encoder calibration. Any parse failure leaves settings unchanged.
            if (CheckForString("adasv2 - {", line, ref strings) && strings.Length >= 6)
                {
                if (int.TryParse(strings[0], out int mode) &&
                    double.TryParse(strings[1], out double lat) &&
                    double.TryParse(strings[2], out double lon) &&
                    double.TryParse(strings[3], out double alt) &&
                    float.TryParse(strings[4], out float vehicleSpeed) &&
                    float.TryParse(strings[5], out float encoderCalibration))
                    {
                    settings = new RcfAdasV2Settings(mode, new System.ValueTuple<double, double, double>(lat, lon, alt), vehicleSpeed, encoderCalibration);
                    success = true;
                    }
                }
            else if (CheckForString("adasv2 subject settings - {", line, ref strings) && strings.Length >= 2)
                {
                settings.ParseSubjectSettings(strings);
                }
            else if (CheckForString("adasv2 vbox targets - {", line, ref strings) && strings.Length >= 3)
                {
                settings.ParseVboxTargets(strings);
                }
            else if (CheckForString("adasv2 testdirectionheadingreference - {", line, ref strings) && strings.Length >= 1)
                {
                if (float.TryParse(strings[0], out float heading))
                    {
                    testDirectionHeadingReference = heading;
                    }
                }
            else if (CheckForString("adasv2 static targets - {", line, ref strings) && strings.Length >= 1)
                {
                settings.ParseStaticTargets(strings);
                }
            else if (CheckForString("adasv2 sign posts - {", line, ref strings) && strings.Length >= 7)
                {
                settings.ParseSignPosts(strings);
                }
            else if (line.StartsWith("adasv2 lines - {", StringComparison.OrdinalIgnoreCase))
                {
                if (!line.Contains("}")) Console.WriteLine("DOH");
                // The lines payload is passed as raw text rather than tokens, so spaces inside the
                // body are kept. 16 is the length of the adasv2 lines - { prefix, and everything
                // from the first } onward is removed.
                settings.ParseLines(line.Remove(line.IndexOf('}')).Substring(16));
                }

            return success;
            }

        /// <summary>
        /// Parses the original ADAS lines; an adasv2 settings line is matched and ignored,
        /// returning false. TryParse writes its out parameter straight into the ref arguments, so a
        /// failure part-way through leaves earlier fields updated and the failing field set to zero
        /// while success stays false.
        /// </summary>
        static bool LoadAdas(string line, int fileVersion, ref int mode, ref byte multiTarget, ref float smoothingDistance, ref float smoothingSpeedThreshold, ref List<CanTxIdentifier> canTxID, ref List<RcfModule> adasModules)
            {
            bool success = false;

            string[] strings = null;

            if (CheckForString("adas - {", line, ref strings) && strings.Length >= 4)
                {
                if (byte.TryParse(strings[0], out multiTarget) &&
                    int.TryParse(strings[1], out mode) &&
                    float.TryParse(strings[2], out smoothingSpeedThreshold) &&
                    float.TryParse(strings[3], out smoothingDistance))
                    {
                    success = true;
                    }
                }
            else if (CheckForString("adasv2 settings - {", line, ref strings) && strings.Length >= 7)
                {
                }
            else
                {
                // Versions below 8 store at least 24 bare identifiers, each given a message mask
                // of 0; one unparsable identifier discards the whole list and returns false.
                if (fileVersion < 8)
                    {
                    if (CheckForString("adas can id - {", line, ref strings) && strings.Length >= 24)
                        {
                        success = true;
                        canTxID = new List<CanTxIdentifier>();
                        foreach (string id in strings)
                            {
                            if (long.TryParse(id, out long canID))
                                {
                                canTxID.Add(new CanTxIdentifier(0, canID));
                                }
                            else
                                {
                                canTxID = null;
                                success = false;
                                break;
                                }
                            }
                        }
                    }
                else
                    {
                    // From version 8 the line is a count followed by mask and identifier pairs,
                    // and the token total must be exactly 2 × count + 1, so a count of 2 needs 5
                    // tokens. A pair with an unparsable value is skipped, so the list may be
                    // shorter than count while success stays true.
                    if (CheckForString("adas can tx - {", line, ref strings) && int.TryParse(strings[0], out int count) &&
                        strings.Length == (count * 2 + 1))
                        {
                        success = true;
                        canTxID = new List<CanTxIdentifier>(count);
                        for (int i = 0; i < count; i++)
                            {
                            if (uint.TryParse(strings[i * 2 + 1], out uint messageMask))
                                {
                                if (long.TryParse(strings[i * 2 + 2], out long canID))
                                    {
                                    canTxID.Add(new CanTxIdentifier(messageMask, canID));
                                    }
                                }
                            }
                        }
                    else if (CheckForString("adas modules info - {", line, ref strings))
                        {
                        // Each module has four fields before version 9 and five from version 9, so
                        // three modules in a version 9 file need 3 × 5 + 1 = 16 tokens. The
                        // send-over-CAN field falls back to 0 when it is absent or unparsable.
                        if (int.TryParse(strings[0], out int moduleCount) && strings.Length == moduleCount * (fileVersion < 9 ? 4 : 5) + 1)
                            {
                            List<RcfModule> tmpModules = new List<RcfModule>(moduleCount);
                            int index = 1;
                            int sendOverCANStatus = 0;
                            for (int i = 0; i < moduleCount; i++)
                                {
                                int serialNumber, channelCount, logStatus, serialStatus;
                                // Fields are read with index++ inside a short-circuit chain, so a
                                // failed field leaves index mid-record and later modules read
                                // shifted tokens. The failed module is not added, so the count
                                // comparison below rejects the set.
                                if (int.TryParse(strings[index++], out serialNumber) &&
                                    int.TryParse(strings[index++], out channelCount) &&
                                    int.TryParse(strings[index++], out logStatus) &&
                                    int.TryParse(strings[index++], out serialStatus))
                                    {
                                    if (fileVersion < 9 || !int.TryParse(strings[index++], out sendOverCANStatus))
                                        {
                                        sendOverCANStatus = 0;
                                        }
                                    tmpModules.Add(new RcfModule(serialNumber, channelCount, logStatus, serialStatus, sendOverCANStatus));
                                    success = true;
                                    }
                                }
                            // adasModules is replaced only when every module parsed; the returned
                            // flag can still be true from an earlier module when this check fails.
                            if (tmpModules.Count == moduleCount)
                                {
                                success = true;
                                adasModules = new List<RcfModule>(tmpModules.Count);
                                foreach (var module in tmpModules)
                                    {
                                    adasModules.Add(new RcfModule(
                                                                  module.SerialNumber,
                                                                  module.ChannelCount,
                                                                  module.LogStatus,
                                                                  module.SerialStatus,
                                                                  module.SendOverCanStatus));
                                    }
                                }
                            }
                        }
                    }
                }
            return success;
            }

        /// <summary>
        /// Parses the five CAN line kinds. Matching any of the last four kinds reports success even
        /// if their values do not parse, which is enough for LoadRcfFile to set the Can bit.
        /// </summary>
        static bool LoadCan(string line, ref byte btr0, ref byte btr1, ref int canBusConfiguration, ref int closedCanBus, ref List<CanTxIdentifier> canTxIdentifiers, ref int termination, ref List<CanPassThroughChannel> canPassThrough, ref bool isCanDelayEnabled, ref int canUpdateRate)
            {
            bool success = false;
            string[] strings = null;

            // Token 0 is not read; tokens 1 to 4 are closed bus, bus configuration and the two
            // bit-timing bytes. A sixth token, when present, must parse as the update rate or the
            // whole line fails.
            if (CheckForString("can settings - {", line, ref strings) && strings.Length >= 5)
                {
                success =  (int.TryParse(strings[1], out closedCanBus) &&
                        int.TryParse(strings[2], out canBusConfiguration) &&
                        byte.TryParse(strings[3], out btr0) &&
                        byte.TryParse(strings[4], out btr1));
                // This has been added as a update rate field has been added to files.
                if (success && strings.Length > 5)
                    {
                    success = int.TryParse(strings[5], out canUpdateRate);
                    }
                }
            else if (CheckForString("can tx - {", line, ref strings) && strings.Length >= 1)
                {
                success = true;
                // Uses the same count-and-pairs layout as the ADAS CAN transmit line but without
                // the exact-length check. An unparsable count leaves canTxIdentifiers as it was
                // while still returning true.
                if (int.TryParse(strings[0], out int count))
                    {
                    canTxIdentifiers = new List<CanTxIdentifier>(count);
                    for (int i = 0; i < count; i++)
                        {
                        if (uint.TryParse(strings[i * 2 + 1], out uint messageMask))
                            {
                            if (long.TryParse(strings[i * 2 + 2], out long canID))
                                {
                                canTxIdentifiers.Add(new CanTxIdentifier(messageMask, canID));
                                }
                            }
                        }
                    }
                }
            else if (CheckForString("can termination - {", line, ref strings) && strings.Length == 2)
                {
                success = true;
                // Two flags are packed into bits: the first sets bit 0 and the second bit 1, so
                // tokens 1 1 give 3 and tokens 0 1 give 2. Termination is reset first so that a
                // later line fully replaces an earlier one.
                termination = 0;

                if (int.TryParse(strings[0], out int enabled))
                    {
                    if (enabled != 0)
                        {
                        termination |= 1;
                        }
                    }

                if (int.TryParse(strings[1], out enabled))
                    {
                    if (enabled != 0)
                        {
                        termination |= 2;
                        }
                    }
                }
            else if (CheckForString("can pass through - {", line, ref strings) && strings.Length >= 25)
                {
                // The 25 tokens are a channel bitmask plus eight channels of three values each:
                // identifier, extended flag and mappings.
                success = true;
                canPassThrough = new List<CanPassThroughChannel>(8);

                // When the mask itself fails to parse, the list stays empty but the line still
                // counts as loaded.
                if (int.TryParse(strings[0], out int bitmask))
                    {
                    for (int i = 0; i < 8; i++)
                        {
                        if (
                            long.TryParse(strings[i * 3 + 1], out long inputId) &&
                            int.TryParse(strings[i * 3 + 2], out int isExtended) &&
                            int.TryParse(strings[i * 3 + 3], out int mappings))
                            {
                            // A channel whose bit is set in the mask gets bit 30 added to its
                            // identifier; a mask of 5, binary 101, marks channels 0 and 2. A
                            // channel whose values do not parse is stored as identifier 0 with
                            // 0xFF flags, so the list keeps eight entries in channel order.
                            if ((bitmask & (1 << i)) == (1 << i))
                                {
                                inputId |= (1 << 30);
                                }
                            canPassThrough.Add(new CanPassThroughChannel(inputId, isExtended, mappings));
                            }
                        else
                            {
                            canPassThrough.Add(new CanPassThroughChannel(0, 0xFF, 0xFF));
                            }
                        }
                    }
                }
            else if (CheckForString("can delay - {", line, ref strings) && strings.Length == 1)
                {
                success = true;
                if (int.TryParse(strings[0], out int isEnabled))
                    {
                    isCanDelayEnabled = isEnabled != 0;
                    }
                }

            return success;
            }

        /// <summary>
        /// Reads one VCI channel starting at index and advances index past it: device name and
        /// channel name (each possibly spanning several tokens, see ReadString), range minimum and
        /// maximum, a filter-enable byte, five filter values, then address, rate and module flag,
        /// so at least 13 tokens. index advances even when a value fails, so callers stop at the
        /// first false.
        /// </summary>
        static bool GetRcfVciChannel(string[] strings, int fileVersion, ref int index, out RcfInternalVciChannel channel)
            {
            bool success = false;
            channel = default(RcfInternalVciChannel);
            string deviceName, channelName;

            deviceName = ReadString(strings, ref index);
            channelName = ReadString(strings, ref index);

            float rangeMin, rangeMax;
            if (float.TryParse(strings[index++], out rangeMin) &&
                float.TryParse(strings[index++], out rangeMax))
                {
                byte enableFilters;
                if (byte.TryParse(strings[index++], out enableFilters))
                    {
                    ushort[] filter = new ushort[5];
                    bool filtersRead = true;
                    for (int filterIndex = 0; filterIndex < 5; filterIndex++)
                        {
                        if (!ushort.TryParse(strings[index++], out filter[filterIndex]))
                            {
                            filtersRead = false;
                            break;
                            }
                        }
                    // The address token is parsed to check and skip it but is not passed to the
                    // channel. The last constructor argument is always false because exitLoop
                    // stays 0.
                    uint address;
                    ushort rate;
                    int module;
                    int exitLoop = 0;
                    if (filtersRead &&
                        uint.TryParse(strings[index++], out address) &&
                        ushort.TryParse(strings[index++], out rate) &&
                        int.TryParse(strings[index++], out module))
                        {
                        channel = new RcfInternalVciChannel(
                                                            deviceName,
                                                            channelName,
                                                            rangeMin,
                                                            rangeMax,
                                                            enableFilters,
                                                            filter,
                                                            rate,
                                                            module != 0,
                                                            exitLoop != 0);
                        success = true;
                        }
                    }
                }

            return success;
            }

        /// <summary>
        /// Used for unit 60 with a sub type above 96. An API Modules line holds a module count
        /// followed by modules read back to back by ReadApiModule. The first bad module, an
        /// unparsable count or a line of fewer than two tokens sets externalModuleError and stops;
        /// modules already added are kept.
        /// </summary>
        static void LoadApiModules(string line, int fileVersion, ref List<RcfExternalModule> externalModules, ref bool externalModuleError, ref List<RcfMemoryDump> logTelemMemoryDump, ref RcfMemoryDump externalModulesMemoryDump)
            {
            string[] strings = null;

            if (CheckForString("API Modules - {", line, ref strings))
                {
                if (strings.Length > 1 && int.TryParse(strings[0], out int noOfModules))
                    {
                    int index = 1;
                    for (int moduleCount =0; moduleCount < noOfModules; moduleCount++)
                        {
                        var (success, module) = ReadApiModule(strings, ref index);
                        if (success)
                            {
                            externalModules.Add(module);
                            }
                        else
                            {
                            externalModuleError = true;
                            break;
                            }
                        }
                    }
                else
                    {
                    externalModuleError = true;
                    }
                }
            else if (CheckForString("CanHubv2 - {", line, ref strings))
                {
                // A CanHubv2 line shares the external module layout, so its prefix is renamed and
                // the line is reparsed by LoadExternalModules. Replace is case-sensitive while the
                // prefix test is not, so only the exact CanHubv2 spelling is rewritten.
                LoadExternalModules(line.Replace("CanHubv2", "external module"), fileVersion, ref externalModules, ref logTelemMemoryDump, ref externalModulesMemoryDump, ref externalModuleError);
                }
            }

        /// <summary>
        /// Reads one module header (logging-over-CAN byte, send-over-CAN short, serial number,
        /// channel count) and then count channels, advancing index as it goes. It first checks that
        /// at least 29 tokens per channel remain: two single-token names, minimum, maximum, an
        /// active byte and 24 filter bytes. Names with spaces take more tokens, so this is only a
        /// lower bound.
        /// </summary>
        static (bool success, RcfExternalModule module) ReadApiModule(string[] strings, ref int index)
            {
            bool success = true;
            RcfExternalModule module = default;


            if ((strings.Length - index) >= 4 && byte.TryParse(strings[index++], out var loggingOverCanStatus) && short.TryParse(strings[index++], out var sendOverCanStatus) &&
                 int.TryParse(strings[index++], out var serialNumber) && int.TryParse(strings[index++], out var count))
                {
                List<RcfInternalVciChannel> rcfInternalVciChannels = new List<RcfInternalVciChannel>(count);

                if ((strings.Length - index) >= (29 * count))
                    {
                    for (int i = 0; i < count; i++)
                        {
                        var (success2, channel) = ReadApiChannel(strings, ref index);
                        if (success2)
                            {
                            rcfInternalVciChannels.Add(channel);
                            }
                        else
                            {
                            success = false;
                            break;
                            }
                        }
                    // The module carries empty extra-data and module-data arrays, unlike modules
                    // from GetRcfInternalVciModule. On any failure the returned module is the
                    // type's default.
                    if (success) module = new RcfExternalModule(sendOverCanStatus, loggingOverCanStatus, serialNumber, new RcfInternalVci(new byte[0], new byte[0], rcfInternalVciChannels.ToArray()));
                    }
                else
                    {
                    success = false;
                    }
                }
            else
                {
                success = false;
                }
            return (success, module);
            }

        /// <summary>
        /// Consumes name, units, range minimum and maximum, an active byte and 24 filter bytes,
        /// advancing index past each. When a filter byte fails, the loop stops and the returned
        /// channel stays default.
        /// </summary>
        static (bool success, RcfInternalVciChannel channel) ReadApiChannel(string[] strings, ref int index)
            {
            bool success = true;
            RcfInternalVciChannel channel = default;

            var name = ReadString(strings, ref index);
            var units = ReadString(strings, ref index);

            if (float.TryParse(strings[index++], out var rangeMin) &&
                float.TryParse(strings[index++], out var rangeMax) &&
                byte.TryParse(strings[index++], out var filterActive))
                {
                byte[] filters = new byte[24];
                for (int i = 0; i < filters.Length; i++)
                    {
                    if (!byte.TryParse(strings[index++], out filters[i]))
                        {
                        success = false;
                        break;
                        }
                    }
                if (success)
                    {
                    channel = new RcfInternalVciChannel(name, units, rangeMin, rangeMax, 0, filters, filterActive, false, false);
                    }
                }

            return (success, channel);
            }

        /// <summary>
        /// Handles three line kinds tested one after another on every call; a line can start with
        /// only one of the prefixes.
        /// </summary>
        static void LoadExternalModules(string line, int fileVersion, ref List<RcfExternalModule> externalModules, ref List<RcfMemoryDump> logTelemMemoryDump, ref RcfMemoryDump externalModulesMemoryDump, ref bool externalModuleError)
            {
            string[] strings = null;

            // At least 24 tokens are read as consecutive memory dumps until the tokens run out.
            // Any bad dump clears every log and telemetry dump collected so far, including those
            // from earlier lines, and flags a module error.
            if (CheckForString("Log and Telem Configuration - {", line, ref strings) && strings.Length >= 24)
                {
                int index = 0;
                RcfMemoryDump memoryDump = default(RcfMemoryDump);

                while (index < strings.Length)
                    {
                    if (LoadMemoryDump(strings, ref index, ref memoryDump))
                        logTelemMemoryDump.Add(memoryDump);
                    else
                        {
                        logTelemMemoryDump.Clear();
                        externalModuleError = true;
                        break;
                        }
                    }
                }
            // Reads one memory dump; a failure leaves externalModulesMemoryDump unchanged and
            // flags a module error.
            if (CheckForString("module configuration - {", line, ref strings) && strings.Length >= 2)
                {
                int index = 0;
                if (!LoadMemoryDump(strings, ref index, ref externalModulesMemoryDump))
                    externalModuleError = true;
                }

            // The header tokens are logging status, send status, serial number and the expected
            // channel count; the VCI module data starts at token 4.
            if (CheckForString("external module - {", line, ref strings) && strings.Length >= 4 &&
                short.TryParse(strings[0], out short loggingStatus) && byte.TryParse(strings[1], out byte sendStatus) && int.TryParse(strings[2], out int serialNumber) &&
                byte.TryParse(strings[3], out byte deviceCount))
                {
                List<RcfInternalVciChannel> internalVciChannels = new List<RcfInternalVciChannel>((int)deviceCount);

                int index = 4;
                bool success = true;
                // GetRcfInternalVciModule reads channels until the token array ends, so one line
                // yields at most one module and the loop ends after it. A module whose channel
                // count differs from deviceCount is dropped with an error flag; a module that
                // fails to parse is dropped without one.
                while (success && index < strings.Length)
                    {
                    if (GetRcfInternalVciModule(strings, fileVersion, ref index, out var module))
                        {
                        if (module.Channels.Length == deviceCount)
                            {
                            externalModules.Add(new RcfExternalModule(loggingStatus, sendStatus, serialNumber, new RcfInternalVci(module.ExtraData, module.ModuleData, module.Channels)));
                            }
                        else
                            {
                            success = false;
                            externalModuleError = true;
                            }
                        }
                    else
                        {
                        success = false;
                        }
                    }
                }
            }

        /// <summary>
        /// Needs at least 49 tokens and reads them as back-to-back memory dumps. The result is
        /// all-or-nothing: any bad dump discards this line's data and keeps the list from an
        /// earlier line, while a good line replaces it.
        /// </summary>
        static void LoadWheelSpeedInputs(string line, ref List<RcfMemoryDump> wheelSpeedInputs)
            {
            string[] strings = null;
            int index;

            if (CheckForString("Wheel Speed Inputs - {", line, ref strings) && strings.Length >= 49)
                {
                index = 0;
                RcfMemoryDump memoryDump = default(RcfMemoryDump);
                List<RcfMemoryDump> temp = new List<RcfMemoryDump>();
                while (index < strings.Length)
                    {
                    if (LoadMemoryDump(strings, ref index, ref memoryDump))
                        {
                        temp.Add(new RcfMemoryDump(memoryDump.Address, memoryDump.Data));
                        }
                    else
                        {
                        temp = null;
                        break;
                        }
                    }
                if (temp != null)
                    {
                    wheelSpeedInputs = new List<RcfMemoryDump>(temp.Count);
                    foreach (var item in temp)
                        {
                        wheelSpeedInputs.Add(new RcfMemoryDump(item.Address, item.Data));
                        }
                    }
                }
            }

        /// <summary>
        /// Parses gps - {, elm - { and time offset - { lines. The gps layout is gyro gain, dead
        /// reckoning, optimisation, DGPS mode and baud rate, then the IMU lever arm at tokens 5 to
        /// 8, the roof-mount lever arm and mounting option at tokens 9 to 13, and an optional robot
        /// blend flag at token 14.
        /// </summary>
        static bool LoadGps(
            string line,
            ref byte dgpsMode,
            ref byte optimisation,
            ref int baudRate,
            ref ushort elevationMask,
            ref int timeOffset,
            ref bool robotBlend,
            ref RcfImuLeverArmSettings imuLeverArm,
            ref RcfRoofMountSettings roofMountImu,
            ref RcfKalmanFilterSettings kalmanFilter)
            {
            bool success = false;
            string[] strings = null;

            if (CheckForString("gps - {", line, ref strings) && strings.Length >= 9)
                {
                success = false;
                if (byte.TryParse(strings[0], out byte gyroGain) &&
                    byte.TryParse(strings[1], out byte deadReckoning))
                    {
                    // The Kalman settings are stored as soon as the first two tokens parse, even
                    // if the rest of the line then fails.
                    kalmanFilter = new RcfKalmanFilterSettings(deadReckoning, gyroGain);
                    if (byte.TryParse(strings[2], out optimisation) &&
                        byte.TryParse(strings[3], out dgpsMode) &&
                        int.TryParse(strings[4], out baudRate))
                        {
                        int result;
                        int index = 5;

                        success = ReadImuSettings(strings, ref index, ref imuLeverArm);
                        success = success && ReadRoofMountSettings(strings, 9, ref roofMountImu);
                        // Robot blend is true only for the value -1; without a token 14 it keeps
                        // its previous value.
                        if (success && strings.Length >= 15 && int.TryParse(strings[14], out result))
                            robotBlend = result == -1;
                        }
                    }
                }
            else
                {
                if (CheckForString("elm - {", line, ref strings) && strings.Length >= 1)
                    {
                    success = ushort.TryParse(strings[0], out elevationMask);
                    }
                else if (CheckForString("time offset - {", line, ref strings) && strings.Length >= 1)
                    {
                    success = int.TryParse(strings[0], out timeOffset);
                    }
                }
            return success;
            }

        /// <summary>
        /// Reads an enable flag and x, y and z starting at index; index moves on by 4 only on
        /// success, so the caller continues from the next field.
        /// </summary>
        static bool ReadImuSettings(string[] strings, ref int index, ref RcfImuLeverArmSettings imuLeverArm)
            {
            bool success = false;

            if (int.TryParse(strings[index], out int leverArmDetectionEnabled) &&
                float.TryParse(strings[index + 1], out float x) &&
                float.TryParse(strings[index + 2], out float y) &&
                float.TryParse(strings[index + 3], out float z))
                {
                imuLeverArm = new RcfImuLeverArmSettings(leverArmDetectionEnabled != 0, x, y, z);
                index += 4;
                success = true;
                }

            return success;
            }

        /// <summary>
        /// index is taken by value, so the caller's position is not moved. For index 9 the lever
        /// arm uses tokens 9 to 12 and the mounting option token 13, where any nonzero value means
        /// true.
        /// </summary>
        static bool ReadRoofMountSettings(string[] strings, int index, ref RcfRoofMountSettings roofMount)
            {
            bool success = false;
            RcfImuLeverArmSettings imuLeverArm = default;

            if (ReadImuSettings(strings, ref index, ref imuLeverArm) && int.TryParse(strings[index], out int mountingOption))
                {
                roofMount = new RcfRoofMountSettings(imuLeverArm, mountingOption != 0);
                success = true;
                }

            return success;
            }

        /// <summary>
        /// Reads four analogue channels of name, units, range minimum, range maximum, log-over-CAN
        /// and send-over-CAN, then one high-speed logging flag. Each matching line replaces
        /// adChannels with a new list.
        /// </summary>
        static bool LoadInternalAtoD(string line, int fileVersion, ref List<RcfChannelSettings> adChannels, ref bool isHighSpeedLogging)
            {
            bool success = false;

            string[] strings = null;

            if (CheckForString("internal ad - {", line, ref strings))
                {
                adChannels = new List<RcfChannelSettings>();
                int index = 0;

                try
                    {
                    success = true;
                    string channelName, channelUnits;
                    int logOverCAN, sendOverCAN;
                    logOverCAN = sendOverCAN = 0;
                    for (int c = 0; c < 4; c++)
                        {
                        channelName = ReadString(strings, ref index);
                        channelUnits = ReadString(strings, ref index);

                        // A channel with unparsable numbers is skipped rather than failing at
                        // once; the count check below then rejects the line because fewer than
                        // four channels were added.
                        if (float.TryParse(strings[index++], out float rangeMin) &&
                            float.TryParse(strings[index++], out float rangeMax))
                            {
                            if (int.TryParse(strings[index++], out logOverCAN) &&
                                int.TryParse(strings[index++], out sendOverCAN))
                                {
                                adChannels.Add(new RcfChannelSettings(
                                                                      channelName,
                                                                      channelUnits,
                                                                      rangeMin,
                                                                      rangeMax,
                                                                      logOverCAN != 0,
                                                                      sendOverCAN != 0,
                                                                      false));
                                }
                            }
                        }

                    if (int.TryParse(strings[index], out int isHighSpeed))
                        {
                        isHighSpeedLogging = isHighSpeed != 0;
                        }
                    else
                        {
                        success = false;
                        }
                    }
                catch
                    {
                    // Any exception while reading, such as running past the token array or a name
                    // without parentheses, nulls the list; the count check below then forces a
                    // false result.
                    adChannels = null;
                    }

                if (adChannels == null || adChannels.Count != 4)
                    {
                    adChannels = null;
                    success = false;
                    }
                }

            return success;
            }

        /// <summary>
        /// Reads 7 extra-data bytes, 8 module-data bytes and then channels until the token array
        /// ends, advancing index throughout. Every channel must parse, or the whole module fails
        /// and module stays default. With exactly 15 tokens remaining, the module has no channels.
        /// </summary>
        static bool GetRcfInternalVciModule(string[] strings, int fileVersion, ref int index, out RcfInternalVci module)
            {
            bool success = true;
            module = default(RcfInternalVci);
            List<RcfInternalVciChannel> channels = new List<RcfInternalVciChannel>();
            byte[] extraData = new byte[7], moduleData = new byte[8];
            byte readValue;

            // Decode extra data
            for (int i = 0; i < 7; i++)
                {
                if (index < strings.Length && byte.TryParse(strings[index++], out readValue))
                    {
                    extraData[i] = readValue;
                    }
                else
                    {
                    success = false;
                    break;
                    }
                }

            // Decode module data
            if (success)
                {
                for (int i = 0; i < 8; i++)
                    {
                    if (index < strings.Length && byte.TryParse(strings[index++], out readValue))
                        {
                        moduleData[i] = readValue;
                        }
                    else
                        {
                        success = false;
                        break;
                        }
                    }
                }

            // Decode channels
            if (success)
                {
                while (success && index < strings.Length)
                    {
                    if (GetRcfVciChannel(strings, fileVersion, ref index, out var channel))
                        {
                        channels.Add(channel);
                        }
                    else
                        {
                        success = false;
                        break;
                        }
                    }
                }
            if (success) module = new RcfInternalVci(extraData, moduleData, channels.ToArray());
            return success;
            }

        /// <summary>
        /// Recognises three line kinds and appends at most one module per line, so modules
        /// accumulate in file order across lines.
        /// </summary>
        static bool LoadInternalVci(string line, int fileVersion, ref List<RcfExternalModule> internalVci)
            {
            bool success = false;

            string[] strings = null;
            int index = 0;

            // Decode "Internal VCI" Section
            if (CheckForString("internal vci - {", line, ref strings) && strings.Length >= 16)
                {
                // The 16-token minimum is the 15 header bytes plus at least one channel token; the
                // module gets logging status, send status and serial number 0.
                if (GetRcfInternalVciModule(strings, fileVersion, ref index, out RcfInternalVci module))
                    {
                    success = true;
                    internalVci.Add(new RcfExternalModule(0, 0, 0, new RcfInternalVci(module.ExtraData, module.ModuleData, module.Channels)));
                    }
                }
            // Decode "Additional Internal VCI" Section
            else if (CheckForString("additional internal vci - {", line, ref strings) && strings.Length >= 17)
                {
                // Same layout as the plain form but preceded by a serial number, hence 17 tokens.
                if (int.TryParse(strings[index++], out int serialNumber))
                    {
                    if (GetRcfInternalVciModule(strings, fileVersion, ref index, out RcfInternalVci module))
                        {
                        success = true;
                        internalVci.Add(new RcfExternalModule(0, 0, serialNumber, new RcfInternalVci(module.ExtraData, module.ModuleData, module.Channels)));
                        }
                    }
                }
            else if (CheckForString("can02_01 - {", line, ref strings) && strings.Length >= 15 ||
                     CheckForString("can02_02 - {", line, ref strings) && strings.Length >= 15)
                {
                // && binds tighter than ||, so either prefix is tested with its own 15-token
                // check. These lines use the API module layout read by ReadApiModule rather than
                // the byte-header layout.
                var (success2, module) = ReadApiModule(strings, ref index);

                if (success2)
                    {
                    success = true;
                    internalVci.Add(new RcfExternalModule(module));
                    }
                }

            return success;
            }

        /// <summary>
        /// A logging line has six header values and eight advanced conditions of three values each,
        /// hence 30 tokens. The header order is log 1, telemetry 1, log rate, serial speed, stop
        /// delay and continuous; condition i uses tokens 3i + 6 to 3i + 8, so the last condition
        /// reads tokens 27 to 29.
        /// </summary>
        static bool LoadLogging(string line, ref RcfLoggingSettings loggingSettings)
            {
            bool success = false;
            string[] strings = null;

            if (CheckForString("logging - {", line, ref strings) && strings.Length >= 30)
                {
                success = false;
                if (int.TryParse(strings[0], out int log1) && int.TryParse(strings[1], out int tel1) && int.TryParse(strings[2], out int logRate) && int.TryParse(strings[5], out int logContinuous) &&
                byte.TryParse(strings[3], out byte serialSpeed) && byte.TryParse(strings[4], out byte sdDelay))
                    {
                    List<RcfAdvancedLogConditionsSettings> conditions = new List<RcfAdvancedLogConditionsSettings>();
                    success = true;
                    int index = 0, onOff = 0;
                    float triggerValue = 0;
                    for (int i = 0; i < 8; i++)
                        {
                        if (int.TryParse(strings[i * 3 + 6], out index) &&
                            int.TryParse(strings[i * 3 + 7], out onOff) &&
                            float.TryParse(strings[i * 3 + 8], out triggerValue))
                            {
                            // onOff is narrowed to a byte for the constructor. A failed condition
                            // stops the loop and leaves loggingSettings unchanged.
                            conditions.Add(new RcfAdvancedLogConditionsSettings(index, (byte)onOff, triggerValue));
                            }
                        else
                            {
                            success = false;
                            break;
                            }
                        }

                    if (success)
                        {
                        loggingSettings = new RcfLoggingSettings(log1, tel1, logRate, serialSpeed, sdDelay, logContinuous, conditions.ToArray());
                        }
                    }
                }
            return success;
            }

        /// <summary>
        /// Reads an address, a byte count and then that many byte tokens from index. For tokens 100
        /// 3 1 2 3 the result is address 100 with data 1, 2, 3, and index moves on by 5. A count of
        /// 0 succeeds with empty data. index advances even on failure, and memoryDump is assigned
        /// only when exactly count bytes were read.
        /// </summary>
        static bool LoadMemoryDump(string[] strings, ref int index, ref RcfMemoryDump memoryDump)
            {
            bool success = false;

            if (int.TryParse(strings[index++], out int address) && int.TryParse(strings[index++], out int count))
                {
                List<byte> data = new List<byte>(count);
                while (index < strings.Length && data.Count < count)
                    {
                    if (byte.TryParse(strings[index++], out byte value))
                        data.Add(value);
                    else break;
                    }
                if (data.Count == count)
                    {
                    success = true;
                    memoryDump = new RcfMemoryDump(address, data);
                    }
                }
            return success;
            }

        /// <summary>
        /// Stores each recognised MFD line whole, prefix included, rather than its tokens. The
        /// configver prefix has no opening brace, unlike the others.
        /// </summary>
        static bool LoadMfd(string line, ref string mfdConfigVer, ref string mfdEeprom, ref string mfdDisplay, ref string mfdConfig, ref string mfdTarget, ref string mfdAccelDecel, ref string mfdSpits, ref string mfdPreSet)
            {
            bool success = false;
            string[] strings = null;

            if (CheckForString("mfd configver - ", line, ref strings))
                {
                mfdConfigVer = line;
                success = true;
                }
            else if (CheckForString("eeprom - {", line, ref strings))
                {
                mfdEeprom = line;
                success = true;
                }
            else if (CheckForString("display - {", line, ref strings))
                {
                mfdDisplay = line;
                success = true;
                }
            else if (CheckForString("config - {", line, ref strings))
                {
                mfdConfig = line;
                success = true;
                }
            else if (CheckForString("target - {", line, ref strings))
                {
                mfdTarget = line;
                success = true;
                }
            else if (CheckForString("accel/decel - {", line, ref strings))
                {
                mfdAccelDecel = line;
                success = true;
                }
            else if (CheckForString("splits - {", line, ref strings))
                {
                mfdSpits = line;
                success = true;
                }
            else if (CheckForString("preset - {", line, ref strings))
                {
                mfdPreSet = line;
                success = true;
                }

            return success;
            }

        /// <summary>
        /// The first four op config tokens are not read. Tokens 4 to 7 are frequency minimum and
        /// maximum, then incremental and absolute pulse widths, followed by two analogue outputs of
        /// enable flag, minimum and maximum at tokens 8 to 10 and 11 to 13.
        /// </summary>
        static bool LoadOutputConfigure(string line, ref RcfOutputConfigureSettings outputConfigureSettings, ref RcfOutputConfigureLevelSettings levelSettings)
            {
            bool success = false;
            string[] strings = null;

            if (CheckForString("op config - {", line, ref strings) && strings.Length >= 10)
                {
                success = true;
                var analogueSettings = new RcfOutputConfigureAnalogueSettings[2];

                if (uint.TryParse(strings[4], out var outputFrequencyMin) && uint.TryParse(strings[5], out var outputFrequencyMax) &&
                    float.TryParse(strings[6], out var incrementalPulseWidth) && float.TryParse(strings[7], out var absolutePulseWidth))
                    {
                    for (int analogueIndex = 0; analogueIndex < 2; analogueIndex++)
                        {
                        if (int.TryParse(strings[8 + (3 * analogueIndex)], out var isEnabled) &&
                            float.TryParse(strings[9 + (3 * analogueIndex)], out var outputRangeMin) &&
                            float.TryParse(strings[10 + (3 * analogueIndex)], out var outputRangeMax))
                            {
                            analogueSettings[analogueIndex] = new RcfOutputConfigureAnalogueSettings(
                                                                                            isEnabled,
                                                                                            outputRangeMin,
                                                                                            outputRangeMax);
                            }
                        else
                            {
                            success = false;
                            break;
                            }
                        }
                    }
                else
                    {
                    // These assignments give the out variables a definite value on this path;
                    // success is already false, so they are not used afterwards.
                    success = false;
                    outputFrequencyMin = 0;
                    outputFrequencyMax = 0;
                    incrementalPulseWidth = 0;
                    absolutePulseWidth = 0;
                    }

                if (success)
                    {
                    // Pulse widths are scaled by 100 and rounded half up into a ushort, absolute
                    // before incremental: 1.237 becomes 123.7 + 0.5 = 124.2, which is stored as
                    // 124.
                    outputConfigureSettings = new RcfOutputConfigureSettings(analogueSettings, new RcfOutputConfigureFrequencySettings(
                                         outputFrequencyMin,
                                         outputFrequencyMax,
                                         (ushort)((absolutePulseWidth * 100) + 0.5),
                                         (ushort)((incrementalPulseWidth * 100) + 0.5)));
                    }
                }
            else if (CheckForString("op config level settings - {", line, ref strings) && strings.Length >= 4)
                {
                // Channel number, condition, trigger value and hysteresis; a parse failure returns
                // false and leaves levelSettings unchanged.
                success = true;
                if (int.TryParse(strings[0], out int channelNumber) &&
                    byte.TryParse(strings[1], out byte condition) &&
                    double.TryParse(strings[2], out double triggerValue) &&
                    double.TryParse(strings[3], out double hysteresis))
                    {
                    levelSettings = new RcfOutputConfigureLevelSettings(channelNumber, condition, triggerValue, hysteresis);
                    }
                else
                    {
                    success = false;
                    }
                }

            return success;
            }

        static bool LoadRobot(string line, ref string robotSettings)
            {
            bool success = false;
            string[] strings = null;

            if (CheckForString("robot - {", line, ref strings) && line.EndsWith("}"))
                {
                success = true;
                // Everything after the first { is kept and all trailing } characters are trimmed,
                // so robot - {a b} gives a b.
                robotSettings = line.Substring(line.IndexOf('{') + 1).TrimEnd('}');
                }
            return success;
            }

        /// <summary>
        /// Parses three slip line kinds. The slip modules line must have exactly four tokens before
        /// version 9 and five from version 9, where the fifth is send-over-CAN with a fallback of
        /// 0.
        /// </summary>
        static bool LoadSlipAngle(string line, int fileVersion, ref bool slipEnabled, ref RcfModule slipModule, ref RcfSlipOffsets slipOffsets)
            {
            bool success = false;
            string[] strings = null;
            int sendOverCANStatus;

            if (CheckForString("slip angle - {", line, ref strings) && strings.Length > 0)
                {
                int result = -1;
                if (int.TryParse(strings[0], out result))
                    {
                    success = true;
                    slipEnabled = result != 0;
                    }
                }
            else if (CheckForString("slip modules - {", line, ref strings) && strings.Length == (fileVersion < 9 ? 4 : 5))
                {
                if (int.TryParse(strings[0], out int serialNumber) && int.TryParse(strings[1], out int channelCount) && int.TryParse(strings[2], out int loggingStatus) && int.TryParse(strings[3], out int serialStatus))
                    {
                    if (fileVersion < 9 || !int.TryParse(strings[4], out sendOverCANStatus))
                        {
                        sendOverCANStatus = 0;
                        }
                    slipModule = new RcfModule(serialNumber, channelCount, loggingStatus, serialStatus, sendOverCANStatus);
                    success = true;
                    }
                }
            else if (CheckForString("slip offsets - {", line, ref strings) && strings.Length == 12)
                {
                // The offsets line stores its twelve values but leaves success false, so only the
                // slip angle and slip modules lines set the section bit.
                if (float.TryParse(strings[0], out float unitsPerDeg) && int.TryParse(strings[1], out int encPointsSec) &&
                    float.TryParse(strings[2], out float fwdInboardT1) && float.TryParse(strings[3], out float fwdInboardT2) &&
                    float.TryParse(strings[4], out float fwdOutboardT1) && float.TryParse(strings[5], out float fwdOutboardT2) &&
                    float.TryParse(strings[6], out float rearInboardT1) && float.TryParse(strings[7], out float rearInboardT2) &&
                    float.TryParse(strings[8], out float rearOutboardT1) && float.TryParse(strings[9], out float rearOutboardT2) &&
                    float.TryParse(strings[10], out float steerT1) && float.TryParse(strings[11], out float steerT2))
                    {
                    slipOffsets = new RcfSlipOffsets(unitsPerDeg, encPointsSec, new RcfOffset(fwdInboardT1, fwdInboardT2),
                                                    new RcfOffset(fwdOutboardT1, fwdOutboardT2), new RcfOffset(rearInboardT1, rearInboardT2),
                                                    new RcfOffset(rearOutboardT1, rearOutboardT2), new RcfOffset(steerT1, steerT2));
                    }
                }

            return success;
            }

        /// <summary>
        /// Rebuilds a parenthesised name that space splitting broke into several tokens. Tokens are
        /// appended without separators until the opening and closing parentheses balance; then the
        /// first ( and everything from the last ) are removed. For tokens (Wheel and Speed) the
        /// result is WheelSpeed, inner spaces are lost, and offset ends two tokens further on. A
        /// name with no ( makes Remove throw ArgumentOutOfRangeException.
        /// </summary>
        static string ReadString(string[] strings, ref int offset)
            {
            string result = string.Empty;
            int endChars = 0;

            // Search for entire string surrounded by () characters
            while (endChars != 0 || string.IsNullOrEmpty(result))
                {
                // Build string
                result += strings[offset];

                string tempString = strings[offset];
                // Check characters (opening and closing) in the last string for completion
                // We need to do this to support names with spaces on Steps files.
                for (int i = 0; i < tempString.Length; i++)
                    {
                    char character = tempString[i];
                    if (character == '(')
                        endChars++;
                    else if (character == ')')
                        endChars--;
                    }

                offset++;
                }
            // Remove string terminators
            result = result.Remove(result.IndexOf('('), 1);
            result = result.Remove(result.LastIndexOf(')'));

            return result;
            }

        /// <summary>
        /// True only when the section bit is in both masks: with Gps required but only Can
        /// available, the Gps parser is skipped.
        /// </summary>
        static bool SettingRequired(FileSection requiredSettings, FileSection availableSettings, FileSection section)
            {
            return ((requiredSettings & section) == section) && ((availableSettings & section) == section);
            }
        }
    }
