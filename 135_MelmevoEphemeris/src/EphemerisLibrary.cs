/*
 * Keeps a local cache of GPS navigation data that arrives from a TCP or UDP message client, and
 * works out which satellites have a complete navigation message. Client events bring decoded
 * ephemerides, raw subframes, ionospheric/UTC data and server cache info. The handlers store newer
 * data under one shared lock, retire ephemerides from old two-hour slots and recompute the set of
 * active satellites. Consumers read snapshots of that cache, and a debounced event fires about a
 * second after an accepted ephemeris change. The client is created on a background task, so the
 * client fields and IsInitialised are set some time after the constructor returns.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Net;
using Microsoft.Extensions.Logging;
using Melmevo.DataTypes;
using Melmevo.Gnss.Receiver.Client;
using Melmevo.Gnss.Receiver.Common;
using Melmevo.Gnss.Receiver.Common.Data;
using Melmevo.Gnss.Receiver.Common.EventArgs;
using Melmevo.Gnss.Receiver.Common.ServerMessages;

using Timer = System.Timers.Timer;

namespace Melmevo.Ephemeris;

public class EphemerisLibrary : IDisposable
{
    protected readonly ILogger Logger;

    protected TcpMessageClient TcpMessageClient;
    protected UdpMessageClient UdpMessageClient;

    /// <summary>
    /// Only the first configured address is used, and Enumerable.First throws when the list is
    /// empty.
    /// </summary>
    protected IPAddress ServerIPAddress => servers.First();

    /// <summary>
    /// Guards all cache writes, the page bookkeeping and the completeness checks. Nested calls,
    /// such as UpdateActiveGpsSatIds calling GpsNavMessageComplete, take it again while it is
    /// already held.
    /// </summary>
    private readonly SyncLock gpsSubframeLock = new("Raw GPS subframe acquisition lock", 200);
    private readonly List<IPAddress> servers;

    /// <summary>
    /// Starts at -1 so the first page received at any index is never mistaken for a repeat of the
    /// page just before it.
    /// </summary>
    private int lastSubframe4PageIndex = -1;
    private int lastSubframe5PageIndex = -1;
    /// <summary>
    /// Highest two-hour slot accepted so far; any ephemeris whose slot is lower is rejected.
    /// </summary>
    private int currentSlotIndex;

    /// <summary>
    /// A week has 84 two-hour slots: 7 days × 12 slots per day, which is 604800 s / 7200 s.
    /// </summary>
    private const int SlotsInWeek = 84;
    private const int SlotLengthSeconds = 7200;
    private const int NumEphemerisSubframes = 3;

    /// <summary>
    /// These flags latch: pages are never cleared, so once every page slot is filled the flag stays
    /// true.
    /// </summary>
    private bool allSubframe4PagesReceived;
    private bool allSubframe5PagesReceived;

    protected ServerCacheInfoMessage latestServerCacheInfo;

    private readonly ReceiverCache _ephemerisCache = new();
    /// <summary>
    /// Keyed by the 0-based satellite index; the value is the 1-based ID that ActiveGpsSatIds
    /// exposes.
    /// </summary>
    private readonly ConcurrentDictionary<int, int> activeGpsSatIds = new();

    private DateTime _ephemerisLastReceived = DateTime.MinValue;
    private DateTime _ephemerisLastAccepted = DateTime.MinValue;
    private DateTime _ephemerisLastRejected = DateTime.MinValue;
    /// <summary>
    /// A 0/1 flag switched with Interlocked so that only one delayed GpsEphemeridesUpdated
    /// notification is pending at a time.
    /// </summary>
    private int gpsEphemeridesUpdatedScheduled;
    private Timer _noEphemerisLogTimer;
    private readonly SingleCallGuard disposeGuard = new();

    public bool IsInitialised;

    /// <summary>
    /// A null server array gives an empty list. Event handlers are attached only when the
    /// background InitialiseTcpMessageClient finishes.
    /// </summary>
    public EphemerisLibrary(ILogger logger, IPAddress[] ephemerisServers = null)
    {
        Logger = logger;
        servers = new List<IPAddress>(ephemerisServers ?? []);
        Logger.LogInformation("Starting TCP ephemeris client");
        Task.Run(InitialiseTcpMessageClient);
    }

    /// <summary>
    /// The UDP client listens on the multicast end point, and the server list is copied only to
    /// back ServerIPAddress.
    /// </summary>
    public EphemerisLibrary(ILogger logger, IPAddress[] ephemerisServers, IPEndPoint ephemerisMulticastEndPoint)
    {
        Logger = logger;
        servers = new List<IPAddress>(ephemerisServers);
        Logger.LogInformation("Starting UDP ephemeris client");
        Task.Run(() => InitialiseUdpMessageClient(ephemerisServers, ephemerisMulticastEndPoint));
    }

    /// <summary>
    /// ConcurrentDictionary.Values returns a snapshot, so the IDs reflect the moment of the call.
    /// </summary>
    public IEnumerable<int> ActiveGpsSatIds => activeGpsSatIds.Values;

    /// <summary>
    /// A new dictionary is built on every access, with the timestamps stripped off. Each read
    /// therefore copies the whole map, and later changes to the cache do not show up in a result
    /// already obtained.
    /// </summary>
    public ReadOnlyDictionary<int, GpsEphemeris> GpsEphemerides => new(new Dictionary<int, GpsEphemeris>(_ephemerisCache.GpsEphemerides.Select(x => new KeyValuePair<int, GpsEphemeris>(x.Key, x.Value.Data)).ToList()));

    /// <summary>
    /// Null until the first iono/UTC message has been stored.
    /// </summary>
    public GpsIonosphericData GpsIonosphericData => _ephemerisCache.GpsIonosphericData?.Data;

    public GpsUtcData GpsUtcData => _ephemerisCache.GpsUtcData?.Data;

    public event EventHandler GpsEphemeridesUpdated;
    public event EventHandler GpsIonUtcUpdated;

    /// <summary>
    /// Arguments are 1-based. For subframes 4 and 5, satId is ignored and pageId selects the stored
    /// page (pageId 1 reads the page stored with PageIndex 0). Otherwise the lookup is
    /// EphemerisSubframes[satId-1][subframeId-1]; for example, satId 7 and subframe 2 read [6][1].
    /// It returns null when nothing is stored.
    /// </summary>
    public byte[] RequestGpsSubframe(in int satId, in int subframeId, in int pageId = 0)
    {
        using (gpsSubframeLock.Lock())
        {
            if (subframeId == 4)
            {
                return _ephemerisCache.Subframe4Pages[pageId - 1]?.Data;
            }
            if (subframeId == 5)
            {
                return _ephemerisCache.Subframe5Pages[pageId - 1]?.Data;
            }
            if (_ephemerisCache.EphemerisSubframes.TryGetValue(satId - 1, out var subframes))
            {
                return subframes[subframeId - 1]?.Data;
            }
            return null;
        }
    }

    /// <summary>
    /// Virtual, so a subclass can supply a different client.
    /// </summary>
    protected virtual TcpMessageClient CreateTcpMessageClient()
    {
        return new TcpMessageClient(Logger, ServerIPAddress);
    }

    /// <summary>
    /// Handlers are attached before IsInitialised is set, so a caller that waits on the flag sees a
    /// wired client.
    /// </summary>
    private void InitialiseTcpMessageClient()
    {
        TcpMessageClient = CreateTcpMessageClient();

        TcpMessageClient.GpsEphemeridesReceived += OnEphemerisReceived;
        TcpMessageClient.GpsSubframeReceived += OnGpsSubframeReceived;
        TcpMessageClient.GpsIonUtcReceived += OnIonUtcReceived;
        TcpMessageClient.ServerCacheInfoReceived += MessageClient_ServerCacheInfoReceived;

        InitialiseNoEphemerisLogTimer();

        IsInitialised = true;
    }

    private void InitialiseUdpMessageClient(IPAddress[] ephemerisServers, IPEndPoint ephemerisMulticastEndPoint)
    {
        UdpMessageClient = new UdpMessageClient(Logger, ephemerisMulticastEndPoint);

        UdpMessageClient.GpsEphemeridesReceived += OnEphemerisReceived;
        UdpMessageClient.GpsSubframeReceived += OnGpsSubframeReceived;
        UdpMessageClient.GpsIonUtcReceived += OnIonUtcReceived;
        UdpMessageClient.ServerCacheInfoReceived += MessageClient_ServerCacheInfoReceived;

        InitialiseNoEphemerisLogTimer();

        IsInitialised = true;
    }

    /// <summary>
    /// Fires every minute on a thread-pool thread until Dispose stops it.
    /// </summary>
    private void InitialiseNoEphemerisLogTimer()
    {
        _noEphemerisLogTimer = new Timer(TimeSpan.FromMinutes(1))
        {
            AutoReset = true
        };
        _noEphemerisLogTimer.Elapsed += LogEphemerisStats;
        _noEphemerisLogTimer.Start();
    }

    /// <summary>
    /// Warns only when nothing has been accepted in the last minute. Because the stamps start at
    /// DateTime.MinValue, it warns every minute until the first ephemeris is accepted.
    /// </summary>
    private void LogEphemerisStats(object sender, System.Timers.ElapsedEventArgs e)
    {
        if (DateTime.UtcNow - _ephemerisLastAccepted > TimeSpan.FromMinutes(1))
        {
            Logger.LogWarning("Ephemeris received stats since last logged:\nLast received {LastReceived}\nLast accepted {LastAccepted}\nLast rejected {LastRejected}", _ephemerisLastReceived, _ephemerisLastAccepted, _ephemerisLastRejected);
        }
    }

    private void MessageClient_ServerCacheInfoReceived(object sender, ServerCacheInfoEventArgs e)
    {
        // Stored for subclasses through the protected field; this class only logs it.
        latestServerCacheInfo = e.ServerCacheInfoMessage;
        if (Logger.IsEnabled(LogLevel.Debug))
        {
            Logger.LogDebug("Received CacheInfo message\n\tEphemerisCount {EphemerisCount}\n\tCount P1-P3 {CountOfSubFrames1To3Pages}\n\tCount P4 {CountOfSubFrame4Pages}\n\tCount P5 {CountOfSubFrame5Pages}\n",
                latestServerCacheInfo.EphemerisCount,
                latestServerCacheInfo.CountOfSubFrames1to3Pages,
                latestServerCacheInfo.CountOfSubFrame4Pages,
                latestServerCacheInfo.CountOfSubFrame5Pages);
        }
    }

    private void UnsubscribeMessageClient()
    {
        // Unsubscribe events
        if (TcpMessageClient != null)
        {
            TcpMessageClient.GpsEphemeridesReceived -= OnEphemerisReceived;
            TcpMessageClient.GpsSubframeReceived -= OnGpsSubframeReceived;
            TcpMessageClient.GpsIonUtcReceived -= OnIonUtcReceived;
        }
        if (UdpMessageClient != null)
        {
            UdpMessageClient.GpsEphemeridesReceived -= OnEphemerisReceived;
            UdpMessageClient.GpsSubframeReceived -= OnGpsSubframeReceived;
            UdpMessageClient.GpsIonUtcReceived -= OnIonUtcReceived;
        }
    }

    private void OnIonUtcReceived(object sender, GpsIonUtcReceivedEventArgs e)
    {
        // Captured before the cache is written, so the full recompute below runs only on the
        // message that first completes the iono/UTC pair.
        var previouslyMissingIonUtc = _ephemerisCache.GpsIonosphericData == null || _ephemerisCache.GpsUtcData == null;

        try
        {
            if (Logger.IsEnabled(LogLevel.Debug))
            {
                Logger.LogDebug("UTC/IONO received");
            }
        }
        catch
        {
        }

        // Update cache time stamp only if received data is newer
        if (_ephemerisCache.GpsIonosphericData == null || _ephemerisCache.GpsIonosphericData.TimeStamp < e.TimeStamp)
        {
            _ephemerisCache.GpsIonosphericData = new TimeStamped<GpsIonosphericData>(e.TimeStamp, e.IonosphericData);
        }

        // Update cache time stamp only if received data is newer
        if (_ephemerisCache.GpsUtcData == null || _ephemerisCache.GpsUtcData.TimeStamp < e.TimeStamp)
        {
            _ephemerisCache.GpsUtcData = new TimeStamped<GpsUtcData>(e.TimeStamp, e.UtcData);
        }

        // Only recompute after iono+UTC are available for the first time (after this, they never un-arrive).
        // Ephemeris arrivals already update the mask via OnEphemerisReceived; doing a full
        // UpdateActiveGpsSatIds() here is O(slots × subframes) under gpsSubframeLock and floods on
        // multi-PRN deploys.
        if (previouslyMissingIonUtc)
        {
            UpdateActiveGpsSatIds();
        }

        // Raised for every message, even when neither value was newer than the cached one.
        GpsIonUtcUpdated?.Invoke(this, EventArgs.Empty);
    }

    private void OnEphemerisReceived(object sender, EphemerisReceivedEventArgs e)
    {
        // Recorded before validation, so invalid messages still count as received in the stats
        // log.
        _ephemerisLastReceived = DateTime.UtcNow;
        if (!e.IsValid())
        {
            Logger.LogDebug("Invalid ephemeris {ESatIndex}", e.SatIndex + 1);
            return;
        }

        var updated = false;
        using (gpsSubframeLock.Lock())
        {
            if (e.GnssEphemeris is GpsEphemeris gpsEphemeris)
            {
                // The whole acceptance decision, slot retirement and store happen under the lock,
                // so concurrent client events cannot interleave slot changes.
                var slotIndex = Get2hSlotIndex(gpsEphemeris);
                // Accepts the ephemeris when its slot is not older than the current slot and no
                // non-null entry with an equal or newer timestamp exists for the satellite.
                if (slotIndex >= (currentSlotIndex) &&
                    (!_ephemerisCache.GpsEphemerides.ContainsKey(gpsEphemeris.Index) ||
                     _ephemerisCache.GpsEphemerides[gpsEphemeris.Index] == null ||
                     _ephemerisCache.GpsEphemerides[gpsEphemeris.Index].TimeStamp < e.TimeStamp))
                {
                    // When the slot moves forward, entries more than one slot behind are dropped,
                    // keeping the current and previous slots. For example, moving to slot 100
                    // removes entries in slot 98 or lower.
                    if (slotIndex > currentSlotIndex)
                    {
                        currentSlotIndex = slotIndex;
                        var invalidEphemDataList = _ephemerisCache.GpsEphemerides.Values.Where(eph => Get2hSlotIndex(eph.Data) < (slotIndex - 1)).Select(ephimeris => ephimeris.Data.Index).ToArray();
                        foreach (var ephDataIndex in invalidEphemDataList)
                        {
                            if (_ephemerisCache.GpsEphemerides.TryRemove(ephDataIndex, out var exisitingEphem))
                            {
                                if (Logger.IsEnabled(LogLevel.Debug))
                                {
                                    Logger.LogDebug("Retire ephemeris {DataId} toe {DataTimeOfApplicability} IODE {DataIssueOfDataEphemeris} timeStamp", exisitingEphem.Data.Id, exisitingEphem.Data.TimeOfApplicability, exisitingEphem.Data.IssueOfDataEphemeris);
                                }
                            }
                        }
                    }
                    if (Logger.IsEnabled(LogLevel.Debug))
                    {
                        Logger.LogDebug("Accept ephemeris {GpsEphemerisId} toe {GpsEphemerisTimeOfApplicability} IODE {GpsEphemerisIssueOfDataEphemeris}", gpsEphemeris.Id, gpsEphemeris.TimeOfApplicability, gpsEphemeris.IssueOfDataEphemeris);
                    }
                    // -1 stands for no stored entry. A repeated IODE still counts as accepted, but
                    // it leaves the stored entry and its timestamp unchanged and does not trigger
                    // a notification.
                    var issueOfDataEphemeris = _ephemerisCache.GpsEphemerides.TryGetValue(gpsEphemeris.Index, out var existingGpsEphemeris) ? existingGpsEphemeris.Data.IssueOfDataEphemeris : -1;
                    if (gpsEphemeris.IssueOfDataEphemeris != issueOfDataEphemeris)
                    {
                        _ephemerisCache.GpsEphemerides[gpsEphemeris.Index] = new TimeStamped<GpsEphemeris>(e.TimeStamp, gpsEphemeris);
                        //UpdateActiveGpsSatIds() will recurse on all subframes, so we only update this sat
                        UpdateActiveGpsSatIds(gpsEphemeris.Index);
                        updated = true;
                    }
                    _ephemerisLastAccepted = DateTime.UtcNow;
                }
                else
                {
                    _ephemerisLastRejected = DateTime.UtcNow;
                    if (Logger.IsEnabled(LogLevel.Debug))
                    {
                        Logger.LogDebug("Reject ephemeris {GpsEphemerisId} toe {GpsEphemerisTimeOfApplicability} IODE {GpsEphemerisIssueOfDataEphemeris} timeStamp {TimeStamp}", gpsEphemeris.Id, gpsEphemeris.TimeOfApplicability, gpsEphemeris.IssueOfDataEphemeris, e.TimeStamp);
                    }
                }
            }
        }

        // The first change in a window schedules a full recompute and the event one second later,
        // and later changes in that second are folded into it. The flag is cleared before the work
        // runs, so changes arriving during the work schedule another pass.
        if (updated && Interlocked.CompareExchange(ref gpsEphemeridesUpdatedScheduled, 1, 0) == 0)
        {
            Task.Delay(1000).ContinueWith(_ =>
            {
                gpsEphemeridesUpdatedScheduled = 0;
                UpdateActiveGpsSatIds();
                GpsEphemeridesUpdated?.Invoke(this, EventArgs.Empty);
            });
        }
    }

    /// <summary>
    /// Slot = week × 84 + (toe + 3600) / 7200, using integer division, so each slot is centred on
    /// an even hour. For example, week 2000 with toe 3599 gives 168000 + 0, and toe 3600 gives
    /// 168001. A toe of 604799 gives 84, which equals slot 0 of the next week, so numbering stays
    /// continuous.
    /// </summary>
    private static int Get2hSlotIndex(GpsEphemeris gpsEphemeris)
    {
        return (gpsEphemeris.WeekOfApplicability * SlotsInWeek) + ((gpsEphemeris.TimeOfApplicability + 3600) / SlotLengthSeconds);
    }

    private void OnGpsSubframeReceived(object sender, GpsSubframeReceivedEventArgs e)
    {
        using (gpsSubframeLock.Lock())
        {
            // SubframeIndex is 0-based, so cases 4 and 5 are the paged subframes and every other
            // value is treated as ephemeris subframes 1–3.
            switch (e.SubframeIndex + 1)
            {
                case 4:
                    // A page is skipped when its index matches the page just stored for this
                    // subframe, and it replaces a stored page only with a strictly newer
                    // timestamp.
                    if (e.PageIndex != lastSubframe4PageIndex)
                    {
                        if (_ephemerisCache.Subframe4Pages[e.PageIndex] == null || e.TimeStamp > _ephemerisCache.Subframe4Pages[e.PageIndex].TimeStamp)
                        {
                            _ephemerisCache.Subframe4Pages[e.PageIndex] = new TimeStamped<byte[]>(e.TimeStamp, e.SubframeData);
                            lastSubframe4PageIndex = e.PageIndex;
                            if (!allSubframe4PagesReceived)
                            {
                                // Checked only until every page is present; after that the flag
                                // latches, and one full recompute runs at that moment.
                                allSubframe4PagesReceived = _ephemerisCache.Subframe4Pages.All(page => page != null);
                                if (allSubframe4PagesReceived)
                                {
                                    if (Logger.IsEnabled(LogLevel.Debug))
                                    {
                                        Logger.LogDebug("All subframe 4 pages received");
                                    }
                                    UpdateActiveGpsSatIds();
                                }
                            }
                        }
                    }
                    break;
                case 5:
                    if (e.PageIndex != lastSubframe5PageIndex)
                    {
                        if (_ephemerisCache.Subframe5Pages[e.PageIndex] == null || e.TimeStamp > _ephemerisCache.Subframe5Pages[e.PageIndex].TimeStamp)
                        {
                            _ephemerisCache.Subframe5Pages[e.PageIndex] = new TimeStamped<byte[]>(e.TimeStamp, e.SubframeData);
                            lastSubframe5PageIndex = e.PageIndex;
                            if (!allSubframe5PagesReceived)
                            {
                                allSubframe5PagesReceived = _ephemerisCache.Subframe5Pages.All(page => page != null);
                                if (allSubframe5PagesReceived)
                                {
                                    if (Logger.IsEnabled(LogLevel.Debug))
                                    {
                                        Logger.LogDebug("All subframe 5 pages received");
                                    }
                                    UpdateActiveGpsSatIds();
                                }
                            }
                        }
                    }
                    break;
                default:
                    // The three-slot array is created on first use. Subframes 1–3 overwrite their
                    // slot whatever the timestamp, and then only this satellite is re-evaluated.
                    if (!_ephemerisCache.EphemerisSubframes.TryGetValue(e.SatIndex, out var subframes))
                    {
                        subframes = new TimeStamped<byte[]>[NumEphemerisSubframes];
                        _ephemerisCache.EphemerisSubframes[e.SatIndex] = subframes;
                    }
                    subframes[e.SubframeIndex] = new TimeStamped<byte[]>(e.TimeStamp, e.SubframeData);
                    UpdateActiveGpsSatIds(e.SatIndex);
                    break;
            }
        }
    }

    /// <summary>
    /// Re-evaluates every satellite that is active, has raw subframes or has a decoded ephemeris,
    /// in ascending order so the enable/disable logs come out sorted. Nothing becomes active until
    /// both iono and UTC data are cached.
    /// </summary>
    private void UpdateActiveGpsSatIds()
    {
        using (gpsSubframeLock.Lock())
        {
            if (_ephemerisCache.GpsIonosphericData == null || _ephemerisCache.GpsUtcData == null)
            {
                return;
            }
            var satIndexes = activeGpsSatIds.Keys.Concat(_ephemerisCache.EphemerisSubframes.Keys)
                .Concat(_ephemerisCache.GpsEphemerides.Keys).Distinct();
            foreach (var satIndex in satIndexes.Order())
            {
                if (GpsNavMessageComplete(satIndex))
                {
                    if (!activeGpsSatIds.ContainsKey(satIndex))
                    {
                        activeGpsSatIds[satIndex] = satIndex + 1;
                        if (Logger.IsEnabled(LogLevel.Debug))
                        {
                            Logger.LogDebug("Enable sat {SatIndex:d2}", satIndex + 1);
                        }
                    }
                }
                else if (activeGpsSatIds.TryRemove(satIndex, out _) && Logger.IsEnabled(LogLevel.Debug))
                {
                    Logger.LogDebug("Disable sat {SatIndex:d2}", satIndex + 1);
                }
            }
        }
    }

    /// <summary>
    /// The same rule as the full recompute, applied to one satellite index.
    /// </summary>
    private void UpdateActiveGpsSatIds(int satIndex)
    {
        using (gpsSubframeLock.Lock())
        {
            if (_ephemerisCache.GpsIonosphericData == null || _ephemerisCache.GpsUtcData == null)
            {
                return;
            }
            if (GpsNavMessageComplete(satIndex))
            {
                if (!activeGpsSatIds.ContainsKey(satIndex))
                {
                    activeGpsSatIds[satIndex] = satIndex + 1;
                    if (Logger.IsEnabled(LogLevel.Debug))
                    {
                        Logger.LogDebug("Enable sat {SatIndex:d2}", satIndex + 1);
                    }
                }
            }
            else if (activeGpsSatIds.TryRemove(satIndex, out _) && Logger.IsEnabled(LogLevel.Debug))
            {
                Logger.LogDebug("Disable sat {SatIndex:d2}", satIndex + 1);
            }
        }
    }

    /// <summary>
    /// A satellite is complete only when it has a decoded ephemeris, all three raw subframes 1–3
    /// and every subframe 4 and 5 page. Only ephemerides are ever removed here, through slot
    /// retirement, so that is how a satellite drops back out.
    /// </summary>
    private bool GpsNavMessageComplete(int satIndex)
    {
        using (gpsSubframeLock.Lock())
        {
            var subFrameOk = _ephemerisCache.GpsEphemerides.ContainsKey(satIndex) &&
                             _ephemerisCache.EphemerisSubframes.TryGetValue(satIndex, out var subframes) && subframes.All(subframe => subframe != null);

            return subFrameOk && allSubframe4PagesReceived && allSubframe5PagesReceived;
        }
    }
    #region IDisposable Support

    /// <summary>
    /// True after the first Dispose call.
    /// </summary>
    public bool IsDisposed => disposeGuard.AlreadyCalled;

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The guard makes every call after the first do nothing. The timer stops first, which ends the
    /// stats logging. Handlers are detached before the clients are disposed, so events raised
    /// during teardown no longer reach this object.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposeGuard.CheckAlreadyCalled())
        {
            return;
        }
        if (disposing)
        {
            // Dispose managed state
            _noEphemerisLogTimer?.Stop();
            _noEphemerisLogTimer?.Dispose();

            UnsubscribeMessageClient();

            TcpMessageClient?.Dispose();
            UdpMessageClient?.Dispose();
        }
    }

    #endregion
}
