/*
 * Keeps a set of session video files in step with a replay driver that moves through UTC time.
 * FileList is built lazily from each loaded session's map of video time to UTC time, and each
 * VideoItem covers one file's UTC range. CurrentPositionsChanged marks items active when the
 * driver's position for their session falls inside that range, pauses items that leave it and
 * starts the next ones. Video position reports flow through VideoControl_PositionChanged, which
 * converts them to UTC and pushes them to the driver. SetPositionAt goes the other way and seeks
 * active videos to sync times read from channel records, and AdjustMatrix lays the active videos
 * out in a grid chosen to leave the least unused area at 16:9.
 */
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using MelmevoCommand = Melmevo.Core.Win.MelmevoCommand;

#nullable disable
namespace Melmevo.VBOXTestSuite.PluginBase.Video
{
  /// <summary>
  /// Owned by a PluginViewModelBase whose replay driver, graph view model and session infos it
  /// reads throughout.
  /// </summary>
  public class VideoAreaViewmodel : INotifyPropertyChanged, IDisposable
  {
    /// <summary>
    /// True while no synchronised playback runs. It starts true, is cleared when OnPlay starts
    /// items and by non-initial SetPositionAt calls, and is set again by Stopped,
    /// SessionLoadedOrRemoved and CurrentPositionsChanged when nothing is left to play.
    /// </summary>
    private bool stopped = true;
    private bool visible;
    /// <summary>
    /// Last position requested by SetPositionAt while hidden. Only the newest one is kept, and it
    /// is replayed and cleared when Visible becomes true.
    /// </summary>
    private PositionsChangedEventArgs positionSetWhenInvisible;
    private PluginViewModelBase parent;
    /// <summary>
    /// Cached x-axis mode that decides how GetFirstPoints and CurrentPositionsChanged pick start
    /// items. OnPlay compares it with the graph's current mode to detect a change.
    /// </summary>
    private Graph.eXAxixPositioningMode xAxisMode = Graph.eXAxixPositioningMode.None;
    /// <summary>
    /// Raised once after each rebuild of FileList.
    /// </summary>
    internal Action FileListChanged;
    private MelmevoCommand playCommand;
    private MelmevoCommand pauseCommand;
    private MelmevoCommand stopCommand;
    /// <summary>
    /// UTC time last pushed to the replay driver from a video position. 0 means nothing has been
    /// pushed since the last OnPlay, which lets the next report start the driver.
    /// </summary>
    private double lastSynchronusedTime;
    /// <summary>
    /// Single-slot lock shared by VideoEndReached, which waits up to 2 seconds, and SetPositionAt,
    /// which gives up at once, so an end-of-file switch and a seek never run together.
    /// </summary>
    private SemaphoreSlim videoPlayLock = new SemaphoreSlim(1);
    /// <summary>
    /// Size of the video area used by the grid layout; a width of 0 keeps every video in one row.
    /// </summary>
    private double videoAreaWidth;
    private double videoAreaHeight;
    /// <summary>
    /// Backing cache for FileList, where null means not built yet. CanPlay, CanPause, IsPlaying and
    /// NotPlaying read it directly, so they never trigger a build.
    /// </summary>
    private List<VideoItem> fileList;
    /// <summary>
    /// Called after each layout with the number of rows and columns the grid needs, or 0 and 0 when
    /// no video is active.
    /// </summary>
    internal Action<int, int> GridRowsColumnsChanged;

    public VideoAreaViewmodel(PluginViewModelBase parent) => this.parent = parent;

    /// <summary>
    /// Keys of the parent's sessions that report video, in dictionary order; empty when the parent
    /// or its session map is null.
    /// </summary>
    private List<string> AvailableVideoSessions
    {
      get
      {
        return this.parent?.SessionInfos == null ? new List<string>() : this.parent.SessionInfos.Where<KeyValuePair<string, PluginLevelSessionInfo>>(c => c.Value.Session.HasVideo).Select<KeyValuePair<string, PluginLevelSessionInfo>, string>(d => d.Key).ToList<string>();
      }
    }

    /// <summary>
    /// Builds the start positions used after stop or reload. In UtcTime mode every item sharing the
    /// earliest start across all sessions contributes a position, so later-starting sessions get
    /// none. Otherwise each video session gets its own earliest item start, and sessions with no
    /// items are left out.
    /// </summary>
    private PositionsChangedEventArgs GetFirstPoints()
    {
      if (this.xAxisMode == Graph.eXAxixPositioningMode.UtcTime)
      {
        double minUtcTime = this.FileList.Min<VideoItem>(c => c.UtcStartTimeIncludingDay);
        return new PositionsChangedEventArgs(this.FileList.Where<VideoItem>(c => c.UtcStartTimeIncludingDay == minUtcTime).ToList<VideoItem>().Select<VideoItem, PositionChangedEventArgs>(c => new PositionChangedEventArgs(c.SessionKey, c.UtcStartTimeIncludingDay)).ToList<PositionChangedEventArgs>());
      }
      List<PositionChangedEventArgs> changedEventArgsList = new List<PositionChangedEventArgs>();
      foreach (string availableVideoSession in this.AvailableVideoSessions)
      {
        string session = availableVideoSession;
        IEnumerable<VideoItem> sessionVideoItems = this.FileList.Where<VideoItem>(c => c.SessionKey == session);
        if (sessionVideoItems.Count<VideoItem>() != 0)
        {
          double utcTime = sessionVideoItems.Min<VideoItem>(c => c.UtcStartTimeIncludingDay);
          changedEventArgsList.Add(new PositionChangedEventArgs(session, utcTime));
        }
      }
      return new PositionsChangedEventArgs(changedEventArgsList);
    }

