using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Melmevo.DataSource;
using Melmevo.DataTypes.Win;
using Melmevo.FileRoutines;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.Utilities;
using Melmevo.WPF.Controls;

namespace Melmevo.VBOXTestSuite.PluginBase.DataCalibration;

/// <summary>
/// A straightforward implementation of a calibration that can be shared equally by all 
/// existing plugins
/// </summary>
public partial class CalibrationToPerform : IComparable<CalibrationToPerform>, INotifyPropertyChanged
{
    #region Fields

    /// <summary>
    /// The calibration name and settings
    /// </summary>
    private readonly Calibration calibration;
    /// <summary>
    /// The channels that will be calibrated
    /// </summary>
    private readonly List<CalibrationChannel> channelsToCalibrate;

    /// <summary>
    /// The run order of the calibration
    /// </summary>
    private int order;
    /// <summary>
    /// The total runs required to complete this calibration
    /// </summary>
    private readonly int totalRuns;
    /// <summary>
    /// The current run number
    /// </summary>
    private int partCount;
    /// <summary>
    /// The title displaying on the progress bar
    /// </summary>
    private string calibrationTitle;
    /// <summary>
    /// The text displaying on the progress bar
    /// </summary>
    private string calibrationText;
    /// <summary>
    /// The text describing the direction to travel
    /// </summary>
    private string calibrationDirectionalText1;
    /// <summary>
    /// The text describing the direction to travel
    /// </summary>
    private string calibrationDirectionalText2;

    /// <summary>
    /// Whether the calibration requires 2 runs and travels in 2 directions
    /// </summary>
    private readonly bool biDirectional;

    private string hostid;

    /// <summary>
    /// The gauge which allows us to cache the current when using adaptive / iterative calibration types
    /// </summary>
    private LinearTargetGauge targetGauge;
    /// <summary>
    /// The UI progress bar for this calibration
    /// </summary>
    private ProgressBar progressBarControl;
    /// <summary>
    /// The UI progress parts bar for this calibration
    /// </summary>
    private ProgressBar partsProgressBarControl;
    /// <summary>
    /// The progress as a percentage
    /// </summary>
    private double progress;
    /// <summary>
    /// "The heading for the first direction
    /// </summary>
    private double? direction1Heading;
    /// <summary>
    /// Whether we are making a run in the opposite direction to the first run
    /// </summary>
    private bool direction2Pending;

    /// <summary>
    /// The number of runs complete
    /// </summary>
    private int runsComplete;

    /// <summary>
    /// Whether the calibration is successful
    /// </summary>
    private bool calibrated;
    /// <summary>
    /// Whether the calibration is being performed
    /// </summary>
    private bool calibrating;
    /// <summary>
    /// The array of channel items to pass to the calibration in order to be initialized
    /// This is to allow new sessions to be supported i.e. re-initialize process must be run before every new session
    /// </summary>
    private MelmevoChannel[] channelvaluesToPassForCalibration;
    /// <summary>
    /// The array of channel items to pass to the calibration in order to be initialized for THIS session only
    /// This is to allow new sessions to be supported i.e. re-initialize process must be run before every new session
    /// </summary>
    private MelmevoChannel[] channelvaluesToPassForCalibrationInThisSession;
    /// <summary>
    /// The list of mandatory channel items to pass to the calibration in order to be initialized
    /// This is to allow new sessions to be supported i.e. re-initialize process must be run before every new session
    /// </summary>
    private List<MelmevoChannel> mandatoryChannelsRequiredUsedForProcess;
    /// <summary>
    /// The list of mandatory channel items to pass to the calibration in order to be initialized for THIS session only
    /// This is to allow new sessions to be supported i.e. re-initialize process must be run before every new session
    /// </summary>
    private List<MelmevoChannel> mandatoryChannelsRequiredUsedForProcessInThisSession;
    /// <summary>
    /// The list of channel items to pass to the calibration in order to be initialized
    /// This is to allow new sessions to be supported i.e. re-initialize process must be run before every new session
    /// </summary>
    private List<MelmevoChannel> channelsToCalibrateUsedForProcess;
    /// <summary>
    /// Whether it's picked up the trigger from the session. Prior to this it's just file load based.
    /// </summary>
    private bool activelyCalibrating;
    /// <summary>
    /// The last log session key provided in the ProcessData routine, to test if we have experienced a log/plugin reset and must reset properties which would require resetting in this circumstance
    /// </summary>
    private string lastSessionKey;

