using CommunityToolkit.Mvvm.Messaging;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;

namespace Melmevo.SessionManager
{
    /// <summary>
    /// A session of logged or live data: its unit, its channels and the maps from channel values to
    /// UTC time that the services fill while scanning it. Work that depends on where the data is
    /// kept is passed to the session's own extensions (in-memory or VBB file).
    /// </summary>
    public abstract partial class SessionBase : IDisposable
    {
        List<SessionChannelInfo> availableSessionLevelChannelsCache;

        /// <summary>
        /// Starts of the lines of a VBO file's comments that carry the unit's details, as
        /// "caption : value".
        /// </summary>
        protected const string SerialNumberSectionVbo = "Serial Number";
        protected const string FirmwareVersionSectionVbo = "Software Version";
        protected const string AdasModeSectionVbo = "ADAS Mode";

        /// <summary>
        /// The ADAS mode value of a target vehicle contains this.
        /// </summary>
        protected const string AdasTargetModeVboCheck = "Target";

        protected SessionBase(string hostid, string sessionKey, string sessionDisplayName, VBoxType type, byte? unitType, GpsEngineType engineType,
            byte firmWareVersion, double logRate, int gpsGroupRecordCount, List<SessionChannelInfo> availableChannels,
            string creationDateTime, TimeSeconds? startTime, TimeSeconds? endTime, UnitInformation unitInfo)
        {
            this.HostId = hostid;
            this.SessionKey = sessionKey;
            this.SessionDisplayName = sessionDisplayName;
            this.Type = type;
            this.UnitType = unitType;
            this.EngineType = engineType;
            this.FirmWareVersion = firmWareVersion;
            this.LogRate = logRate;
            this.GPSGroupRecordCount = gpsGroupRecordCount;
            this.AllAvailableChannels = availableChannels ?? new List<SessionChannelInfo>();
            this.CreationDateTime = creationDateTime;
            this.StartTime = startTime;
            this.EndTime = endTime;
            this.UnitInfo = unitInfo;
            this.LatitudeChannel = new MelmevoChannel(string.Empty, 0, VBoxChannel.Latitude);
            this.LongitudeChannel = new MelmevoChannel(string.Empty, 0, VBoxChannel.Longitude);
            // Channel names that appear more than once are told apart when the data is stored.
            this.DuplicateChannelNames = this.AllAvailableChannels.Where(c => !string.IsNullOrEmpty(c.ChannelName))
                .GroupBy(c => c.ChannelName).Where(g => g.Count() > 1).Select(g => g.Key).ToList();
        }

        public string HostId { get; }

        public string SessionKey { get; internal set; }

        public string SessionDisplayName { get; set; }

        /// <summary>
        /// The file the session was read from (its key for file sessions).
        /// </summary>
        public string CurrentFileName => this.SessionKey;

        public List<(string tagLabel, double tagTime)> AudioTags { get; } = new List<(string tagLabel, double tagTime)>();

        public VBoxType Type { get; }

        public byte? UnitType { get; }

        public GpsEngineType EngineType { get; }

        public byte FirmWareVersion { get; }

        public double LogRate { get; internal set; }

        public int GPSGroupRecordCount { get; internal set; }

        public string CreationDateTime { get; }

        public TimeSeconds? StartTime { get; internal set; }

        public TimeSeconds? EndTime { get; internal set; }

        public UnitInformation UnitInfo { get; }

        public string UnitCaption => this.UnitInfo?.GetUnitCaption(this.Type) ?? this.Type.ToString();

        public virtual string SerialNumber => this.UnitInfo?.SerialNumber?.ToString() ?? string.Empty;

        public virtual string FirmwareString => this.FirmWareVersion.ToString();

        public abstract bool HasVideo { get; }

        private bool disabled;

        /// <summary>
        /// Whether the session's data can't be read now (its file's drive was removed); set by the
        /// host when the drive goes and comes back. A VBB session also finds it from its drive.
        /// </summary>
        public virtual bool IsDisabled
        {
            get => this.disabled;
            set => this.disabled = value;
        }

        public virtual bool HasUnevenUTCTimeJumps => false;

        Color? colour;
        /// <summary>The session's colour; none until the session is first shown.</summary>
        public Color? Colour
        {
            get => this.colour;
            set
            {
                if (this.colour != value)
                {
                    this.colour = value;
                    WeakReferenceMessenger.Default.Send(new Messages.SessionColourChangedMessage { Sender = this });
                }
            }
        }