    /// <summary>
    /// Converts a position in a video file to UTC using the session's map for that file. It returns
    /// null with videoItem null when the file is unknown, and returns null with videoItem set when
    /// the session or its map for the file is missing.
    /// </summary>
    private double? GetUtcTimeByVideoFileAndPosition(string videoFile, double videoPosition, out VideoItem videoItem)
    {
      videoItem = null;
      if (videoFile == null)
        return new double?();
      List<VideoItem> fileList = this.FileList;
      if (fileList == null)
        return new double?();
      videoItem = fileList.Find(c => c.File == videoFile);
      if (videoItem == null)
        return new double?();
      SessionBase session = SessionsMaster.Instance.GetSession(this.parent?.HostId, videoItem.SessionKey);
      Dictionary<float, TimeSeconds> dictionary;
      if (session?.UTCTimeByVideoTime == null || !session.UTCTimeByVideoTime.TryGetValue(videoItem.File, out dictionary) || dictionary == null)
        return new double?();
      // An exact key returns its UTC time; the position is cast to float, so it must equal the
      // stored key after that cast.
      if (dictionary.ContainsKey((float) videoPosition))
        return new double?((double) dictionary[(float) videoPosition]);
      // Both bounds start at float.MaxValue so that a bound never set is not a key. The scan stops
      // at the first key not below the position and relies on the keys enumerating in ascending
      // order.
      float lowerKey = float.MaxValue;
      float upperKey = float.MaxValue;
      foreach (float key in dictionary.Keys)
      {
        if ((double) key >= videoPosition)
        {
          upperKey = key;
          break;
        }
        lowerKey = key;
      }
      // Linear interpolation between the neighbouring keys: keys 1000 -> 50.0 and 2000 -> 51.0
      // with position 1500 give 50.0 + 1.0 * 0.5 = 50.5.
      if ((double) upperKey != (double) lowerKey && dictionary.ContainsKey(upperKey) && dictionary.ContainsKey(lowerKey))
      {
        TimeSeconds upperUtcTime = dictionary[upperKey];
        TimeSeconds lowerUtcTime = dictionary[lowerKey];
        return new double?((double) lowerUtcTime + ((double) upperUtcTime - (double) lowerUtcTime) * ((videoPosition - (double) lowerKey) / ((double) upperKey - (double) lowerKey)));
      }
      // Past the last key only lowerKey is real, so its UTC time is held; before the first key
      // only upperKey is real.
      if (dictionary.ContainsKey(lowerKey))
        return new double?((double) dictionary[lowerKey]);
      return dictionary.ContainsKey(upperKey) ? new double?((double) dictionary[upperKey]) : new double?();
    }

    /// <summary>
    /// An item is active when its session's driver time lies in [start, end), or in [start, end]
    /// for an item flagged LastItem. With start 100 and end 200, time 200 is active only for a last
    /// item. No position for the session, or a position at its maximum time, leaves the item
    /// inactive.
    /// </summary>
    private void CheckAndSetVideoItemActiveStatus(VideoItem item)
    {
      bool isActive = false;
      if (this.parent.TheReplayDriver.CurrentPositions != null)
      {
        PositionChangedEventArgs currentPosition = this.parent.TheReplayDriver.CurrentPositions.Positions.Find(c => c.SessionName == item.SessionKey);
        if (currentPosition != null && !currentPosition.IsMaxTime)
          isActive = item.UtcStartTimeIncludingDay <= currentPosition.Time && (item.UtcEndTimeIncludingDay > currentPosition.Time && !item.LastItem || item.UtcEndTimeIncludingDay >= currentPosition.Time && item.LastItem);
      }
      item.Active = isActive;
    }

    public ICommand PlayCommand
    {
      get
      {
        if (this.playCommand == null)
          this.playCommand = new MelmevoCommand(new MelmevoCommand.ICommandOnExecute(this.OnPlay), new MelmevoCommand.ICommandOnCanExecute(this.CanPlay));
        return (ICommand) this.playCommand;
      }
    }

    /// <summary>
    /// Starts every active item. A changed x-axis mode or no active item first runs OnStop, which
    /// stops the driver or rewinds to the first points, and then looks for an active item again. If
    /// none is found, nothing plays and stopped keeps its value.
    /// </summary>
    private void OnPlay(object parameter)
    {
      Graph.eXAxixPositioningMode positioningMode = this.parent.GraphVM.GetXAxisPositioningMode();
      bool xAxisModeChanged = positioningMode != this.xAxisMode;
      this.xAxisMode = positioningMode;
      // Zeroing this makes the first position report after play push its time to the driver and,
      // while videos play, start the driver.
      this.lastSynchronusedTime = 0.0;
      VideoItem videoItem = this.FileList?.Find(c => c.Active);
      if (xAxisModeChanged || videoItem == null)
      {
        this.OnStop(null);
        videoItem = this.FileList?.Find(c => c.Active);
      }
      if (videoItem != null)
      {
        this.stopped = false;
        this.FileList.Where<VideoItem>(c => c.Active).ToList<VideoItem>().ForEach(d => d.PlayCommand?.Execute(null));
      }
    }

    /// <summary>
    /// Playing is never allowed while a session loads. Otherwise the active item, or failing that
    /// the first item, decides through its own PlayCommand; with no built list or no items, playing
    /// is disabled.
    /// </summary>
    private bool CanPlay(object parameter)
    {
      if (this.parent?.IsSessionLoading ?? false)
        return false;
      VideoItem videoItem = this.fileList?.Find(c => c.Active);
      if (videoItem == null)
      {
        List<VideoItem> fileList = this.fileList;
        videoItem = fileList != null ? fileList.FirstOrDefault<VideoItem>() : (VideoItem) null;
      }
      if (videoItem != null)
        return videoItem.PlayCommand?.CanExecute(parameter) ?? false;
      return false;
    }

    public MelmevoCommand PauseCommand
    {
      get
      {
        if (this.pauseCommand == null)
          this.pauseCommand = new MelmevoCommand(new MelmevoCommand.ICommandOnExecute(this.OnPause), new MelmevoCommand.ICommandOnCanExecute(this.CanPause));
        return this.pauseCommand;
      }
    }

    /// <summary>
    /// Only an active item's PauseCommand decides; with no active item, pausing is disabled.
    /// </summary>
    private bool CanPause(object parameter)
    {
      VideoItem videoItem = this.fileList?.Find(c => c.Active);
      if (videoItem != null)
        return videoItem.PauseCommand?.CanExecute(parameter) ?? false;
      return false;
    }