    #endregion

    #region Constructors

    #endregion

    #region Events and delegates

    /// <summary>
    /// Notifies that all the runs and calibration direction is complete for this instance
    /// </summary>
    internal event EventHandler CalibrationComplete;

    #endregion

    #region Internal Methods

    /// <summary>
    /// Refreshes particular segments of multiple speed calibration text 
    /// </summary>
    /// <param name="steadySpeedKmh">The speed to refresh the display for in Km/h</param>
    internal void RefreshSpeedForMultipSpeedCalibration(double steadySpeedKmh)
    {
        //special case for multiple speed whereby calibrated at differing times
        CalibrationSettings settings = calibration.Settings;
        // Only the WLTP wind speed and direction settings change any text here. For any other
        // settings type this method does nothing.
        CoastdownWLTPWindSpeedAndDirectionCalibrationSettings windDirectionSettings = settings as CoastdownWLTPWindSpeedAndDirectionCalibrationSettings;

        if (windDirectionSettings != null)
        {
            if (windDirectionSettings.UseTrigger)
            {
                calibrationText = Properties.Resources.CalibrationHelpText_CalibrationWindSpeedWithoutDirectionWithTrigger;
                calibrationDirectionalText1 = Properties.Resources.CalibrationHelpText_CalibrationWindSpeedWithoutDirectionWithTrigger_Part1;
                calibrationDirectionalText2 = Properties.Resources.CalibrationHelpText_CalibrationWindSpeedWithoutDirectionWithTrigger_Part2;
            }
            else
            {
                // The speed is formatted as km/h followed by the current speed unit text. The
                // steady-speed time comes from the settings.
                calibrationText = string.Format(Properties.Resources.CalibrationHelpText_CalibrationWindSpeedWithoutDirectionWithOutTrigger, ((SpeedKilometresPerHour)steadySpeedKmh).ToString() +
                    " " + UnitsCache.SpeedUnitText, ((CoastdownWLTPWindSpeedAndDirectionCalibrationSettings)settings).SteadySpeedTimeSeconds);
                calibrationDirectionalText1 = string.Format(Properties.Resources.CalibrationHelpText_CalibrationWindSpeedWithDirection_Part1, ((SpeedKilometresPerHour)steadySpeedKmh).ToString() +
                    " " + UnitsCache.SpeedUnitText);
                calibrationDirectionalText2 = string.Format(Properties.Resources.CalibrationHelpText_CalibrationWindSpeedWithDirection_Part2, ((CoastdownWLTPWindSpeedAndDirectionCalibrationSettings)settings).SteadySpeedTimeSeconds);
            }
            // Bindings are notified only after all three texts are replaced, so they never show a
            // mix of old and new text.
            PropertyChanged.Raise(this, "CalibratingText");
            PropertyChanged.Raise(this, "CalibrationDirectionalText1");
            PropertyChanged.Raise(this, "CalibrationDirectionalText2");
        }
    }

    #endregion

    #region Public Properties


    /// <summary>
    /// The calibration name and settings
    /// </summary>
    public Calibration Calibration
    {
        get
        {
            return calibration;
        }
    }

    /// <summary>
    /// The channels that will be calibrated
    /// </summary>
    public List<CalibrationChannel> ChannelsToCalibrate
    {
        get
        {
            return channelsToCalibrate;
        }
    }

    /// <summary>
    /// Whether this is a multi part run i.e. multiple start and end times
    /// </summary>
    public bool IsMultiPart
    {
        get
        {
            // A single run, or a run count of zero, counts as one part.
            return totalRuns > 1;
        }
    }

    /// <summary>
    /// The same calibration can be performed multiple times, this allows stored calibrations to be sorted & prevent comparison using property change notifications
    /// </summary>
    public int Order
    {
        get
        {
            return order;
        }
    }