        /// <summary>
        /// Set when the user changed the session, so it is saved before it is closed.
        /// </summary>
        public bool IsModified { get; set; }

        internal bool SessionSavingAttemptWaitingInQueue { get; set; }

        /// <summary>
        /// Every channel, including the context-based and replaced channels the tests add.
        /// </summary>
        public List<SessionChannelInfo> AllAvailableChannels { get; }

        internal List<SessionChannelInfo> AvailableSessionLevelChannelsCache => this.AvailableSessionLevelChannels;

        /// <summary>
        /// The channels of the session itself: all channels but the context-based and replaced ones.
        /// Kept until ClearChannelsCache.
        /// </summary>
        public List<SessionChannelInfo> AvailableSessionLevelChannels
        {
            get
            {
                if (this.availableSessionLevelChannelsCache == null)
                {
                    this.availableSessionLevelChannelsCache = this.AllAvailableChannels.Where(c => !c.IsContextBasedChannel && !c.IsReplacedChannel).ToList();
                }

                return this.availableSessionLevelChannelsCache;
            }
        }

        internal void ClearChannelsCache()
        {
            this.availableSessionLevelChannelsCache = null;
        }

        internal List<string> DuplicateChannelNames { get; }

        public MelmevoChannel LatitudeChannel { get; set; }

        public MelmevoChannel LongitudeChannel { get; set; }

        public bool InvertLongitude { get; set; }

        public bool IsTargetVehicle { get; internal set; }

        public bool IsSubjectVehicle { get; internal set; }

        public string TargetVehicleName { get; internal set; }

        /// <summary>
        /// Names of the other vehicles whose position differences the session carries.
        /// </summary>
        public List<string> OtherVehiclesAvailable { get; internal set; }

        public bool HasImu { get; internal set; }

        public (MelmevoChannel accelX, MelmevoChannel accelY, MelmevoChannel accelZ, MelmevoChannel heading, MelmevoChannel rollRate, MelmevoChannel pitchRate, MelmevoChannel yawRate) ImuChannels { get; internal set; }

        public double? GpsLatency { get; internal set; }

        public bool HasVariableGPSLogRate { get; internal set; }

        public double MinimumTimeInterval { get; internal set; }

        public double TotalDistanceTravelledInMetres { get; internal set; }

        /// <summary>
        /// Seconds from the first to the last record, 0 while either is unknown.
        /// </summary>
        public double TotalElapsedTimeInSeconds => this.StartTime.HasValue && this.EndTime.HasValue ? (double)this.EndTime.Value - (double)this.StartTime.Value : 0;

        /// <summary>
        /// UTC time (including day) and day of the first record fit to start a test.
        /// </summary>
        internal (double utcTimeIncludingDay, double day)? ValidRecordStartPoint { get; set; }

        internal ISessionStartValidator SessionStartValidator { get; set; }

        internal (SessionChannelInfo eta, SessionChannelInfo distance, SessionChannelInfo longAccel, SessionChannelInfo latAccel, SessionChannelInfo RelativeHeight, SessionChannelInfo ROT) CalculatedChannels { get; set; }

        internal Ecef? ReferenceEcefForPositions { get; set; }

        internal Geodetic? ReferenceLatLongForPositions { get; set; }

        internal Dictionary<TimeSeconds, Position> PositionsByUtcTime { get; set; }

        public Dictionary<TimeSeconds, TimeSeconds> UTCTimeByElapsedTime { get; } = new Dictionary<TimeSeconds, TimeSeconds>();

        public Dictionary<DistanceMetres, TimeSeconds> UTCTimeByDistance { get; } = new Dictionary<DistanceMetres, TimeSeconds>();

        public Dictionary<string, Dictionary<float, TimeSeconds>> UTCTimeByVideoTime { get; } = new Dictionary<string, Dictionary<float, TimeSeconds>>();

        public Dictionary<string, Dictionary<double, TimeSeconds>> UTCTimeByPluginDefinedLinearChannelValue { get; } = new Dictionary<string, Dictionary<double, TimeSeconds>>();