    /// <summary>
    /// Pauses by stopping the replay driver with Stop(true) while it plays. The videos are not
    /// paused here; Paused is the method that pauses each item.
    /// </summary>
    private void OnPause(object parameter)
    {
      if (!this.parent.TheReplayDriver.IsPlaying)
        return;
      this.parent.TheReplayDriver.Stop(true);
    }

    /// <summary>
    /// Drops both callbacks so the view model no longer calls its listeners.
    /// </summary>
    public void Dispose()
    {
      this.GridRowsColumnsChanged = (Action<int, int>) null;
      this.FileListChanged = (Action) null;
    }

    /// <summary>
    /// Pauses each item whose PauseCommand can run; a null list is skipped.
    /// </summary>
    internal void Paused()
    {
      this.FileList?.ForEach(c =>
      {
        if (c.PauseCommand == null || !c.PauseCommand.CanExecute(null))
          return;
        c.PauseCommand.Execute(null);
      });
    }

    public MelmevoCommand StopCommand
    {
      get
      {
        if (this.stopCommand == null)
          this.stopCommand = new MelmevoCommand(new MelmevoCommand.ICommandOnExecute(this.OnStop), new MelmevoCommand.ICommandOnCanExecute(this.CanStop));
        return this.stopCommand;
      }
    }

    /// <summary>
    /// Prefers stopping the driver with Stop(false). Only when the driver cannot stop and playback
    /// is still marked as running does it reset locally through Stopped.
    /// </summary>
    private void OnStop(object parameter)
    {
      if (this.parent.TheReplayDriver.CanStop())
        this.parent.TheReplayDriver.Stop(false);
      else if (!this.stopped)
        this.Stopped();
    }

    /// <summary>
    /// Marks playback stopped, pauses all items and rewinds the driver to GetFirstPoints. The early
    /// return on an empty list also keeps GetFirstPoints from taking the minimum of no items.
    /// </summary>
    internal void Stopped()
    {
      this.stopped = true;
      if (this.FileList.Count == 0)
        return;
      foreach (VideoItem file in this.FileList)
      {
        if (file.PauseCommand != null && file.PauseCommand.CanExecute(null))
          file.PauseCommand.Execute(null);
      }
      // The rewind runs on a thread-pool task after a 100 ms sleep, so it completes after this
      // method has returned and off the calling thread.
      Task.Run((Action) (() =>
      {
        Thread.Sleep(100);
        this.parent.TheReplayDriver.MoveToPosition(this.GetFirstPoints(), true, true, true);
      }));
    }

    /// <summary>
    /// Stop is enabled only while playback is marked as running.
    /// </summary>
    private bool CanStop(object parameter) => !this.stopped;

    /// <summary>
    /// IsPlaying and NotPlaying are not exact opposites. With no built list both are false; with an
    /// empty list IsPlaying is false and NotPlaying is true.
    /// </summary>
    public bool IsPlaying
    {
      get
      {
        List<VideoItem> fileList = this.fileList;
        return fileList != null && fileList.Any<VideoItem>(c => c.IsPlaying);
      }
    }

    public bool NotPlaying
    {
      get
      {
        List<VideoItem> fileList = this.fileList;
        return fileList != null && fileList.All<VideoItem>(c => !c.IsPlaying);
      }
    }

    internal bool InVisibilitySetManually { get; set; }

    public bool Visible
    {
      get => this.visible;
      internal set
      {
        if (this.visible == value)
          return;
        // Becoming visible during playback restarts it synchronously on the UI dispatcher: the
        // driver is stopped with Stop(true) and PlayCommand runs again, all before the new value
        // is stored.
        if (value && this.parent.TheReplayDriver.IsPlaying)
          Core.Win.Helper.ApplicationCurrentDispatcher.Invoke((Action) (() =>
          {
            if (!this.parent.TheReplayDriver.CanStop() || !this.PlayCommand.CanExecute(null))
              return;
            this.parent.TheReplayDriver.Stop(true);
            this.PlayCommand.Execute(null);
          }));
        this.visible = value;
        PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
        if (propertyChanged != null)
          propertyChanged.Raise((object) this, nameof (Visible));
        // Hiding during playback pauses the videos but does not touch the driver.
        if (!value && this.IsPlaying)
          this.Paused();
        // A position deferred while hidden is applied later through BeginInvoke and then cleared.
        if (this.positionSetWhenInvisible == null || !value)
          return;
        Core.Win.Helper.ApplicationCurrentDispatcher.BeginInvoke((Delegate) (Action) (() =>
        {
          this.SetPositionAt(this.positionSetWhenInvisible, false);
          this.positionSetWhenInvisible = (PositionsChangedEventArgs) null;
        }));
      }
    }

    /// <summary>
    /// Steps every item whose step command can run, active or not; backward stepping below follows
    /// the same pattern.
    /// </summary>
    internal void MoveOneStepForward()
    {
      if (this.FileList.Count == 0)
        return;
      foreach (VideoItem file in this.FileList)
      {
        if (file.MoveOneStepForwardCommand != null && file.MoveOneStepForwardCommand.CanExecute(null))
          file.MoveOneStepForwardCommand.Execute(null);
      }
    }

    internal void MoveOneStepBackward()
    {
      if (this.FileList.Count == 0)
        return;
      foreach (VideoItem file in this.FileList)
      {
        if (file.MoveOneStepBackwardCommand != null && file.MoveOneStepBackwardCommand.CanExecute(null))
          file.MoveOneStepBackwardCommand.Execute(null);
      }
    }

    /// <summary>
    /// A click toggles playback: it pauses when any item plays, otherwise it starts play if
    /// allowed. Nothing happens without videos.
    /// </summary>
    internal void MouseDownOnVideo()
    {
      if (!this.HasVideo)
        return;
      if (this.IsPlaying)
        this.PauseCommand?.Execute(null);
      else if (this.NotPlaying && this.PlayCommand != null && this.PlayCommand.CanExecute(null))
        this.PlayCommand.Execute(null);
    }