    /// <summary>
    /// The UI progress bar for this calibration
    /// </summary>
    internal ProgressBar ProgressBarControl
    {
        get
        {
            return progressBarControl;
        }
        set
        {
            progressBarControl = value;
        }
    }

    /// <summary>
    /// The UI progress parts bar for this calibration
    /// </summary>
    internal ProgressBar PartsProgressBarControl
    {
        get
        {
            return partsProgressBarControl;
        }
        set
        {
            if (partsProgressBarControl != value)
            {
                partsProgressBarControl = value;
                // The parts bar scale is set to the run count so that partCount can be written to
                // it directly.
                partsProgressBarControl.Maximum = totalRuns;

            }
        }
    }

    /// <summary>
    /// The calibration progress as a percentage (valid during calibration)
    /// </summary>
    public double Progress
    {
        get
        {
            return progress;
        }
        set
        {
            if (progress != value)
            {
                progress = value;
                if (ProgressBarControl != null)
                    ProgressBarControl.Dispatcher.Invoke(new Action(() => { ProgressBarControl.Value = progress; }));
                PropertyChanged.Raise(this, "Progress");
                PropertyChanged.Raise(this, "CalibratingText");
            }
        }
    }

    /// <summary>
    /// Whether the calibration requires 2 runs and travels in 2 directions
    /// </summary>
    public bool BiDirectional
    {
        get
        {
            return biDirectional;
        }
    }

    /// <summary>
    /// The heading to travel in prior to calibration (independent of single vs bidirectonal)
    /// </summary>
    public double? Direction1Heading
    {
        get
        {
            return direction1Heading;
        }
        set
        {
            if (direction1Heading != value)
            {
                direction1Heading = value;
                // Both dependent properties are derived from this heading, so bindings to them
                // must be refreshed too.
                PropertyChanged.Raise(this, "HasDirection1");
                PropertyChanged.Raise(this, "DirectionToTravel");
            }
        }
    }

    /// <summary>
    /// Whether we have a heading for the first direction
    /// </summary>
    public bool HasDirection1
    {
        get
        {
            return direction1Heading.HasValue;
        }
    }

    /// <summary>
    /// The heading in which to travel for the current calibration run
    /// </summary>
    public double DirectionToTravel
    {
        get
        {
            // During the return run the heading is reversed by adding 180 with no wrap, so 90
            // gives 270 and 270 gives 450. Without a first heading the result is always 0.
            if (direction2Pending)
            {
                if (!direction1Heading.HasValue)
                    return 0;
                return direction1Heading.Value + 180;
            }
            else
            {
                if (!direction1Heading.HasValue)
                    return 0;
                return direction1Heading.Value;
            }
        }
    }

    /// <summary>
    /// Whether we are making a run in the opposite direction to the first run
    /// </summary>
    public bool Direction2Pending
    {
        get
        {
            return direction2Pending;
        }
        set
        {
            if (direction2Pending != value)
            {
                direction2Pending = value;
                // The reversal of the travel heading depends on this flag.
                PropertyChanged.Raise(this, "DirectionToTravel");
            }
        }
    }

    /// <summary>
    /// The title displaying on the progress bar
    /// </summary>
    public string CalibrationTitle
    {
        get
        {
            return calibrationTitle;
        }
    }

    /// <summary>
    /// The text displaying on the progress bar
    /// </summary>
    public string CalibratingText
    {
        get
        {
            return calibrationText;
        }
    }

    /// <summary>
    /// The text describing the direction of travel in 2 parts
    /// </summary>
    public string CalibrationDirectionalText1
    {
        get
        {
            return calibrationDirectionalText1;
        }
    }

    /// <summary>
    /// The text describing the direction of travel in 2 parts
    /// </summary>
    public string CalibrationDirectionalText2
    {
        get
        {
            return calibrationDirectionalText2;
        }
    }

    /// <summary>
    /// The text to display which run number we are currently performing
    /// </summary>
    public string PartsText
    {
        get
        {
            return string.Format(Properties.Resources.CalibrationPartText, partCount, totalRuns);
        }
    }