        /// <summary>
        /// The channels added for a test context (context id at the end of their key).
        /// </summary>
        public List<SessionChannelInfo> GetContextBasedChannels(string contextId)
        {
            return this.AllAvailableChannels.Where(c => c.IsContextBasedChannel && !c.IsReplacedChannel && c.ChannelKey.EndsWith(SessionChannelInfo.ContextSpecificChannelKeyPart + contextId)).ToList();
        }

        public SessionChannelInfo GetContextBasedChannel(string contextId, MelmevoChannel channel)
        {
            return this.GetContextBasedChannels(contextId).Find(c => c.ChannelKey.StartsWith(channel.GetKey() + "_|_"));
        }

        /// <summary>
        /// The channels that replace a session channel for a test context.
        /// </summary>
        public List<SessionChannelInfo> GetReplacedChannels(string contextId)
        {
            return this.AllAvailableChannels.Where(c => c.IsReplacedChannel && c.ChannelKey.EndsWith(contextId)).ToList();
        }

        /// <summary>
        /// Adds a session channel for the given key unless the session already has one.
        /// </summary>
        public void AddChannelDefinition(string channelKey, MelmevoChannel channel)
        {
            if (!this.AllAvailableChannels.Any(c => c.ChannelKey == channelKey))
            {
                this.AllAvailableChannels.Add(new SessionChannelInfo(channelKey, channel, true, false, null, null));
                this.ClearChannelsCache();
            }
        }

        /// <summary>
        /// Adds a channel of the GNSS group, for a test context when one is given.
        /// </summary>
        public void AddChannelInGpsGroup(MelmevoChannel channel, string contextId = null)
        {
            var key = channel.GetKey() + (!string.IsNullOrEmpty(contextId) ? SessionChannelInfo.ContextSpecificChannelKeyPart + contextId : string.Empty);
            if (!this.AllAvailableChannels.Any(c => c.ChannelKey == key))
            {
                this.AllAvailableChannels.Add(new SessionChannelInfo(key, channel, false, false, contextId, null));
                this.ClearChannelsCache();
            }
        }

        /// <summary>
        /// Heading channels in order of preference: dual antenna, then IMU, then GNSS heading.
        /// </summary>
        public IEnumerable<SessionChannelInfo> GetAllHeadingChannels()
        {
            foreach (var name in new[] { ChannelNames.TrueHeading, ChannelNames.TrueHeading2, ChannelNames.HeadingImu, ChannelNames.HeadingImu2 })
            {
                var channel = this.AvailableSessionLevelChannels.Find(c => string.Compare(c.ChannelKey, name, true) == 0);
                if (channel != null)
                {
                    yield return channel;
                }
            }

            var gnssHeading = this.AvailableSessionLevelChannels.Find(c => c.StandardChannel == VBoxChannel.Heading);
            if (gnssHeading != null)
            {
                yield return gnssHeading;
            }
        }

        /// <summary>
        /// The value of the first heading channel that has a reading in the record. A channel that
        /// once gave a non-zero value is trusted from then on, so its later zero readings count.
        /// </summary>
        internal double? GetBestHeadingChannelValue(ChannelsRecord record)
        {
            foreach (var channel in this.GetAllHeadingChannels())
            {
                var value = record.GetChannelValue(channel);
                if (!value.HasValue || (value.Value == 0 && !channel.ChannelHasNonZerovalue))
                {
                    continue;
                }

                channel.ChannelHasNonZerovalue = true;
                return value;
            }

            return null;
        }

        public SessionChannelInfo GetSessionChannelInfo(MelmevoChannel channel, string contextId = null)
        {
            switch (this)
            {
                case VbbSession vbb:
                    return VbbSessionExtension.GetSessionChannelInfo(vbb, channel, contextId);
                case OnlineSession online:
                    return OnlineSessionExtension.GetSessionChannelInfo(online, channel, contextId);
                default:
                    return InMemorySessionBaseExtension.GetSessionChannelInfo((InMemorySessionBase)this, channel, contextId);
            }
        }

        public IEnumerable<ChannelsRecord> GetAllRecords(List<MelmevoChannel> channelsRequired = null)
        {
            return this is VbbSession vbb
                ? VbbSessionExtension.GetAllRecords(vbb, channelsRequired)
                : InMemorySessionBaseExtension.GetAllRecords((InMemorySessionBase)this, channelsRequired);
        }