    /// <summary>
    /// Handles the end of one file and gives up silently if the lock is not free within 2 seconds.
    /// For an active item it snaps the driver's time for that session to the item's end and lets
    /// CurrentPositionsChanged pick what plays next.
    /// </summary>
    internal void VideoEndReached(string file)
    {
      if (!this.videoPlayLock.Wait(2000))
        return;
      try
      {
        VideoItem videoItem = this.FileList.Find(c => c.File == file);
        if (videoItem != null)
        {
          // Returning here still releases the lock through finally, and it also skips the stop
          // handling below.
          if (!videoItem.Active)
            return;
          this.parent.TheReplayDriver.AdjustPlayBackUtcTime(videoItem.SessionKey, new double?(videoItem.UtcEndTimeIncludingDay));
          this.CurrentPositionsChanged(videoItem);
        }
      }
      finally
      {
        this.videoPlayLock.Release();
      }
      // Stopped can be true here when CurrentPositionsChanged found nothing left to play. Pending
      // UI work is then pumped at background priority before the driver is stopped and the videos
      // are seeked to the driver's positions as an initial position, which keeps stopped set.
      if (!this.stopped)
        return;
      CommandHelper.DoEvents(DispatcherPriority.Background);
      if (this.parent.TheReplayDriver.CanStop())
        this.parent.TheReplayDriver.Stop(false);
      this.SetPositionAt(this.parent.TheReplayDriver.CurrentPositions, true);
    }

    /// <summary>
    /// Reacts to a player's position report. Reports are ignored when stopped, or when the player
    /// is not playing and the change was not a manual frame adjustment.
    /// </summary>
    internal void VideoControl_PositionChanged(
      string file,
      long time,
      bool isCurrentlyPlaying,
      bool videoPositionManuallyAdjustedFromVideoFrame)
    {
      if (!isCurrentlyPlaying && !videoPositionManuallyAdjustedFromVideoFrame || this.stopped)
        return;
      bool endReached = false;
      // -1 is handled as a reset: the driver moves to the first points and the active items are
      // recomputed.
      if (time == -1L)
      {
        if (this.FileList == null || this.FileList.Count == 0)
          return;
        this.parent.TheReplayDriver.MoveToPosition(this.GetFirstPoints(), true, false, true);
        this.CurrentPositionsChanged();
      }
      else
      {
        double? synchronisationTimeByVideoPosition = this.GetUtcTimeByVideoFileAndPosition(file, (double) time, out VideoItem videoItem);
        if (!synchronisationTimeByVideoPosition.HasValue)
          return;
        double? utcTimeAtPosition = synchronisationTimeByVideoPosition;
        double utcEndTimeIncludingDay = videoItem.UtcEndTimeIncludingDay;
        // Reaching the item's UTC end pauses it and hands over to VideoEndReached; a position
        // before the item's sync start is ignored.
        if (utcTimeAtPosition.GetValueOrDefault() >= utcEndTimeIncludingDay && utcTimeAtPosition.HasValue)
        {
          videoItem.PauseCommand?.Execute(null);
          endReached = true;
        }
        else if ((double) time < videoItem.VideoSyncTimeStart)
          return;
        if (endReached)
        {
          this.VideoEndReached(file);
        }
        else
        {
          this.CurrentPositionsChanged();
          double utcTime = synchronisationTimeByVideoPosition.Value;
          // Throttles driver updates while the driver plays. After the first sync a report is
          // skipped unless it is more than 5.0 ahead, so last 100.0 with 103.2 is skipped and
          // 105.5 is pushed; a backward jump gives a negative difference and is skipped too.
          // Before the first sync only a time of 0 is skipped. When the driver is not playing,
          // every report is pushed.
          if (this.parent.TheReplayDriver.IsPlaying && (this.lastSynchronusedTime != 0.0 || utcTime == 0.0) && (utcTime - this.lastSynchronusedTime <= 5.0 || this.lastSynchronusedTime == 0.0))
            return;
          this.parent.TheReplayDriver.AdjustPlayBackUtcTime(videoItem.SessionKey, new double?(synchronisationTimeByVideoPosition.Value), videoPositionManuallyAdjustedFromVideoFrame);
          // On the first sync since play, with videos running, the driver is started at the
          // video's time so both advance together.
          if (this.IsPlaying && this.lastSynchronusedTime == 0.0 && this.parent.TheReplayDriver.CanPlay())
            this.parent.TheReplayDriver.Play(videoItem.SessionKey, new double?(synchronisationTimeByVideoPosition.Value));
          this.lastSynchronusedTime = utcTime;
        }
      }
    }