    /// <summary>
    /// The number of runs which have been successfully completed
    /// </summary>
    public int RunsComplete
    {
        get
        {
            return runsComplete;
        }
        set
        {
            // Unchanged values and values above totalRuns are ignored. Each accepted change moves
            // partCount on by exactly one, even when the value jumps by more. For example, going
            // from 0 to 2 still adds only one part.
            if (runsComplete != value && value <= totalRuns)
            {
                runsComplete = value;
                PropertyChanged.Raise(this, "RunsComplete");
                PropertyChanged.Raise(this, "CalibratingText");
                partCount++;
                if (partsProgressBarControl != null)
                    partsProgressBarControl.Dispatcher.Invoke(new Action(() => { partsProgressBarControl.Value = partCount; }));
                PropertyChanged.Raise(this, "PartsText");
            }
        }
    }

    /// <summary>
    /// Whether the calibration has completed successfully
    /// </summary>
    public bool Calibrated
    {
        get
        {
            return calibrated;
        }
        set
        {
            if (calibrated != value)
            {
                calibrated = value;
                // partCount grows on every change of this flag, including a change back to false.
                // So the parts bar counts this flag as well as completed runs.
                partCount++;
                if (partsProgressBarControl != null)
                    partsProgressBarControl.Dispatcher.Invoke(new Action(() => { partsProgressBarControl.Value = partCount; }));
                PropertyChanged.Raise(this, "PartsText");
                PropertyChanged.Raise(this, "Calibrated");
                PropertyChanged.Raise(this, "CalibratingText");
                // The completion event is raised only when the flag changes to true.
                if (value)
                {
                    //stop checking for trigger
                    CalibrationComplete?.Invoke(this, null);
                }
            }
        }
    }

    /// <summary>
    /// Whether the calibration is currently being performed
    /// </summary>
    public bool Calibrating
    {
        get
        {
            return calibrating;
        }
        set
        {
            if (calibrating != value)
            {
                calibrating = value;
                PropertyChanged.Raise(this, "Calibrating");
                PropertyChanged.Raise(this, "CalibratingText");
            }
        }
    }

    /// <summary>
    /// The array of channel items to pass to the calibration in order to be initialized
    /// This is to allow new sessions to be supported i.e. re-initialize process must be run before every new session
    /// </summary>
    private MelmevoChannel[] ChannelvaluesToPassForCalibration
    {
        get
        {
            if (channelvaluesToPassForCalibration == null)
            {
                // Built once from the configured channels and then kept for the life of this
                // instance. Process maps these channels onto each new session.
                channelvaluesToPassForCalibration = ChannelsToCalibrate.Select(c => c.Channel).ToArray();
            }
            return channelvaluesToPassForCalibration;
        }
    }

    /// <summary>
    /// The list of channel items to pass to the calibration in order to be initialized
    /// This is to allow new sessions to be supported i.e. re-initialize process must be run before every new session
    /// </summary>
    private List<MelmevoChannel> MandatoryChannelsRequiredUsedForProcess
    {
        get
        {
            if (mandatoryChannelsRequiredUsedForProcess == null)
            {
                // Fetched once per instance. The per-session copies built in Process are derived
                // from this list.
                mandatoryChannelsRequiredUsedForProcess = CalibrationManager.GetMandatoryChannelsToCalibrate(calibration).ToList();
            }
            return mandatoryChannelsRequiredUsedForProcess;
        }
    }

    /// <summary>
    /// The list of channel items to pass to the calibration in order to be initialized
    /// This is to allow new sessions to be supported i.e. re-initialize process must be run before every new session
    /// </summary>
    private List<MelmevoChannel> ChannelsToCalibrateUsedForProcess
    {
        get
        {
            if (channelsToCalibrateUsedForProcess == null)
            {
                // Clones are stored, so later changes to these channels do not touch the
                // configured ones.
                channelsToCalibrateUsedForProcess = channelsToCalibrate.Select(c => c.Channel.Clone()).ToList();
            }
            return channelsToCalibrateUsedForProcess;
        }
    }

    /// <summary>
    /// The group id of the channels passed to the calibration in the current session
    /// </summary>
    private int GroupId { get; set; }