        /// <summary>
        /// The record at a time (UTC including the day) of a file or an in-memory session, interpolated
        /// between the records around it when asked.
        /// </summary>
        public ChannelsRecord GetRecordAt(double utcTimeIncludingDay, List<MelmevoChannel> channelsRequired = null, bool interpolateifRequired = true, bool dontApplyVbbTimeOffset = false)
        {
            if (this is VbbSession vbb)
            {
                return VbbSessionExtension.GetRecordAt(vbb, utcTimeIncludingDay, channelsRequired, interpolateifRequired, dontApplyVbbTimeOffset);
            }

            double? upperRecordTime = null;
            double? lowerRecordTime = null;
            return InMemorySessionBaseExtension.GetRecordAt((InMemorySessionBase)this, utcTimeIncludingDay, ref upperRecordTime, ref lowerRecordTime, channelsRequired, interpolateifRequired);
        }

        public ChannelsRecord GetRecordAt(double utcTimeIncludingDay, VBoxChannel standardChannels)
        {
            return GetRecordAt(utcTimeIncludingDay, ToChannelList(standardChannels));
        }

        /// <summary>The records from one time to another (UTC including the day); null bounds leave that end open.</summary>
        public IEnumerable<ChannelsRecord> GetRecordsInRange(double? startTimeIncludingDay, double? endTimeIncludingDay, List<MelmevoChannel> channelsRequired = null, bool fetchValuesUptoOrOneRecordBeyondEndTime = false)
        {
            return this is VbbSession vbb
                ? VbbSessionExtension.GetRecordsInRange(vbb, startTimeIncludingDay, endTimeIncludingDay, channelsRequired, fetchValuesUptoOrOneRecordBeyondEndTime)
                : InMemorySessionBaseExtension.GetRecordsInRange((InMemorySessionBase)this, startTimeIncludingDay, endTimeIncludingDay, channelsRequired, fetchValuesUptoOrOneRecordBeyondEndTime);
        }

        /// <summary>One channel for each standard channel set in the flags; null (all channels) when none is set.</summary>
        private static List<MelmevoChannel> ToChannelList(VBoxChannel standardChannels)
        {
            if (standardChannels == VBoxChannel.None)
            {
                return null;
            }

            return Enum.GetValues(typeof(VBoxChannel)).Cast<VBoxChannel>()
                .Where(c => c != VBoxChannel.None && ((ulong)c & ((ulong)c - 1)) == 0 && (standardChannels & c) == c)
                .Distinct()
                .Select(c => new MelmevoChannel(string.Empty, 0, c))
                .ToList();
        }

        internal IEnumerable<ChannelsRecord> GetAllRecordsOneTime()
        {
            return this is VbbSession vbb
                ? VbbSessionExtension.GetAllRecordsOneTime(vbb)
                : InMemorySessionBaseExtension.GetAllRecordsOneTime((InMemorySessionBase)this);
        }

        public Dictionary<TimeSeconds, Position> GetPositions(out Dictionary<string, Dictionary<TimeSeconds, Position>> positionsForOtherVehicles)
        {
            return this is VbbSession vbb
                ? VbbSessionExtension.GetPositions(vbb, out positionsForOtherVehicles)
                : InMemorySessionBaseExtension.GetPositions((InMemorySessionBase)this, out positionsForOtherVehicles);
        }

        public bool IsVB3iS()
        {
            return this is VbbSession vbb ? VbbSessionExtension.IsVB3iS(vbb) : InMemorySessionBaseExtension.IsVB3iS((InMemorySessionBase)this);
        }

        public SessionBase RemoveChannel(string channelKey)
        {
            if (this is VbbSession vbb)
            {
                VbbSessionExtension.RemoveChannel(vbb, channelKey);
            }
            else
            {
                InMemorySessionBaseExtension.RemoveChannel((InMemorySessionBase)this, channelKey);
            }

            return this;
        }

        protected virtual void OnBeforeDispose()
        {
        }

        /// <summary>True for a session read from a file (not one logged online).</summary>
        public bool IsFile => this is IFileSession;

        /// <summary>
        /// Held for reading while the session's data is drawn; closing the session waits for the
        /// drawing to let go, and drawing that cannot have it skips the session.
        /// </summary>
        public ReaderWriterLockSlim SessionCloseLock { get; } = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        public virtual void Dispose()
        {
            this.SessionCloseLock.EnterWriteLock();
            try
            {
                this.OnBeforeDispose();
            }
            finally
            {
                this.SessionCloseLock.ExitWriteLock();
            }
        }
    }
}