    /// <summary>
    /// Recomputes which items are active from the driver's positions, then starts or pauses items
    /// to match. videoJustEndedPlaying names a file that reached its end; it, and every LastItem
    /// item when it is a last item, are forced inactive instead of recomputed. Playback continues
    /// when any item was playing or an item just ended.
    /// </summary>
    private void CurrentPositionsChanged(VideoItem videoJustEndedPlaying = null)
    {
      bool activeSetChanged = false;
      List<VideoItem> fileList = this.FileList;
      bool playing;
      if (fileList == null)
      {
        playing = false;
      }
      else
      {
        playing = fileList.Any<VideoItem>(c => c.IsPlaying);
      }
      bool continuePlaying = playing || videoJustEndedPlaying != null;
      List<VideoItem> videoItemsJustEndedPlaying = new List<VideoItem>();
      List<VideoItem> itemsLeftRangeWhilePlaying = new List<VideoItem>();
      if (this.FileList != null)
      {
        foreach (VideoItem file in this.FileList)
        {
          bool active = file.Active;
          if (file == videoJustEndedPlaying)
          {
            file.Active = false;
            videoItemsJustEndedPlaying.Add(file);
          }
          else if (videoJustEndedPlaying != null && videoJustEndedPlaying.LastItem && file.LastItem)
          {
            file.Active = false;
            videoItemsJustEndedPlaying.Add(file);
          }
          else
            this.CheckAndSetVideoItemActiveStatus(file);
          // Items that were active and playing but fell out of range are paused below. Any change
          // of the active set triggers a new layout.
          if (active && !file.Active && file.IsPlaying)
            itemsLeftRangeWhilePlaying.Add(file);
          if (active != file.Active)
            activeSetChanged = true;
        }
      }
      List<Tuple<VideoItem, double>> nextItemsToPlayWithStartTime = new List<Tuple<VideoItem, double>>();
      // When those pauses leave nothing playing, the earliest-starting active item is queued at
      // the video time matching its session's current UTC, or at -1 when none matches.
      if (itemsLeftRangeWhilePlaying.Count > 0)
      {
        itemsLeftRangeWhilePlaying.ForEach(c =>
        {
          c.PauseCommand.Execute(null);
          c.IsPlaying = false;
        });
        if (this.FileList.All<VideoItem>(c => !c.IsPlaying))
        {
          VideoItem videoItem = this.FileList.Where<VideoItem>(c => c.Active).OrderBy<VideoItem, double>(c => c.UtcStartTimeIncludingDay).FirstOrDefault<VideoItem>();
          if (videoItem != null)
          {
            double? syncTimeForUtcTime = this.GetSyncTimeForUtcTime(videoItem);
            nextItemsToPlayWithStartTime.Add(new Tuple<VideoItem, double>(videoItem, syncTimeForUtcTime.HasValue ? syncTimeForUtcTime.Value : -1.0));
          }
        }
      }
      if (videoItemsJustEndedPlaying.Count > 0)
        videoItemsJustEndedPlaying.ForEach(d =>
        {
          if (!d.PauseCommand.CanExecute(null))
            return;
          d.PauseCommand.Execute(null);
        });
      // Active items not yet playing and not just ended are queued at the video time matching
      // their session's current UTC.
      if (continuePlaying)
      {
        this.FileList.Where<VideoItem>(c => c.Active && !c.IsPlaying && !videoItemsJustEndedPlaying.Contains(c)).ToList<VideoItem>().ForEach(c =>
        {
          double? syncTimeForUtcTime = this.GetSyncTimeForUtcTime(c);
          nextItemsToPlayWithStartTime.Add(new Tuple<VideoItem, double>(c, syncTimeForUtcTime.HasValue ? syncTimeForUtcTime.Value : -1.0));
        });
        if (this.FileList.All<VideoItem>(c => !c.IsPlaying))
        {
          // With nothing queued, a follow-on item is searched. In UtcTime mode it is the earliest
          // item starting at or after the first session's current time; otherwise it is the next
          // item of the ended file's session starting at or after that file's end. The driver
          // jumps to that item's start, and the item is queued at its sync start.
          if (nextItemsToPlayWithStartTime.Count == 0)
          {
            VideoItem videoItem = null;
            if (this.xAxisMode == Graph.eXAxixPositioningMode.UtcTime)
            {
              double curUtcTime = this.parent.TheReplayDriver.CurrentPositions.Positions.Select<PositionChangedEventArgs, double>(c => c.Time).FirstOrDefault<double>();
              videoItem = this.FileList.Where<VideoItem>(c => c.UtcStartTimeIncludingDay >= curUtcTime && !videoItemsJustEndedPlaying.Contains(c)).OrderBy<VideoItem, double>(c => c.UtcStartTimeIncludingDay).FirstOrDefault<VideoItem>();
            }
            else if (videoJustEndedPlaying != null)
            {
              videoItem = this.FileList.Where<VideoItem>(c => c.UtcStartTimeIncludingDay >= videoJustEndedPlaying.UtcEndTimeIncludingDay && c.SessionKey == videoJustEndedPlaying.SessionKey).OrderBy<VideoItem, double>(c => c.UtcStartTimeIncludingDay).FirstOrDefault<VideoItem>();
              if (videoItem == videoJustEndedPlaying)
                videoItem = null;
            }
            if (videoItem != null)
            {
              this.parent.TheReplayDriver.AdjustPlayBackUtcTime(videoItem.SessionKey, new double?(videoItem.UtcStartTimeIncludingDay));
              nextItemsToPlayWithStartTime.Add(new Tuple<VideoItem, double>(videoItem, videoItem.VideoSyncTimeStart));
            }
          }
          // Nothing to play ends playback, and this return skips the command requery and layout
          // below.
          if (nextItemsToPlayWithStartTime.Count == 0)
          {
            this.stopped = true;
            return;
          }
        }
      }
      if (nextItemsToPlayWithStartTime.Count > 0)
      {
        // Each queued item is seeked, forced active and played; forcing it active counts as a
        // change of the active set.
        foreach (Tuple<VideoItem, double> tuple in nextItemsToPlayWithStartTime)
        {
          tuple.Item1.TimeInMilliSeconds = tuple.Item2;
          bool active = tuple.Item1.Active;
          tuple.Item1.Active = true;
          if (!active)
            activeSetChanged = true;
          tuple.Item1.PlayCommand.Execute(null);
        }
      }
      // Asks WPF to query CanExecute again so the play, pause and stop commands reflect the new
      // state.
      CommandManager.InvalidateRequerySuggested();
      if (!activeSetChanged)
        return;
      this.AdjustMatrix();
    }