    /// <summary>
    /// Whether it's picked up the trigger from the session. Prior to this it's just file load based.
    /// </summary>
    public bool ActivelyCalibrating
    {
        get
        {
            return activelyCalibrating;
        }
        set
        {
            if (activelyCalibrating != value)
            {
                activelyCalibrating = value;

                // Becoming active updates the gauge target. Becoming inactive leaves the gauge as
                // it was.
                if (activelyCalibrating)
                {
                    AdjustTargetSpeed();
                }
                PropertyChanged.Raise(this, "ActivelyCalibrating");
            }
        }
    }

    /// <summary>
    /// Gets each individual part of the calibration
    /// </summary>
    /// <returns>The list of parts</returns>
    public IEnumerable<CalibrationPart> GetParts()
    {
        // Each start time that has a matching end time yields two parts: the Item1 pair first,
        // then the Item2 pair. So n matched entries give 2n parts, and start times with no end
        // time at that index give none. Without start times there is one part from StartTime and
        // EndTime.
        if (calibration.StartTimes != null && calibration.StartTimes.Length > 0)
        {
            for (int i = 0; i < calibration.StartTimes.Length; i++)
            {
                if (calibration.EndTimes != null && calibration.EndTimes.Length > i)
                {
                    yield return new CalibrationPart(calibration.StartTimes[i].Item1, calibration.EndTimes[i].Item1);
                    yield return new CalibrationPart(calibration.StartTimes[i].Item2, calibration.EndTimes[i].Item2);
                }
            }
        }
        else
        {
            yield return new CalibrationPart((TimeSeconds?)calibration.StartTime, (TimeSeconds?)calibration.EndTime);
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Called as each session is initiated so that any new channels required for calibration can be added
    /// Called only if new channels are required
    /// </summary>
    /// <param name="session">The session to add the new channel to</param>
    internal void SessionInitiated(SessionBase session)
    {
        foreach (CalibrationChannel rc in ChannelsToCalibrate)
        {
            // The calculated channel is named after the source channel's key plus the calibration
            // postfix. Process relies on that suffix to find these channels again.
            string calibrationChannelName = rc.Channel.GetKey() + Calibration.ChannelPostFix;
            if (session is VbbSession vbbSession)
            {
                SessionChannelInfo cInfo = session.GetSessionChannelInfo(rc.Channel);
                // If the source channel is not found in the session, the output channel falls back
                // to the GPS group of the Vbb file.
                rc.GroupId = cInfo?.GroupId ?? MelmevoDataFile.VbbFile.GpsGroupIdentifier;
                vbbSession.AddChannelDefinition(null, calibrationChannelName, rc.Channel.Units, rc.GroupId);
            }
            else
            {
                // Non-Vbb sessions always take the output channel in the GPS group, with a
                // starting value of 0.
                session.AddChannelInGpsGroup(new MelmevoChannel(calibrationChannelName, 0, rc.Channel.Units));
            }
        }
    }

    /// <summary>
    /// Set the control targetGauge widget to the expected target for this calibration
    /// </summary>
    internal void AdjustTargetSpeed()
    {
        (double targetValue, double tolerance)? setting = null;
        //find the control, there should only be one per calibration currently
        // ugly but quick? sure.
        if (calibration is CoastdownSaeJ2263WindSpeedCalibration)
        {
            var set = (CoastdownWindSpeedCalibrationSettings)CoastdownWindSpeedCalibrationSettings.Instance;
            setting = ((double)set.TriggerStartSpeed.Value, set.SpeedToleranceKmh);
        }
        else if (calibration is CoastdownWLTPWindSpeedAndDirectionCalibration wlp)
        {
            var set = (CoastdownWLTPWindSpeedAndDirectionCalibrationSettings)CoastdownWLTPWindSpeedAndDirectionCalibrationSettings.Instance;
            // With a trigger the gauge target is the trigger start speed. Without one it is the
            // calibration's current target speed. Both values and the tolerance come from the
            // shared settings instance, not from this calibration's own settings.
            var speed = set.UseTrigger ? set.TriggerStartSpeed.Value : (SpeedKilometresPerHour)wlp.CurrentTargetSpeed.Value;
            setting = ((double)speed, set.SpeedToleranceKmh);
        }

        // Calibration types other than the two above, or a missing gauge, leave the gauge
        // unchanged.
        if (setting != null && targetGauge != null)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                //set the tolerance also if not provided by the calibration provider
                targetGauge.TargetValue = setting.Value.targetValue;
                // The tolerance is stored in the default speed unit and is converted to the units
                // currently displayed.
                targetGauge.Tolerance = SpeedConstants.ConvertFromDefaultSpeedUnit(setting.Value.tolerance, UnitsCache.SpeedUnits);
                // Committed only after both the target and the tolerance are set, so the gauge
                // applies them together.
                targetGauge.SettingsCommited();
            }));
        }
    }

    /// <summary>
    /// Process the records from the session and send them to the calibration
    /// </summary>
    /// <param name="session">The session containing the record</param>
    /// <param name="record">The data record</param>
    internal void Process(SessionBase session, ChannelsRecord record)
    {
        // If no channels are configured for calibration, records are not touched.
        if (ChannelsToCalibrate.Count >= 1)
        {
            // The lazily built channel lists are only built once. A different session key means
            // the channels they name must be looked up again in the new session. The group id must
            // also be recalculated before any record of that session is used.
            if (session.SessionKey != lastSessionKey)
            {
                //the first time we are called since session was switched
                //we must rebuild the list we are passing into the process function  as the session has been switched and data stored here is no longer valid.
                lastSessionKey = session.SessionKey;
                // Maps each cached channel to its counterpart in this session. GroupId is the
                // largest group id among those counterparts, and channels that are not
                // VbbMelmevoChannel count as 1. For example, source channels in groups 1 and 3
                // give 3.
                mandatoryChannelsRequiredUsedForProcessInThisSession = MandatoryChannelsRequiredUsedForProcess.Select(c => session.GetSessionChannelInfo(c, (PluginViewModelBase)null).ToMelmevoChannel()).ToList();
                //now lets locate the identical channels in the current session too
                channelvaluesToPassForCalibrationInThisSession = ChannelvaluesToPassForCalibration.Select(c => session.GetSessionChannelInfo(c, (PluginViewModelBase)null).ToMelmevoChannel()).ToArray();
                //now lets store the groupid we use for these channels for the 'slow' channels which will be assigned to the GNSS group
                GroupId = channelvaluesToPassForCalibrationInThisSession.Max(c => c is VbbMelmevoChannel vrc ? vrc.GroupId : 1);
            }

            //make sure it's a clean process for the user by clearing the values for the channels we are interested in
            //this ensures there is no worry about traces from previous processing
            if (session is VbbSession vbbSession)
            {
                // Only Vbb sessions read the mandatory channels straight from the record here.
                // Other session types get them through ToSample below.
                record.PopulateChannelValuesFromRecord(mandatoryChannelsRequiredUsedForProcessInThisSession);
            }
            //we can safely assume the calibrator will use these channels as they are from the current session, no confusion on the correct value obtained
            record.PopulateValueFromRecord(channelvaluesToPassForCalibrationInThisSession);

            // In Vbb sessions only records from the group found above reach the calibration, so
            // each timestamp is processed once. Records from every other session type are always
            // processed.
            if (session is not VbbSession || GroupId == record.GroupId)
            {
                Sample recordToProcess;
                //we can overwrite this value safely as we have freshly pulled the values from the session
                //we can't be certain that the can channel we require exists prior to calibration however so we overwrite it here
                if (session is VbbSession)
                {
                    //special handler because a pure vbb is way too slow
                    //select only the channels we need
                    StandardChannels requiredStandardChannels = new StandardChannels { Channels = { new MelmevoChannel(string.Empty, record.GetUtcTime(), VBoxChannel.Time) } };
                    // The reduced sample has the record's UTC time as its first standard channel.
                    // After it come clones of the mandatory channels with a known standard
                    // channel. Mandatory channels with an unknown standard channel are added as
                    // CAN channels instead, and calculated channels are left empty.
                    requiredStandardChannels.Channels.AddRange(mandatoryChannelsRequiredUsedForProcessInThisSession.Where(c => c.StandardChannel != VBoxChannel.None).Select(d => d.Clone()));
                    CalculatedChannels requiredCalculatedChannels = new CalculatedChannels();
                    CanChannels requiredCanChannels = new CanChannels();
                    requiredCanChannels.Channels.AddRange(mandatoryChannelsRequiredUsedForProcessInThisSession.Where(c => c.StandardChannel == VBoxChannel.None).Select(d => d.Clone()));
                    recordToProcess = new Sample(requiredStandardChannels, requiredCalculatedChannels, requiredCanChannels);
                }
                else
                {
                    //redundant feature but converts this many channels at the same time, which is faster
                    recordToProcess = record.ToSample(session);
                }
                //remove any previously calculated channel values we created in this calibration run or the calibrator wont work as expected
                //use case: a calibrator takes range changes from a different calibrator as input value
                MelmevoChannel calibratorChannelName = recordToProcess.CanChannels?.Channels?.Find(c => c.Name.EndsWith(Calibration.ChannelPostFix));
                // Removes every channel whose name ends with the calibration postfix, one match
                // per pass, until none is left. Channels written by this or another calibration
                // must not be fed back in as input.
                while (calibratorChannelName != null)
                {
                    recordToProcess.CanChannels.Channels.Remove(calibratorChannelName);
                    calibratorChannelName = recordToProcess.CanChannels.Channels.Find(c => c.Name.EndsWith(Calibration.ChannelPostFix));
                }


                // The calibration is skipped for this record if any source channel has no
                // counterpart in the session. Postfixed channels still present in the sample are
                // still written back below.
                if (channelvaluesToPassForCalibrationInThisSession != null && !channelvaluesToPassForCalibrationInThisSession.Any(c => c == null))
                {
                    // The calibration is given a collection with this single sample on every call.
                    Calibration.ProcessData(session.SessionKey, session.Type, session is OnlineEmptySession, session.GpsLatency.GetValueOrDefault(),
                        new ObservableRangeCollection<Sample> { recordToProcess }, session.LogRate, 0, channelvaluesToPassForCalibrationInThisSession);
                }
                //we need to use the group channels
                ValueTuple<int, string> newGroup;
                // Output channels go into the GNSS group (id 1) unless this is a Vbb session and
                // at least one source channel sits in a group with an id above 1. In that case the
                // group with the highest streaming rate among those ids is used.
                if (!(channelvaluesToPassForCalibrationInThisSession?.Where(c => c is VbbMelmevoChannel r && r.GroupId > 1).Select(d => (d as VbbMelmevoChannel).GroupId).Distinct().ToList() is { Count: > 0 } groups) ||
                    session is not VbbSession vbb)
                {
                    //assume the gps group, as this is a mandatory part of the plugin itself at the moment
                    //capturing the message e.g. 20ms is not useful because we create a custom channel so we have lost the structure information from the vbx file
                    newGroup = (1, "GNSS");
                }
                else
                {
                    //get the 'highest streamed' group id (last one) in all used channels
                    newGroup = vbb.GetHighFrequencyChannelGroup(groups);
                }
                //We wont need these group channel changes
                foreach (MelmevoChannel sourceChannel in recordToProcess.CanChannels.Channels.Where(c => c.Name.EndsWith(Calibration.ChannelPostFix)))
                {
                    //add our new channels which are in the same group as the source containing the extra parts we need
                    if (newGroup.Item1 > 1)
                    {
                        //if the session uses new groups then we set the message accordingly
                        VbbMelmevoChannel manufactureMelmevoChannel = new VbbMelmevoChannel(sourceChannel, newGroup.Item1, newGroup.Item2);
                        // The calculated value is wrapped with the chosen group id and message
                        // text so that it is stored in the same group as its source channels.
                        record.AddOrModifyChannelValue(session, manufactureMelmevoChannel);
                    }
                    else
                    {
                        // In the GNSS group the calculated channel is stored unchanged.
                        record.AddOrModifyChannelValue(session, sourceChannel);
                    }
                }
            }
        }
    }

    #endregion

    #region IComparable<CalibrationToPerform> Members

    public int CompareTo(CalibrationToPerform other)
    {
        // Sorts by run order alone. Two instances of the same calibration with equal order compare
        // as equal.
        return order.CompareTo(other.order);
    }

    #endregion

    #region INotifyPropertyChanged Members
    public event PropertyChangedEventHandler PropertyChanged;
    #endregion
}
