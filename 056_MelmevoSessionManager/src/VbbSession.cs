/*
 * Represents one logged session backed by a VbbFile and an optional AscFileMapping. The
 * constructor reads GNSS, version and UTC offset entries from the file's dictionaries, shifts the
 * start and end times by that offset, and seeds one ErroneousData slot per channel group. Reading
 * IsDisabled checks whether the removable drive is ready; when the drive comes back, it disposes
 * the file and reloads it on a background task, then copies the additional Asc channel values back
 * in. Dates and the EEPROM data are built from the file when they are read. A messenger
 * registration marks Asc channels as loaded once their files are parsed.
 */
using CommunityToolkit.Mvvm.Messaging;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.Setup.Eeprom;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Melmevo.SessionManager.Messages;
using Melmevo.SessionManager.Sessions.Messages;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.SessionManager
{
    /// <summary>
    /// Base class for all the logged data and video containing session data
    /// </summary>
    public partial class VbbSession : SessionBase, IFileSession, IVideoSupportingSession, IRecipient<AscFilesLoadCompletedMessage>
    {
        /// <summary>
        /// Dictionary key whose value is added to StartTime and EndTime and stored as
        /// UtcTimeOffsetInSeconds.
        /// </summary>
        public const string GNSSOffsetDictionaryKey = "GNSS Offset";
        /// <summary>
        /// The last state reported by IsDisabled; each read compares it with the current drive
        /// readiness.
        /// </summary>
        private bool isDisabled = false;
        /// <summary>
        /// True from the start of a background reload until it finishes, so reads during a reload
        /// only update the flag and never start a second reload.
        /// </summary>
        private bool fileReloadingFromRemovableDrive = false;
        internal Dictionary<string, SessionChannelInfo> ChannelByChannelKeyIncludingGroupID { get; set; } = new Dictionary<string, SessionChannelInfo>();
        internal Dictionary<string, string> ChannelIdMapperForGnssReplacedChannels { get; } = new Dictionary<string, string>();
        internal Dictionary<int, int> ValidRecordGroupOffset { get; set; } = null;
        public int VbbSampleDelay { get; set; } = 2;
        internal object PositionsLock { get; private set; } = new object();
        internal List<(double? start, double? end)> RangesOfTimeToIgnore { get; private set; }
        /// <summary>
        /// Each channel definition becomes a SessionChannelInfo bound to the same VbbFile, with
        /// both flags false and its own Key.
        /// </summary>
        public VbbSession(string hostid, string sessionKey, string sessionDisplayName, VBoxType type, byte? unitType, GpsEngineType engineType, byte firmWareVersion, double logRate, int gpsGroupRecordCount,
           string creationDateTime, TimeSeconds? startTime, TimeSeconds? endTime, UnitInformation unitInfo, List<ChannelDefinition> channelDefinition, VbbFile vbbfileaccess, AscFileMapping ascMapping) : base(hostid, sessionKey,
           sessionDisplayName, type, unitType, engineType, firmWareVersion, logRate, gpsGroupRecordCount, channelDefinition.Select(c => new SessionChannelInfo(vbbfileaccess, c, false, false, c.Key))?.ToList(),
           creationDateTime, startTime, endTime, unitInfo)
        {
            VbbFileAccess = vbbfileaccess;
            VideoFileNames = new Dictionary<string, string>();
            RangesOfTimeToIgnore = new List<(double? start, double? end)>();
            // Recursion is allowed so a thread already holding the lock can take it again.
            VbbDataReadWriteLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
            // Initial count 1 lets only one holder in at a time.
            VbbReadForTestConcurrencyLock = new SemaphoreSlim(1);
            AscMapping = ascMapping;

            // Adds a session-level 2D distance channel only when the file has none.
            if (!AllAvailableChannels.Any(c => c.StandardChannel == VBoxChannel.Move2DDistance))
            {
                //Need to populate session level GPS speed 2d.
                AllAvailableChannels.Add(new SessionChannelInfo(true));
            }

            //Refresh the user's incompleted Asc channels for this session.
            this.RefreshAscChannels();

            // A null mapping gives null, not false, so registration happens only when a mapping
            // exists and its files are not yet loaded.
            if (AscMapping?.IsFilesLoaded == false)
            {
                //If the session at hand has recently been successfully mapped with additional asc channels
                //(This session's user has just clicked on a sensor folder having been previously unable to find it),
                //We have the whole AscMapping object loaded in memory but we don't know when the asc data has be "resolved" there.
                //This message is sent explicitly when data has been processed. 
                //This is to be able to reference each additional channel's log rate (based on this loaded data in memory)
                //and Asc mapping status (count == SourceFileNames.Count).
                WeakReferenceMessenger.Default.Register<AscFilesLoadCompletedMessage>(this);
            }

            //Before this point, populated within constructor of super class
            var gnssDictionaryValue = vbbfileaccess.Dictionaries.Find(c => c.Key == "GNSS Type");
            // Each dictionary value is used only when the found entry has a non-empty Key, so
            // missing entries leave the property unset.
            if (!string.IsNullOrEmpty(gnssDictionaryValue.Key))
            {
                // Stored as integer text, so a stored value of 2.0 becomes "2".
                GNSSType = Convert.ToInt32(gnssDictionaryValue.Value).ToString();
            }

            gnssDictionaryValue = vbbfileaccess.Dictionaries.Find(c => c.Key == "GNSS Version");
            if (!string.IsNullOrEmpty(gnssDictionaryValue.Key))
            {
                // A direct cast, so this needs the stored value to be a string.
                GNSSVersion = (string)gnssDictionaryValue.Value;
            }

            gnssDictionaryValue = vbbfileaccess.Dictionaries.Find(c => c.Key == "GNSS DynamicMode");
            if (!string.IsNullOrEmpty(gnssDictionaryValue.Key))
            {
                GNSSDynamicMode = (string)gnssDictionaryValue.Value;
            }

            gnssDictionaryValue = vbbfileaccess.Dictionaries.Find(c => c.Key == "KF Version");
            if (!string.IsNullOrEmpty(gnssDictionaryValue.Key))
            {
                KFVersion = (string)gnssDictionaryValue.Value;
            }

            // Read without a presence check and used as FirmwareString.
            firmwareVersionString = (string)vbbfileaccess.Dictionaries.Find(c => c.Key == "Version").Value;
            var dictionaryValue = vbbfileaccess.Dictionaries.Find(c => c.Key == GNSSOffsetDictionaryKey);
            if (!string.IsNullOrEmpty(dictionaryValue.Key))
            {
                // Nullable arithmetic keeps a null StartTime or EndTime null; with a start of 100
                // and an offset of 18, StartTime becomes 118.
                UtcTimeOffsetInSeconds = Convert.ToDouble(dictionaryValue.Value);
                StartTime = (TimeSeconds?)((double?)StartTime + UtcTimeOffsetInSeconds);
                EndTime = (TimeSeconds?)((double?)EndTime + UtcTimeOffsetInSeconds);
            }

            foreach (var c in VbbFileAccess.ChannelGroups)
            {
                // Every group starts with a zero start index and no time range; a repeated group
                // Id would make Dictionary.Add throw.
                ErroneousData.Add(c.Id, (0, null, null));
            }

            this.PopulateADASInformation();
        }

        /// <summary>
        /// Returns true when any two neighbouring entries in Dates have different date strings, for
        /// example A, A, B is true at the second pair. With no dates or a single date it returns
        /// false.
        /// </summary>
        private bool SpanningBeyondADate()
        {
            if (Dates != null && Dates.Count > 1)
            {
                for (int i = 0; i < Dates.Count - 1; i++)
                {
                    if (Dates[i].Date != Dates[i + 1].Date)
                        return true;
                }
            }

            return false;
        }

        public VbbFile VbbFileAccess { get; internal set; }

        public AscFileMapping AscMapping { get; private set; }

        public double UtcTimeOffsetInSeconds { get; internal set; }

        public override bool IsDisabled
        {
            get
            {
                // With no RemovableDrive assigned, the session is never disabled by this check.
                var curDisabled = this.RemovableDrive != null && !this.RemovableDrive.IsReady;
                if (curDisabled != this.isDisabled)
                {
                    //If disconnected, disable this session.
                    if (curDisabled || this.fileReloadingFromRemovableDrive)
                    {
                        this.isDisabled = curDisabled;
                    }
                    //Should be reconnected now, then...
                    else
                    {
                        //Keep the additional session level channel values and dictionaries before free up the VBB file resource (which was used as a window to view the user's additional mapped Asc file data).
                        var additionalChannels = this.VbbFileAccess.ChannelGroups.Where(g => g.AdditionalChannels != null).SelectMany(f => f.AdditionalChannels).Select(t => t.Channel).ToList();
                        var additionalChannelvals = this.VbbFileAccess.GetChannelValue(additionalChannels);
                        var sessionChannels = this.VbbFileAccess.ChannelGroups.SelectMany(c => c.Channels).ToList();

                        //Restore user's preferences.
                        List<Melmevo.FileRoutines.MelmevoDataFile.VbbFile.DictionaryItemDefinition> dictionariesToCopyInMemory = null;
                        // Dictionaries are copied only when a save is waiting; otherwise null is
                        // passed on.
                        if (this.SessionSavingAttemptWaitingInQueue)
                        {
                            dictionariesToCopyInMemory = this.VbbFileAccess.Dictionaries.ToList();
                        }

                        this.VbbFileAccess?.Dispose();
                        // Set before the task starts, so any read during the reload takes the
                        // first branch.
                        this.fileReloadingFromRemovableDrive = true;
                        // Not awaited: this read still returns the old disabled value. The flags
                        // below are reset only if loading and copying complete without throwing.
                        Task.Run(async () =>
                        {
                            this.VbbFileAccess = new VbbFile();
                            await this.VbbFileAccess.LoadAsync(this.SessionKey);

                            //All asc channels (session level or GPS group's) are rejoined.
                            new VbbSessionService().CopyAdditionalChannelValues(this, additionalChannelvals, sessionChannels, dictionariesToCopyInMemory);
                            this.fileReloadingFromRemovableDrive = false;
                            this.isDisabled = curDisabled;
                        });
                    }

                    // Sent on every change the getter sees, including the start of a reload, with
                    // Disabled set to the current drive state.
                    WeakReferenceMessenger.Default.Send(new SessionEnableChangedMessage() { Session = this, SessionKey = this.SessionKey, Disabled = curDisabled, FilePath = this.CurrentFileName });
                }

                return this.isDisabled;
            }
        }

        public override bool HasVideo => false;

        /// <summary>
        /// Keyed by channel-group Id; each entry holds a start index and an optional time range.
        /// </summary>
        public Dictionary<int, (int StartIndex, double? Start, double? End)> ErroneousData { get; } = new Dictionary<int, (int StartIndex, double? Start, double? End)>();

        internal DriveInfo RemovableDrive { get; set; }

        public MemoryMappedViewAccessor Accesor { get; internal set; }

        internal ReaderWriterLockSlim VbbDataReadWriteLock { get; private set; }

        internal SemaphoreSlim VbbReadForTestConcurrencyLock { get; private set; }

        public List<(int improperGpsIndex, int numberOfImproperEntries)> IndicesToSkipInGNSSGroup { get; } = new List<(int improperGpsIndex, int numberOfImproperEntries)>();

        EEPROMData eepromDefinition;
        public EEPROMData EepromDefinition
        {
            get
            {
                // A new EEPROMData is returned only when the unit type is known and the file has
                // an EEPROM block of non-zero length; Find gives a default block when none
                // matches, which fails the length check. The backing field is returned in every
                // other case.
                if (this.eepromDefinition == null && VbbFileAccess.Details.UnitInformation.UnitType != null)
                {
                    var binaryList = VbbFileAccess.BinaryDataBlocks;
                    if (binaryList != null)
                    {
                        var eepromBlock = binaryList.Find(c => c.BlockType == BinaryDataBlock.BinaryDataBlockType.EepromData);

                        if (eepromBlock.DataLength != 0)
                        {
                            return new EEPROMData(VbbFileAccess.GetBinaryBlockData(eepromBlock).blockdata,
                                VbbFileAccess.Details.UnitInformation.UnitType.Value);
                        }
                    }
                }

                return this.eepromDefinition;
            }
        }

        /// <summary>
        /// Needs EepromDefinition to be non-null, which means an EEPROM block must be present.
        /// </summary>
        public override string SerialNumber => this.EepromDefinition.SerialNumber;

        public string GNSSType { get; private set; }

        public string GNSSVersion { get; private set; }

        public string GNSSDynamicMode { get; private set; }

        public string KFVersion { get; private set; }

        private string firmwareVersionString;
        public override string FirmwareString => this.firmwareVersionString;

        List<(string Date, DateTimeType Type, double? StartTime, double? EndTime)> dates;
        public List<(string Date, DateTimeType Type, double? StartTime, double? EndTime)> Dates
        {
            get
            {
                // Built once from the file's date entries and the session-level Time channel, then
                // cached.
                if (this.dates == null && VbbFileAccess.Dates != null)
                {
                    this.dates = new List<(string Date, DateTimeType Type, double? StartTime, double? EndTime)>();
                    var timeChannelInfo = this.AvailableSessionLevelChannels.Find(c => c.StandardChannel == VBoxChannel.Time);
                    var timeChannelDetails = VbbFileAccess.GetChannelValue(new List<ChannelDefinition>() { timeChannelInfo.VbbChannelDefinition });
                    foreach (var dateItem in VbbFileAccess.Dates)
                    {
                        // Dates are formatted as dd/MM/yyyy. StartTime is the Time value one
                        // sample before the entry's index, and only for NewDateWithTime with a
                        // non-zero index. EndTime is the Time value at the index for every type
                        // except NewDateOnly. For an index of 5, StartTime is sample 4 and EndTime
                        // is sample 5.
                        this.dates.Add((dateItem.Date.ToString("dd/MM/yyyy"), dateItem.Type, dateItem.Type == DateTimeType.NewDateWithTime && dateItem.Index != 0 ? timeChannelDetails[0].ChannelValues[(int)dateItem.Index - 1].Item2[0] : default(double?), dateItem.Type != DateTimeType.NewDateOnly ? timeChannelDetails[0].ChannelValues[(int)dateItem.Index].Item2[0] : default(double?)));

                    }
                }

                return this.dates;
            }
        }

        internal List<(List<SessionChannelInfo> channelinfo, List<(double sessiontime, List<double> channelvalues)> data)> RecentlyQueriedDataTemporaryStorage { get; set; }
        public ADASData ADASInformations { get; set; }

        bool? isStartRecordValidationEnabledByUser = null;
        public bool? IsStartRecordValidationEnabledByUser
        {
            // Only stores a changed value; nothing else happens when it changes.
            get => this.isStartRecordValidationEnabledByUser; set
            {
                if (this.isStartRecordValidationEnabledByUser != value)
                {
                    this.isStartRecordValidationEnabledByUser = value;
                }
            }
        }

        internal bool StoreNextScanDataTemporarily { get; set; }

        public override bool HasUnevenUTCTimeJumps
        {
            // True when any GNSS indices are marked to skip or when the dates cover more than one
            // day.
            get { return (this.IndicesToSkipInGNSSGroup != null && this.IndicesToSkipInGNSSGroup.Count > 0) || this.SpanningBeyondADate(); }
        }

        public string AviFileBase { get; set; }
        public string AviFileExtension { get; set; }
        public double VideoSyncTimeOffset { get; }
        public List<string> AdditionalAviFileBases { get; set; }
        public List<string> AdditionalAviFileExtensions { get; set; }

        public Dictionary<string, string> VideoFileNames { get; }

        void IRecipient<AscFilesLoadCompletedMessage>.Receive(AscFilesLoadCompletedMessage message)
        {
            // Every registered session gets this message, so only the one whose mapping sent it
            // reacts. It then unregisters so the flags are set once.
            if ((object)message.Sender == this.AscMapping)
            {
                //The asc CSV files which are in memory and parsed/loaded are whole.
                this.AvailableSessionLevelChannels.Where(c => c.IsVbbAscChannel).ToList().ForEach(c => c.IsVbbAscChannelLoaded = true);
                WeakReferenceMessenger.Default.Unregister<AscFilesLoadCompletedMessage>(this);
            }
        }

        public override void Dispose()
        {
            // Base disposal runs before the Asc mapping is released.
            base.Dispose();

            this.AscMapping?.Dispose();
        }

        protected override void OnBeforeDispose()
        {
            base.OnBeforeDispose();
            // Removes every messenger registration for this session, so no more messages reach it
            // during disposal.
            WeakReferenceMessenger.Default.UnregisterAll(this);
        }
    }
}