    /// <summary>
    /// Seeks active videos to the sync times recorded at the given positions. While hidden the
    /// request is only stored, and settingInitialPosition true leaves the stopped flag untouched.
    /// </summary>
    internal void SetPositionAt(PositionsChangedEventArgs args, bool settingInitialPosition = false)
    {
      if (!this.Visible)
      {
        this.positionSetWhenInvisible = args;
      }
      else
      {
        if (!settingInitialPosition)
          this.stopped = false;
        this.xAxisMode = this.parent.GraphVM.GetXAxisPositioningMode();
        // The lock is tried without waiting, so a seek arriving during VideoEndReached or another
        // seek is dropped. Null args return inside try, so the lock is still released.
        if (!this.videoPlayLock.Wait(0))
          return;
        try
        {
          if (args == null)
            return;
          // Active flags are refreshed first because only active items are seeked below.
          this.CurrentPositionsChanged();
          foreach (PositionChangedEventArgs position in args.Positions)
          {
            if (this.parent.SessionInfos.ContainsKey(position.SessionName))
            {
              PluginLevelSessionInfo pluginLevelSessionInfo = this.parent.SessionInfos[position.SessionName];
              bool hasVideoNaming;
              if (pluginLevelSessionInfo.Session is IVideoSupportingSession session && !string.IsNullOrEmpty(session.AviFileBase) && !string.IsNullOrEmpty(session.AviFileExtension))
              {
                hasVideoNaming = true;
              }
              else
              {
                hasVideoNaming = false;
                pluginLevelSessionInfo = null;
              }
              PositionChangedEventArgs e = null;
              // When more than one session exists, a session without video file naming is replaced
              // by the first session that has it, positioned at that session's graph cursor time.
              // A lone session without naming gets no seek.
              if (!hasVideoNaming && this.parent.SessionInfos.Count > 1)
              {
                PluginLevelSessionInfo info = this.parent.SessionInfos.FirstOrDefault<KeyValuePair<string, PluginLevelSessionInfo>>(c => c.Value.Session is IVideoSupportingSession ses && !string.IsNullOrEmpty(ses.AviFileBase) && !string.IsNullOrEmpty(ses.AviFileExtension)).Value;
                if (info != null)
                {
                  e = new PositionChangedEventArgs(info.SessionKey, this.parent.GraphVM.GetUtcTimeOfCursor(info.Session));
                  pluginLevelSessionInfo = info;
                }
              }
              else if (hasVideoNaming)
                e = position;
              if (e != null)
              {
                ChannelsRecord recordAt = this.parent.GetRecordAt(e);
                if (recordAt != null)
                {
                  MelmevoChannel videoCh = recordAt.GetMelmevoChannelAndValue(pluginLevelSessionInfo.Session, VBoxChannel.VideoFileName, this.parent);
                  if (videoCh != null)
                  {
                    double? channelValue = recordAt.GetChannelValue(VBoxChannel.VideoSyncTime, this.parent);
                    List<(MelmevoChannel, double?)> valueTupleList = new List<(MelmevoChannel, double?)>()
                    {
                      (videoCh, channelValue)
                    };
                    // Further video channels are numbered from 2, with the number appended to the
                    // file name and sync time channel names. They are read until one is missing,
                    // so one record can seek several videos.
                    int videoChannelNumber = 2;
                    string inputChannelName = VBoxChannel.VideoFileName.ToString() + videoChannelNumber.ToString();
                    videoCh = recordAt.GetMelmevoChannelAndValue(pluginLevelSessionInfo.Session, inputChannelName, this.parent);
                    while (videoCh != null)
                    {
                      channelValue = recordAt.GetChannelValue(VBoxChannel.VideoSyncTime.ToString() + videoChannelNumber.ToString(), this.parent);
                      valueTupleList.Add((videoCh, channelValue));
                      ++videoChannelNumber;
                      inputChannelName = VBoxChannel.VideoFileName.ToString() + videoChannelNumber.ToString();
                      videoCh = recordAt.GetMelmevoChannelAndValue(pluginLevelSessionInfo.Session, inputChannelName, this.parent);
                    }
                    foreach ((MelmevoChannel Ch, double? Value) in valueTupleList)
                    {
                      // An integral channel value is used as the file index after rounding. A
                      // fractional one triggers GetRecordAt with its extra flag and is then used
                      // unrounded.
                      double rhs = Math.Round(Ch.Value);
                      if ((double) Ch.Value != rhs)
                      {
                        this.parent.GetRecordAt(e, true);
                        rhs = Ch.Value;
                      }
                      string file = (pluginLevelSessionInfo.Session as IVideoSupportingSession).GetFileNameFromAVIIndex(Ch, rhs);
                      VideoItem videoItem = this.FileList.FirstOrDefault<VideoItem>(c => c.File == file && c.Active);
                      // Only an active item for the resolved file that has a sync time present is
                      // seeked.
                      if (videoItem != null && Value.HasValue)
                      {
                        double videoTime = Value.Value;
                        videoItem.TimeInMilliSeconds = videoTime;
                      }
                    }
                  }
                }
              }
            }
          }
        }
        finally
        {
          this.videoPlayLock.Release();
        }
      }
    }

    /// <summary>
    /// Stores the new size and lays the videos out again.
    /// </summary>
    internal void VideoAreaSizeChanged(double width, double height)
    {
      this.videoAreaWidth = width;
      this.videoAreaHeight = height;
      this.AdjustMatrix();
    }

    /// <summary>
    /// Built on first read once the host has sessions, the parent has session infos and no session
    /// is loading; until then it returns null. An empty result is cached as an empty list, and
    /// FileListChanged fires after each build.
    /// </summary>
    public List<VideoItem> FileList
    {
      get
      {
        if (this.fileList == null && SessionsMaster.Instance.GetSessions(this.parent.HostId).Count != 0 && (this.parent?.SessionInfoList != null && this.parent.SessionInfoList.Count != 0 && !this.parent.IsSessionLoading))
        {
          this.fileList = new List<VideoItem>();
          List<string> filesInOrder = this.parent.ParentWindowViewModel.FilesInOrder;
          // Sessions follow the parent window's FilesInOrder when it is given. Keys with no
          // matching info map to null and are skipped by the check below.
          IEnumerable<PluginLevelSessionInfo> pluginLevelSessionInfos = filesInOrder != null ? filesInOrder.Select<string, PluginLevelSessionInfo>(d => this.parent.SessionInfoList.Find(c => c.SessionKey == d)).ToList<PluginLevelSessionInfo>() : (IEnumerable<PluginLevelSessionInfo>) this.parent.SessionInfoList;
          foreach (PluginLevelSessionInfo pluginLevelSessionInfo in pluginLevelSessionInfos)
          {
            if (pluginLevelSessionInfo?.Session != null && pluginLevelSessionInfo.Session.IsLoaded)
            {
              double maxMaxUtcTime = 0.0;
              // One item is added per video file of a loaded session, covering the minimum and
              // maximum UTC and video times of that file's map.
              foreach (KeyValuePair<string, Dictionary<float, TimeSeconds>> keyValuePair in pluginLevelSessionInfo.Session.UTCTimeByVideoTime)
              {
                TimeSeconds minUtcTime = keyValuePair.Value.Min<KeyValuePair<float, TimeSeconds>, TimeSeconds>(c => c.Value);
                TimeSeconds maxUtcTime = keyValuePair.Value.Max<KeyValuePair<float, TimeSeconds>, TimeSeconds>(c => c.Value);
                float minVideoTime = keyValuePair.Value.Min<KeyValuePair<float, TimeSeconds>>(c => c.Key);
                float maxVideoTime = keyValuePair.Value.Max<KeyValuePair<float, TimeSeconds>>(c => c.Key);
                if ((double) maxUtcTime > maxMaxUtcTime)
                  maxMaxUtcTime = (double) maxUtcTime;
                this.fileList.Add(new VideoItem(pluginLevelSessionInfo, keyValuePair.Key, (double) minUtcTime, (double) maxUtcTime, minVideoTime, maxVideoTime));
              }
              // After each session the LastItem flag is recomputed over every item added so far,
              // set where the item's end equals this session's latest end.
              this.fileList.ForEach(d => d.LastItem = d.UtcEndTimeIncludingDay == maxMaxUtcTime);
            }
          }
          if (this.FileListChanged != null)
            this.FileListChanged();
        }
        return this.fileList;
      }
    }

    /// <summary>
    /// Reading it can trigger the FileList build.
    /// </summary>
    internal bool HasVideo => this.FileList != null && this.FileList.Count != 0;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Resets after a session change: pauses, disposes and drops all items, and tells bindings
    /// FileList changed. It then rebuilds the list by reading FileList and rewinds the driver to
    /// its first points when any video exists.
    /// </summary>
    internal void SessionLoadedOrRemoved(bool loaded, bool rescanning)
    {
      if (this.IsPlaying)
        this.PauseCommand.Execute(null);
      this.stopped = true;
      this.fileList?.ForEach(c => c.Dispose());
      this.fileList = (List<VideoItem>) null;
      this.PropertyChanged.Raise((object) this, nameof (FileList));
      if (this.FileList == null || this.FileList.Count == 0)
        return;
      this.parent.TheReplayDriver.MoveToPosition(this.GetFirstPoints(), true, true, true);
    }

    /// <summary>
    /// Inverse of GetUtcTimeByVideoFileAndPosition: finds the video time for the driver's current
    /// UTC in the item's session by walking the file's map in order. An exact UTC match returns its
    /// key; otherwise the first entry past the target is interpolated with the previous one, so
    /// 1000 -&gt; 50.0 and 2000 -&gt; 51.0 with UTC 50.25 give 1250. Returns null when the session
    /// has no position, or when the time lies before the first entry or after the last.
    /// </summary>
    private double? GetSyncTimeForUtcTime(VideoItem item)
    {
      if (this.parent.TheReplayDriver.CurrentPositions.Positions.Find(c => c.SessionName == item.SessionKey) is PositionChangedEventArgs changedEventArgs)
      {
        double? previousUtcTime = new double?();
        double? previousVideoTime = new double?();
        Dictionary<string, Dictionary<float, TimeSeconds>> dictionary = SessionsMaster.Instance.GetSession(this.parent?.HostId, item.SessionKey).UTCTimeByVideoTime;
        foreach (float key in dictionary[item.File].Keys)
        {
          TimeSeconds timeSeconds = dictionary[item.File][key];
          if ((double) timeSeconds == changedEventArgs.Time)
            return new double?((double) key);
          if ((double) timeSeconds > changedEventArgs.Time && previousUtcTime.HasValue && previousVideoTime.HasValue)
          {
            double fraction = (changedEventArgs.Time - previousUtcTime.Value) / ((double) timeSeconds - previousUtcTime.Value);
            return new double?(previousVideoTime.Value + ((double) key - previousVideoTime.Value) * fraction);
          }
          previousUtcTime = new double?((double) timeSeconds);
          previousVideoTime = new double?((double) key);
        }
      }
      return new double?();
    }

    /// <summary>
    /// Assigns grid cells to active items, skipped while hidden or before FileList is built. The
    /// plan is sorted by GridPlan's own ordering and handed out in FileList order.
    /// </summary>
    private void AdjustMatrix()
    {
      if (!this.Visible || this.fileList == null)
        return;
      int videosCount = this.fileList.Count<VideoItem>(c => c.Active);
      List<GridPlan> plan = videosCount == 0 ? null : this.BestPlan(videosCount);
      if (plan != null)
      {
        plan.Sort();
        int planIndex = 0;
        foreach (VideoItem file in this.FileList)
        {
          if (file.Active)
          {
            GridPlan gridPlan = plan[planIndex];
            file.Row = gridPlan.Row;
            file.Col = gridPlan.Column;
            file.ColSpan = gridPlan.ColumnSpan;
            file.RowSpan = gridPlan.RowSpan;
            ++planIndex;
          }
        }
      }
      Action<int, int> rowsColumnsChanged = this.GridRowsColumnsChanged;
      if (rowsColumnsChanged == null)
        return;
      // Row and column counts are the furthest cell edges.
      rowsColumnsChanged(plan != null ? plan.Max<GridPlan>(c => c.Row + c.RowSpan) : 0, plan != null ? plan.Max<GridPlan>(c => c.Column + c.ColumnSpan) : 0);
    }

    /// <summary>
    /// Starts with all videos in one row and repeatedly calls ReArrange until every cell sits in
    /// column 0, keeping the plan with the least unused area. For 3 videos the candidates are three
    /// in a row, two above one spanning both columns, one spanning above two, and one column. Row
    /// spans stay 1 in every plan built here.
    /// </summary>
    private List<GridPlan> BestPlan(int numberOfVideos)
    {
      List<GridPlan> currentPlan = new List<GridPlan>();
      for (int index = 0; index < numberOfVideos; ++index)
        currentPlan.Add(new GridPlan()
        {
          Column = index,
          Row = 0,
          ColumnSpan = 1,
          RowSpan = 1
        });
      // Copies are kept because ReArrange changes the cells in place.
      List<GridPlan> bestPlan = this.CopyGridPlan(currentPlan);
      // A single video or an unknown width keeps the one-row plan.
      if (numberOfVideos > 1 && this.videoAreaWidth != 0.0)
      {
        double areaeOfBlackSpace = this.GetAreaeOfBlackSpace(currentPlan);
        double leastBlackSpace = areaeOfBlackSpace;
        while (!currentPlan.All<GridPlan>(c => c.Column == 0))
        {
          this.ReArrange(currentPlan);
          areaeOfBlackSpace = this.GetAreaeOfBlackSpace(currentPlan);
          if (areaeOfBlackSpace < leastBlackSpace)
          {
            leastBlackSpace = areaeOfBlackSpace;
            bestPlan = this.CopyGridPlan(currentPlan);
          }
        }
      }
      return bestPlan;
    }

    private List<GridPlan> CopyGridPlan(List<GridPlan> gridPlan)
    {
      List<GridPlan> gridPlanList = new List<GridPlan>();
      foreach (GridPlan cell in gridPlan)
        gridPlanList.Add(new GridPlan()
        {
          Row = cell.Row,
          Column = cell.Column,
          ColumnSpan = cell.ColumnSpan,
          RowSpan = cell.RowSpan
        });
      return gridPlanList;
    }

    /// <summary>
    /// Clears all column spans, then moves the bottom-most cell of the highest column to the end of
    /// the next row. Rows narrower than the widest row are then padded by widening their cells one
    /// column at a time, left to right in turn, so every row spans the same width.
    /// </summary>
    private void ReArrange(List<GridPlan> currentPlan)
    {
      int maxColumnIndex = currentPlan.Max<GridPlan>(c => c.Column);
      foreach (GridPlan gridPlan in currentPlan)
        this.ResetColumnToDefaultColumnSpan(currentPlan, gridPlan.Row, gridPlan.Column);
      int lastRowWithMaxCol = currentPlan.Where<GridPlan>(d => d.Column == maxColumnIndex).Select<GridPlan, int>(c => c.Row).Max<int>();
      GridPlan movedCell = currentPlan.FirstOrDefault<GridPlan>(c => c.Column == maxColumnIndex && c.Row == lastRowWithMaxCol);
      int targetRow = lastRowWithMaxCol + 1;
      List<GridPlan> targetRowCells = currentPlan.Where<GridPlan>(d => d.Row == targetRow).ToList<GridPlan>();
      int newColumn = targetRowCells.Count == 0 ? 0 : targetRowCells.Max<GridPlan>(c => c.Column) + 1;
      movedCell.Row = targetRow;
      movedCell.Column = newColumn;
      int maxColumn = currentPlan.Max<GridPlan>(c => c.Column);
      int maxRow = currentPlan.Max<GridPlan>(c => c.Row);
      // With only one row or one column left, no padding is needed.
      if (maxColumn <= 0 || maxRow <= 0)
        return;
      for (int row = 0; row <= maxRow; ++row)
      {
        List<GridPlan> currentPlanOfRow = currentPlan.Where<GridPlan>(c => c.Row == row).ToList<GridPlan>();
        int maxColumnOfRow = currentPlanOfRow.Max<GridPlan>(c => c.Column);
        if (maxColumnOfRow < maxColumn)
        {
          int index = maxColumn - maxColumnOfRow;
          while (index > 0)
          {
            foreach (GridPlan cell in currentPlanOfRow)
            {
              if (index > 0)
              {
                this.InsertColumnOneSpace(currentPlan, cell.Row, cell.Column);
                --index;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Widens the cell at row and col by one column and shifts the later cells in that row right;
    /// if no cell is there, nothing changes.
    /// </summary>
    private void InsertColumnOneSpace(List<GridPlan> gridPlan, int row, int col)
    {
      GridPlan widenedCell = gridPlan.FirstOrDefault<GridPlan>(c => c.Row == row && c.Column == col);
      if (widenedCell == null)
        return;
      ++widenedCell.ColumnSpan;
      foreach (GridPlan laterCell in gridPlan.Where<GridPlan>(c => c.Row == row && c.Column > col))
        ++laterCell.Column;
    }

    /// <summary>
    /// Sets the cell's span back to 1 and shifts the later cells of the row left by the removed
    /// span.
    /// </summary>
    private void ResetColumnToDefaultColumnSpan(List<GridPlan> gridPlan, int row, int col)
    {
      GridPlan cell = gridPlan.FirstOrDefault<GridPlan>(c => c.Row == row && c.Column == col);
      if (cell == null)
        return;
      int extraSpan = cell.ColumnSpan - 1;
      cell.ColumnSpan = 1;
      foreach (GridPlan laterCell in gridPlan.Where<GridPlan>(c => c.Row == row && c.Column > col))
        laterCell.Column -= extraSpan;
    }

    /// <summary>
    /// Returns the area of the video region not covered when each cell shows a 16:9 picture. The
    /// picture starts at the span's full width and shrinks one unit at a time until its height
    /// fits. For 1600 x 450, two side-by-side cells fill 800 x 450 each and leave 0, while two
    /// stacked 1600 x 225 cells shrink to 400 x 225 and leave 540000.
    /// </summary>
    private double GetAreaeOfBlackSpace(List<GridPlan> items)
    {
      int widthCells = items.Max<GridPlan>(c => c.Column + c.ColumnSpan);
      int heightCells = items.Max<GridPlan>(c => c.Row + c.RowSpan);
      double cellWidth = this.videoAreaWidth / (double) widthCells;
      double cellHeight = this.videoAreaHeight / (double) heightCells;
      double areaOfGridPlans = 0.0;
      foreach (GridPlan gridPlan in items)
      {
        double pictureWidth = (double) gridPlan.ColumnSpan * cellWidth;
        double spanHeight = (double) gridPlan.RowSpan * cellHeight;
        double width = pictureWidth * 9.0 / 16.0;
        for (; width > spanHeight; width = pictureWidth * 9.0 / 16.0)
          --pictureWidth;
        areaOfGridPlans += pictureWidth * width;
      }
      return this.videoAreaHeight * this.videoAreaWidth - areaOfGridPlans;
    }
  }
}
