/*
 * Tracks, per host id, the calibrations that the active plugins need, and splits them into ones to
 * perform and ones that are skipped (bypassed). It feeds incoming channel records to those
 * calibrations and builds the dashboard gauges shown while calibrating. Refresh rebuilds the lists
 * from the plugins' view models on the application dispatcher, holding a one-slot semaphore that
 * Process also takes, so a record is never processed while the lists are being rebuilt.
 * PropertyChanged events from each shared Calibration update the matching CalibrationToPerform.
 * Once every entry is calibrated while online, a one-second timer counts down and raises
 * AutoCloseCalibrationDialog. Managers are made with Create and looked up with Instance, and
 * Process has nothing to do until Refresh or SessionInitiated has filled the lists.
 */
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase.DashBoard;
using Melmevo.VBOXTestSuite.PluginBase.DataFile;
using Melmevo.VBOXTestSuite.PluginBase.Session;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.VBOXTestSuite.PluginBase.PluginDevices;
using Melmevo.VBOXTestSuite.PluginBase.Utilities;
using Melmevo.VBOXTestSuite.PluginBase.VehicleSpeedDevices;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Melmevo.Core;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using Melmevo.Utilities.Helpers;
using Melmevo.Core.Win;
using System.Threading;
using System.Windows.Threading;
using Melmevo.WPF.Controls;

namespace Melmevo.VBOXTestSuite.PluginBase.DataCalibration
{
    /// <summary>
    /// Raises change notifications for CalibrationsToPerform, Gauges, Cancelled and CloseMessage;
    /// the private constructor means instances come only from Create.
    /// </summary>
    public class CalibrationManager : INotifyPropertyChanged
    {
        #region Variables

        /// <summary>
        /// Registry of managers keyed by host id; Create overwrites any existing entry for the same
        /// id.
        /// </summary>
        static Dictionary<string, CalibrationManager> instances = new Dictionary<string, CalibrationManager>();
        /// <summary>
        /// Entries still to be run, in sorted order; in this class it is cleared and refilled only
        /// inside the dispatcher call in Refresh.
        /// </summary>
        ObservableCollection<CalibrationToPerform> calibrationsToPerform = new ObservableCollection<CalibrationToPerform>();
        /// <summary>
        /// Entries a plugin service asked to skip; they get BypassCalibration = true but Process
        /// still passes records to them, and their channels are still requested by
        /// GetRequiredChannelsForData.
        /// </summary>
        List<CalibrationToPerform> skippedCalibrations = new List<CalibrationToPerform>();
        /// <summary>
        /// Sorted union of calibrationsToPerform and skippedCalibrations, rebuilt on each Refresh;
        /// this is the list Process walks.
        /// </summary>
        List<CalibrationToPerform> allCalibrations = new List<CalibrationToPerform>();
        /// <summary>
        /// One-slot lock shared by Refresh and Process; each waits at most 1000 ms and silently
        /// does nothing if it cannot get the slot in time.
        /// </summary>
        SemaphoreSlim calibrationLocker = new SemaphoreSlim(1);
        /// <summary>
        /// Starts true and is reset to true by every Refresh; it becomes false only when every
        /// entry in calibrationsToPerform reports Calibrated.
        /// </summary>
        bool cancelled = true;

        /// <summary>
        /// Key of this manager in instances, also passed to every CalibrationToPerform it builds.
        /// </summary>
        string hostid;

        /// <summary>
        /// Plugin collection held by reference and read again on every Refresh, so later changes to
        /// it are picked up on the next rebuild.
        /// </summary>
        ObservableCollection<Dockable> activePlugins;

        /// <summary>
        /// Gauge controls rebuilt by PopulatetDashboardGauges; AddGauge keeps at most one control
        /// per DataType Key and Mode pair.
        /// </summary>
        List<DashboardControlShell> gauges = new List<DashboardControlShell>();
        /// <summary>
        /// Number of countdown ticks already shown; CloseIn5Seconds raises the close event when it
        /// reaches 5.
        /// </summary>
        private int closeCounter;

        /// <summary>
        /// Countdown timer with a 1000 ms period; its callback runs on a thread-pool thread, not
        /// the UI thread.
        /// </summary>
        private System.Threading.Timer closeTimer;
        /// <summary>
        /// Gauges by unique channel key that Process pushes values into; this class only reads it
        /// and clears it in ClearCloseTimer.
        /// </summary>
        internal Dictionary<string, List<DashboardControlShell>> loadedGauges = new Dictionary<string, List<DashboardControlShell>>();
        private string closeMessage;

        #endregion

        #region Constructors

        /// <summary>
        /// Only stores the host id and the plugin collection reference; no calibration lists exist
        /// until Refresh runs.
        /// </summary>
        private CalibrationManager(string hostid, ObservableCollection<Dockable> activePlugins)
        {
            this.hostid = hostid;
            this.activePlugins = activePlugins;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns true if any calibrations are required.
        /// </summary>
        public bool RequiresCalibration => calibrationsToPerform != null && calibrationsToPerform.Any(c => !c.Calibrated);

        /// <summary>
        /// Gets the collection of calibrations to perform.
        /// </summary>
        public ObservableCollection<CalibrationToPerform> CalibrationsToPerform => calibrationsToPerform;

        #endregion

        #region Public Methods

        /// <summary>
        /// Refreshes the list of calibrations.
        /// </summary>
        public void Refresh()
        {
            // If another Refresh or a Process call holds the lock for more than a second, this
            // refresh is dropped and the old lists stay in place.
            if (calibrationLocker.Wait(1000))
            {
                try
                {
                    // The rebuild runs synchronously on the dispatcher thread because it edits an
                    // observable collection and creates WPF controls; the caller blocks, still
                    // holding the semaphore, until it finishes.
                    Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.Invoke(() =>
                    {
                        // Set through the field, so no Cancelled change notification is raised for
                        // this reset.
                        cancelled = true;

                        // Clear any existing events firing.
                        if (calibrationsToPerform != null)
                        {
                            foreach (CalibrationToPerform calibrationToPerform in calibrationsToPerform)
                            {
                                // Calibrations are shared singletons, so the handler must be
                                // removed before it is added again later in this pass; otherwise
                                // each Refresh would stack one more subscription on the same
                                // object.
                                calibrationToPerform.Calibration.PropertyChanged -= ourCalib_PropertyChanged;
                                // The handler is detached first so the state changes caused by
                                // clearing are not fed back into ourCalib_PropertyChanged.
                                calibrationToPerform.Calibration.ClearCalibration();
                            }
                        }

                        // Skipped entries are only cleared here, because no handler is attached to
                        // a calibration when it is skipped.
                        if (skippedCalibrations != null)
                        {
                            foreach (CalibrationToPerform skippedCalibration in skippedCalibrations)
                            {
                                skippedCalibration.Calibration.ClearCalibration();
                            }
                        }

                        // New entries collect here so they can be sorted before being put into the
                        // observable collection.
                        List<CalibrationToPerform> tempCalibList = new List<CalibrationToPerform>();

                        // Both lists start empty, so the checks against skippedCalibrations below
                        // only see entries added earlier in this same pass.
                        calibrationsToPerform.Clear();

                        skippedCalibrations.Clear();

                        //Iterate over all Plugins, and get CalibrationTypes for the active ones.
                        if (activePlugins != null)
                        {
                            foreach (Dockable dockable in activePlugins)
                            {
                                // Plugins with no view model, no CalibrationTypes, or flagged as
                                // unable to run on the current session contribute no calibrations.
                                if (dockable.ViewModel != null && dockable.ViewModel.CalibrationTypes != null && !dockable.ViewModel.CantRunTestOnCurrentSession)
                                {
                                    foreach (Type tp in dockable.ViewModel.CalibrationTypes)
                                    {
                                        //get the actual calibration.
                                        Calibration ourCalib = GetCalibrationForType(tp);

                                        // Called for every type before the skip decision, so
                                        // whatever it changes is in place when SkipCalibration is
                                        // asked.
                                        dockable.ViewModel.GetService().CalibrationSettingChangeDefault(dockable.ViewModel, tp);

                                        CalibrationToPerform calibInfo = null;

                                        //if we cant use this calibration, skip it.
                                        if (!dockable.ViewModel.GetService().SkipCalibration(dockable.ViewModel, tp))
                                        {
                                            //hook into its events.
                                            ourCalib.PropertyChanged += ourCalib_PropertyChanged;

                                            // Several plugins can ask for the same type, and all
                                            // of them get the same singleton; the first one
                                            // creates the entry, and later ones only merge their
                                            // channels into it below.
                                            calibInfo = tempCalibList.FirstOrDefault(c => c.Calibration == ourCalib);
                                            if (calibInfo == null)
                                            {
                                                // If an earlier plugin in this pass skipped this
                                                // calibration, the bypass flag is left on here; it
                                                // is turned off only when this plugin also supplies
                                                // channels.
                                                if (!skippedCalibrations.Any(c => c.Calibration == ourCalib))
                                                {
                                                    ourCalib.BypassCalibration = false;
                                                }
                                                // An empty channel list means this plugin creates no
                                                // entry to perform.
                                                var vmChnl = dockable.ViewModel.GetService().ChannelsToCalibrate(dockable.ViewModel, tp).ToList();
                                                if (vmChnl.Count != 0)
                                                {
                                                    // A plugin that needs the calibration with channels
                                                    // overrides an earlier plugin's skip: the entry is
                                                    // removed from the skipped list and un-bypassed, so
                                                    // it is performed after all.
                                                    skippedCalibrations.RemoveAll(c => c.Calibration == ourCalib);
                                                    ourCalib.BypassCalibration = false;
                                                    // Order and title come from the plugin's service;
                                                    // Order decides which entries Process runs together.
                                                    CalibrationToPerform calibToPerform = new CalibrationToPerform(hostid, ourCalib, vmChnl.Select(c => new CalibrationChannel(c)).ToList(), dockable.ViewModel.GetService().CalibrationOrder(dockable.ViewModel, tp), dockable.ViewModel.GetService().CalibrationTitle(dockable.ViewModel, tp));
                                                    // Only performed entries trigger the auto-close
                                                    // check; skipped entries get no CalibrationComplete
                                                    // handler.
                                                    calibToPerform.CalibrationComplete += calibToPerform_CalibrationComplete;
                                                    //add it to list.
                                                    tempCalibList.Add(calibToPerform);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // On the skip path an existing skipped entry is reused
                                            // for the channel merge; if an earlier plugin already
                                            // queued the calibration to be performed, calibInfo
                                            // stays null and this plugin's channels are not
                                            // merged.
                                            calibInfo = skippedCalibrations.FirstOrDefault(c => c.Calibration == ourCalib);
                                            if (calibInfo == null && !tempCalibList.Any(c => c.Calibration == ourCalib))
                                            {
                                                // Built even when the channel list is empty, so the
                                                // skipped calibration still goes into
                                                // allCalibrations and still receives records.
                                                ourCalib.BypassCalibration = true;
                                                CalibrationToPerform calibToPerform = new CalibrationToPerform(hostid, ourCalib, dockable.ViewModel.GetService().ChannelsToCalibrate(dockable.ViewModel, tp).Select(c => new CalibrationChannel(c)).ToList(), dockable.ViewModel.GetService().CalibrationOrder(dockable.ViewModel, tp), dockable.ViewModel.GetService().CalibrationTitle(dockable.ViewModel, tp));
                                                //add it to list.
                                                skippedCalibrations.Add(calibToPerform);
                                            }
                                        }

                                        // calibInfo is set only when an entry for this singleton
                                        // already existed from an earlier plugin; for example, an
                                        // entry holding channel keys {a} merged with a plugin
                                        // asking for {a, b} ends with {a, b}, added in place to
                                        // the entry's own list.
                                        if (calibInfo != null)
                                        {
                                            List<CalibrationChannel> calibrationChannels = calibInfo.ChannelsToCalibrate;
                                            foreach (MelmevoChannel chnl in dockable.ViewModel.GetService().ChannelsToCalibrate(dockable.ViewModel, tp).ToList())
                                            {
                                                if (!calibrationChannels.Any(c => c.Channel.GetKey() == chnl.GetKey()))
                                                {
                                                    calibrationChannels.Add(new CalibrationChannel(chnl));
                                                }
                                            }
                                        }
                                    }

                                }

                            }
                        }

                        //order them.
                        tempCalibList.Sort();

                        //add them to the collection of things to perform.
                        foreach (CalibrationToPerform toadd in tempCalibList)
                        {
                            // Added one at a time, so bound views see one CollectionChanged per
                            // entry, already in sorted order.
                            calibrationsToPerform.Add(toadd);
                        }
                        // Rebuilt after both lists are final so that Process sees exactly the
                        // entries from this pass.
                        allCalibrations.Clear();
                        if (calibrationsToPerform != null)
                        {
                            allCalibrations.AddRange(calibrationsToPerform);
                        }
                        if (skippedCalibrations != null)
                        {
                            allCalibrations.AddRange(skippedCalibrations);
                        }
                        // Uses CalibrationToPerform's default comparison; Process takes the Order
                        // of the first uncalibrated, non-bypassed entry in this order as the group
                        // to run.
                        allCalibrations.Sort();

                        //Notify change in property.
                        PropertyChanged.Raise(this, nameof(CalibrationsToPerform));
                        // Clears any countdown text left over from an earlier auto-close.
                        CloseMessage = string.Empty;
                        // Gauges depend on which calibration types are now queued, so they are
                        // rebuilt after the list.
                        PopulatetDashboardGauges();
                    });
                }
                finally
                {
                    // Released in finally so an exception inside the dispatcher call does not
                    // leave Process locked out.
                    calibrationLocker.Release();
                }
            }
        }

        /// <summary>
        /// Handler for each performed entry's CalibrationComplete; it starts the auto-close
        /// countdown once nothing remains uncalibrated.
        /// </summary>
        private void calibToPerform_CalibrationComplete(object sender, EventArgs e)
        {
            // True when nothing is left uncalibrated, including the case where the list is empty.
            var allcalibrations = calibrationsToPerform.Count == 0 || calibrationsToPerform.All(c => c.Calibrated);

            // Without IsOnline the dialog is never closed automatically.
            if (IsOnline & allcalibrations)
            {
                closeCounter = 0;
                // Due time 0 makes the first tick run at once, then once every 1000 ms.
                closeTimer = new Timer(CloseIn5Seconds, null, 0, 1000);
            }
        }

        /// <summary>
        /// Ticks with counter 0 to 4 show 5, 4, 3, 2 and 1 and then count up; the sixth tick, about
        /// five seconds after the start, sees 5, stops the timer and raises the close event.
        /// </summary>
        private void CloseIn5Seconds(object state)
        {
            if (closeCounter == 5)
            {
                ClearCloseTimer();

                if (AutoCloseCalibrationDialog != null)
                {
                    AutoCloseCalibrationDialog(this, null);
                }
                return;
            }

            // Runs on the timer thread, so CloseMessage change notifications are raised from that
            // thread.
            CloseMessage = string.Format(Properties.Resources.CalibrationDialogAutoCloseMessage, 5 - closeCounter);
            closeCounter++;
        }

        /// <summary>
        /// Also empties loadedGauges, so after this call Process updates no gauges until
        /// loadedGauges is filled again.
        /// </summary>
        internal void ClearCloseTimer()
        {
            if (loadedGauges != null)
            {
                loadedGauges.Clear();
            }
            if (closeTimer != null)
            {
                closeTimer.Dispose();
                // Set to null so a later CalibrationComplete can start a fresh countdown.
                closeTimer = null;
            }
        }

        /// <summary>
        /// Entries are matched to the sender by reference, which works because each calibration
        /// type is one shared instance.
        /// </summary>
        private void ourCalib_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Calibration calib = (Calibration)sender;
            // A non-null StartTime marks the matching entry as actively calibrating.
            if (e.PropertyName == nameof(Calibration.StartTime))
            {
                if (calib.StartTime != null)
                {
                    foreach (CalibrationToPerform calibrationToPerform in calibrationsToPerform)
                    {
                        if (calibrationToPerform.Calibration == calib)
                        {
                            calibrationToPerform.ActivelyCalibrating = true;
                        }
                    }
                }
            }
            else if (e.PropertyName == nameof(Calibration.Status))
            {
                // Status is tested as bit flags; only these two bits take the first branch.
                if ((calib.Status & CalibrationStatusEnum.DataStableAllRequiredRunsComplete) != 0 || (calib.Status & CalibrationStatusEnum.AwaitingDataStable) != 0)
                {
                    foreach (CalibrationToPerform calibrationToPerform in calibrationsToPerform)
                    {
                        if (calibrationToPerform.Calibration == calib)
                        {

                            // Calibrated is set only once, and a finished entry stops being
                            // active.
                            if ((calib.Status & CalibrationStatusEnum.DataStableAllRequiredRunsComplete) != 0 && !calibrationToPerform.Calibrated)
                            {
                                calibrationToPerform.Calibrated = true;
                                calibrationToPerform.ActivelyCalibrating = false;
                            }

                            // If both bits are set, this runs after the block above, so
                            // ActivelyCalibrating ends up true.
                            if ((calib.Status & CalibrationStatusEnum.AwaitingDataStable) != 0)
                            {
                                if (!calibrationToPerform.Calibrating)
                                {
                                    calibrationToPerform.Calibrating = true;
                                }
                                calibrationToPerform.ActivelyCalibrating = true;
                            }
                        }
                    }

                    //if all calibrations are calibrated
                    if (calibrationsToPerform.All(c => c.Calibrated))
                    {
                        Cancelled = false;
                    }
                }
                else
                {
                    //find the calibrated calibration
                    foreach (CalibrationToPerform calibrationToPerform in calibrationsToPerform)
                    {
                        if (calibrationToPerform.Calibration == calib)
                        {
                            calibrationToPerform.Calibrating = false;

                        }
                    }


                }
            }
            else if (e.PropertyName == nameof(Calibration.RunsComplete))
            {
                foreach (CalibrationToPerform calibrationToPerform in calibrationsToPerform)
                {
                    if (calibrationToPerform.Calibration == calib)
                    {
                        // Read by reflection through the property named in the event; the cast
                        // requires that value to be a boxed int.
                        calibrationToPerform.RunsComplete = (int)sender.GetType().GetProperty(e.PropertyName).GetValue(sender);
                        // A completed run ends the active phase until the next StartTime or status
                        // change.
                        calibrationToPerform.ActivelyCalibrating = false;

                        if (calib is CoastdownSaeJ2263WindSpeedCalibration)
                        {
                            calibrationToPerform.Direction1Heading = ((CoastdownSaeJ2263WindSpeedCalibration)calib).LastDirectionOneHeading;
                            // Pending whenever the run count is not twice the bidirectional count,
                            // for example 3 runs with 1 bidirectional pair gives 2 ≠ 3, so
                            // pending; 4 runs with 2 pairs is not pending.
                            calibrationToPerform.Direction2Pending = !(((CoastdownSaeJ2263WindSpeedCalibration)calib).BiDirectionalRunsComplete * 2 == ((CoastdownSaeJ2263WindSpeedCalibration)calib).RunsComplete);

                        }

                        CoastdownWLTPWindSpeedAndDirectionCalibration wltpCalib;
                        wltpCalib = (calib as CoastdownWLTPWindSpeedAndDirectionCalibration);
                        // Same heading and pending logic as above; this type also supplies the
                        // next target speed.
                        if (wltpCalib != null)
                        {
                            calibrationToPerform.Direction1Heading = ((CoastdownWLTPWindSpeedAndDirectionCalibration)calib).LastDirectionOneHeading;
                            calibrationToPerform.Direction2Pending = !(((CoastdownWLTPWindSpeedAndDirectionCalibration)calib).BiDirectionalRunsComplete * 2 == ((CoastdownWLTPWindSpeedAndDirectionCalibration)calib).RunsComplete);
                           
                            // The speed is refreshed and adjusted only when the calibration
                            // reports a current target.
                            if (wltpCalib.CurrentTargetSpeed.HasValue)
                            {
                                calibrationToPerform.RefreshSpeedForMultipSpeedCalibration(wltpCalib.CurrentTargetSpeed.Value);
                                calibrationToPerform.AdjustTargetSpeed();
                            }
                        }
                    }
                }
            }
            else if (e.PropertyName == nameof(Calibration.PercentComplete))
            {
                foreach (CalibrationToPerform calibrationToPerform in calibrationsToPerform)
                {
                    if (calibrationToPerform.Calibration == calib)
                    {
                        // Progress mirrors the calibration, and a value of 0 also clears the
                        // active flag.
                        calibrationToPerform.Progress = calib.PercentComplete;
                        if (calib.PercentComplete == 0)
                        {
                            calibrationToPerform.ActivelyCalibrating = false;
                        }
                    }
                }

            }

        }

        /// <summary>
        /// Raised from the timer's thread-pool callback, so handlers that touch UI must marshal to
        /// the dispatcher themselves.
        /// </summary>
        internal event EventHandler AutoCloseCalibrationDialog;

        #endregion

        #region Static methods

        /// <summary>
        /// Gets the current Instance of a CalibrationManager.
        /// </summary>
        public static CalibrationManager Instance(string hostid)
        {
            // Returns null for a null or unknown id instead of throwing.
            if (hostid != null && instances.ContainsKey(hostid))
            {
                return instances[hostid];
            }

            return null;
        }

        /// <summary>
        /// Create a new instance of a CalibrationManager.
        /// </summary>
        public static CalibrationManager Create(string hostid, ObservableCollection<Dockable> availablePlugins)
        {
            CalibrationManager manager = new CalibrationManager(hostid, availablePlugins);

            // The indexer replaces any manager already registered for this id; a null id makes the
            // dictionary throw.
            instances[hostid] = manager;

            return manager;
        }

        #endregion

        #region Calibration Methods
        /// <summary>
        /// Gets the ViewModel for the specified calibration.
        /// </summary>
        public CalibrationToPerform GetCalibrationInfo(Type calibrationType)
        {
            if (calibrationsToPerform != null)
            {
                // Matches the exact runtime type and searches only the entries to perform, not
                // skipped ones.
                return calibrationsToPerform.FirstOrDefault(c => c.Calibration.GetType() == calibrationType);
            }

            return null;
        }

        /// <summary>
        /// Returns true if the specified plugin is calibrated.
        /// </summary>
        public bool IsCalibrated(PluginViewModelBase plugin)
        {
            //but all calibrationtypes need to be calibrated              
            if (plugin.CalibrationTypes != null)
            {
                // Returns false as soon as one of the plugin's types has an uncalibrated entry;
                // types with no performed entry, and a null CalibrationTypes, count as calibrated.
                foreach (Type tp in plugin.CalibrationTypes)
                {
                    CalibrationToPerform calib = calibrationsToPerform.FirstOrDefault(c => c.Calibration.GetType() == tp);
                    if (calib != null)
                    {
                        if (!calib.Calibrated)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Gets a list of required channels the CalibrationManager requires for its calibrations.
        /// </summary>
        internal List<MelmevoChannel> GetRequiredChannelsForData()
        {
            List<MelmevoChannel> channelsRequiredForData = new List<MelmevoChannel>();

            // Reads the manager registered for hostid rather than this instance.
            foreach (CalibrationToPerform cal in CalibrationManager.Instance(hostid).CalibrationsToPerform)
            {
                // The Where filter is lazy, so each channel is checked against the list as it
                // grows; repeats, judged by Equals, are dropped both within one sequence and
                // across calibrations.
                GetMandatoryChannelsToCalibrate(cal.Calibration).Where(c => !channelsRequiredForData.Any(ch => c.Equals(ch))).ForEach(e => channelsRequiredForData.Add(e));

                if (cal.ChannelsToCalibrate != null)
                {
                    cal.ChannelsToCalibrate.Where(c => !channelsRequiredForData.Any(ch => c.Channel.Equals(ch))).Select(f => f.Channel).ForEach(e => channelsRequiredForData.Add(e));
                }
            }

            // Skipped calibrations still receive records in Process, so their channels are
            // requested as well.
            if (Instance(hostid).skippedCalibrations != null)
            {
                foreach (CalibrationToPerform cal in Instance(hostid).skippedCalibrations)
                {
                    GetMandatoryChannelsToCalibrate(cal.Calibration).Where(c => !channelsRequiredForData.Any(ch => c.Equals(ch))).ForEach(e => channelsRequiredForData.Add(e));

                if (cal.ChannelsToCalibrate != null)
                    {
                        cal.ChannelsToCalibrate.Where(c => !channelsRequiredForData.Any(ch => c.Channel.Equals(ch))).Select(f => f.Channel).ForEach(e => channelsRequiredForData.Add(e));
                    }
                }
            }

            return channelsRequiredForData;
        }

        #endregion

        #region Calibration static

        /// <summary>
        /// Gets a <see cref="Calibration"/> class from  the specified type.
        /// </summary> 
        internal static Calibration GetCalibrationForType(Type calibrationType)
        {
            // Returns the shared Instance of each known type, so every caller of this method gets
            // the same object for a type; an unlisted type gives null.
            if (calibrationType == typeof(SteadySpeedCalibration))
            {
                return SteadySpeedCalibration.Instance;
            }
            else if (calibrationType == typeof(ConstantSpeedOffsetAverageValueCalibration))
            {
                return ConstantSpeedOffsetAverageValueCalibration.Instance;
            }
            else if (calibrationType == typeof(CoastdownSaeJ2263WindSpeedCalibration))
            {
                return CoastdownSaeJ2263WindSpeedCalibration.Instance;
            }
            else if (calibrationType == typeof(CoastdownWLTPWindSpeedAndDirectionCalibration))
            {
                return CoastdownWLTPWindSpeedAndDirectionCalibration.Instance;
            }
            else if (calibrationType == typeof(ContinuousAccelOffsetAverageValueCalibration))
            {
                return ContinuousAccelOffsetAverageValueCalibration.Instance;
            }
            return null;
        }

        /// <summary>
        /// Gets a list of mandatory channels required for a calibration.
        /// NOTE THIS IS NOT PER VIEWMODEL, it will be the same for all viewmodels that may use this calibration.
        /// </summary>
        internal static IEnumerable<MelmevoChannel> GetMandatoryChannelsToCalibrate(Calibration calibration)
        {
            // The result depends only on the calibration's type, so every plugin using it gets the
            // same mandatory channels.
            if (calibration is CoastdownSaeJ2263WindSpeedCalibration || calibration is CoastdownWLTPWindSpeedAndDirectionCalibration)
            {
                yield return new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed);
                yield return new MelmevoChannel(string.Empty, 0, VBoxChannel.Heading);
                yield return new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed);
            }
            else if (calibration is ConstantSpeedOffsetAverageValueCalibration || (calibration is SteadySpeedCalibration))
            {
                yield return new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed);
                yield return new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed);
            }
            else if (calibration is ContinuousAccelOffsetAverageValueCalibration)
            {
                yield return new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed);
                yield return new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed);
            }
        }

        #endregion

        #region Methods

        internal void SessionInitiated(SessionBase session)
        {
            // Refresh runs first so the session reaches the newly built entries; if its lock wait
            // times out, the previous entries receive it instead.
            this.Refresh();
            foreach (CalibrationToPerform cal in this.CalibrationsToPerform)
            {
                cal.SessionInitiated(session);
            }
            if (skippedCalibrations != null)
            {
                foreach (CalibrationToPerform cal in skippedCalibrations)
                {
                    cal.SessionInitiated(session);
                }
            }
        }

        /// <summary>
        /// Exact type match; a type with no performed entry counts as calibrated.
        /// </summary>
        public bool IsCalibrated(Type calibrationType)
        {
            var headingCal = calibrationsToPerform.FirstOrDefault(c => c.Calibration.GetType() == calibrationType);
            if (headingCal != null)
            {
                if (!headingCal.Calibrated)
                {
                    return false;
                }
            }

            return true;
        }

        public void Process(SessionBase session, ChannelsRecord record)
        {
            // A record that arrives while the lock is held for more than a second is dropped
            // without being processed.
            if (calibrationLocker.Wait(1000))
            {
                try
                {
                    // The return happens inside try, so finally still releases the lock.
                    if (!record.HasData)
                    {
                        return;
                    }

                    if ((calibrationsToPerform != null && calibrationsToPerform.Count != 0) || (skippedCalibrations != null && skippedCalibrations.Count != 0))
                    {
                        // Updated only when some calibration exists; otherwise it keeps the time
                        // of the last record processed.
                        CurrentUtcTime = record.GetUtcTimeIncludingDay();//Time in seconds.

                        // Only one Order group runs among uncalibrated entries: the Order of the
                        // first uncalibrated, non-bypassed entry; for example, with orders [1
                        // calibrated, 2, 2, 3], the entry with order 1 and both order-2 entries
                        // run, and the order-3 entry waits.
                        int? orderPerformed = null;

                        if (allCalibrations != null && allCalibrations.Count != 0)
                        {
                            //First half process work.
                            for (int i = 0; i < allCalibrations.Count; i++)
                            {
                                var currentCalibration = allCalibrations[i];
                                if (!currentCalibration.Calibrated && !currentCalibration.Calibration.BypassCalibration)
                                {
                                    if (!orderPerformed.HasValue)
                                    {
                                        orderPerformed = currentCalibration.Order;
                                    }

                                    if (orderPerformed.Value == currentCalibration.Order)
                                    {
                                        currentCalibration.Process(session, record);
                                    }
                                }
                                else
                                {
                                    // Calibrated and bypassed entries always receive the record,
                                    // whatever the active Order.
                                    currentCalibration.Process(session, record);
                                }
                            }

                        }
                        // Gauges are updated only while the dialog is shown and only from GNSS
                        // group records.
                        if (DialogDisplayed && record is GNSSGroupChannelsRecord)
                        {

                            bool skip = false;
                            // prevUpdateTime is read here but not written; a negative difference
                            // is not throttled.
                            var diff = CurrentUtcTime.Value - DashBoardViewModel.prevUpdateTime;
                            if (diff >= 0 && diff < UserLevelSettingsForAllPlugins.Settings.DashboardUpdateInterval)
                            {
                                skip = true;
                            }

                            if (!skip)
                            {
                                //populate the dashboard gauges and ignore if theere is no speed available
                                Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.Invoke(() =>
                                {
                                    var speed = record.GetChannelValue(VBoxChannel.Speed, null, false);
                                    if (speed != null)
                                    {
                                        // Keys are built the same way as in
                                        // PopulatetDashboardGauges, so the speed gauges registered
                                        // there under their channel key match here.
                                        foreach (VBoxChannel vBoxChannel in Enum.GetValues(typeof(VBoxChannel)))
                                        {
                                            var uniqueKey = new ChannelInfo(new MelmevoChannel(string.Empty, 0, vBoxChannel), null).UniqueChannelKeyIncludingGroupId;
                                            if (loadedGauges.ContainsKey(uniqueKey))
                                            {
                                                var value = record.GetChannelValue(vBoxChannel, null, false);
                                                if (value != null)
                                                {
                                                    //update all gauges.
                                                    foreach (DashboardControlShell gauge in this.loadedGauges[uniqueKey])
                                                    {
                                                        // Each gauge gets the record time, the speed and the
                                                        // channel value as one tuple.
                                                        gauge.SetValue(true, null, (CurrentUtcTime.Value, speed.Value, value.Value, DashBoardDataEventArgs.ValueCategory.Default));
                                                    }
                                                }
                                            }
                                        }

                                        // The position gauge is updated only when latitude,
                                        // longitude and heading are all present in the record.
                                        string key = "Std_" + (VBoxChannel.Latitude | VBoxChannel.Longitude).ToString();
                                        if (loadedGauges.ContainsKey(key))
                                        {
                                            var lat = record.GetChannelValue(VBoxChannel.Latitude, null, false);
                                            var lon = record.GetChannelValue(VBoxChannel.Longitude, null, false);
                                            var heading = record.GetChannelValue(VBoxChannel.Heading, null, false);
                                            if (lat != null && lon != null && heading != null)
                                            {
                                                foreach (DashboardControlShell gauge in this.loadedGauges[key])
                                                {
                                                    gauge.SetValue(true, null, (CurrentUtcTime.Value, speed.Value, new LatLong(lat.Value, lon.Value, heading.Value, null), DashBoardDataEventArgs.ValueCategory.Default));
                                                }
                                            }
                                        }
                                    }
                                }, DispatcherPriority.Send);
                            }
                        }
                    }
                }
                finally
                {
                    calibrationLocker.Release();
                }

            }
        }

        #endregion
        #region Dasboard methods

        /// <summary>
        /// Null until the first record with calibrations present is processed.
        /// </summary>
        private TimeSeconds? CurrentUtcTime { get; set; }

        public List<DashboardControlShell> Gauges => gauges;

        /// <summary>
        /// Rejects a control whose DataType Key and Mode match one already added; for example,
        /// SteadySpeed and Coastdown both add a Digital speed gauge, and only the first is kept.
        /// </summary>
        private void AddGauge(Melmevo.WPF.Controls.DashBoardControl.DashboardControlShell cntl)
        {
            if (gauges.Any(c => c.DataType.Key == cntl.DataType.Key
                    &&
                    c.DataType.Mode == cntl.DataType.Mode))
            {
                return;
            }
            gauges.Add(cntl);
        }
        private void PopulatetDashboardGauges()
        {
            // Outside a WPF application the gauge list is neither cleared nor rebuilt, and no
            // Gauges notification is raised.
            if (Melmevo.Core.Win.Helper.IsNotWpfApplication) { return; }
            gauges.Clear();
            if (calibrationsToPerform != null)
            {
                foreach (CalibrationToPerform item in calibrationsToPerform)
                {

                    //add all gauge.
                    if (item.Calibration.GetType() == typeof(SteadySpeedCalibration))
                    {

                        // The digital and GPS-position gauges share the speed channel key; their
                        // different Mode values let AddGauge keep both.
                        var calchannel = new ChannelInfo(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), null);
                        var dashdatatype = new DashboardDataType(calchannel.UniqueChannelKeyIncludingGroupId,
                            calchannel.CaptionWithoutUnits,
                            false,
                            ParameterUnitType.Speed,
                            false,
                            0)
                        { Mode = DashboardDataMode.Digital };
                        var ctrl = new DashboardControlShell(dashdatatype) { Width = 600, Height = 100 };
                        // Each control's Loaded event is handled by the entry it was built for; a
                        // control rejected by AddGauge is never shown.
                        ctrl.Loaded += item.Gauge_Loaded;
                        AddGauge(ctrl);

                        var latLongDataType = new DashboardDataType(calchannel.UniqueChannelKeyIncludingGroupId,
                            calchannel.CaptionWithoutUnits,
                            false,
                            ParameterUnitType.Speed,
                            false,
                            0)
                        { Mode = DashboardDataMode.GPSPositionDigital };

                        var ctrllatlong = new DashboardControlShell(latLongDataType) { Width = 600, HideCaption = true };
                        ctrllatlong.Loaded += item.Gauge_Loaded;
                        AddGauge(ctrllatlong);
                    }

                    if (item.Calibration.GetType() == typeof(ContinuousAccelOffsetAverageValueCalibration))
                    {

                        var calchannel = new ChannelInfo(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), null);
                        var vmchannel = new ChannelInfo(new MelmevoChannel("Longitudinal acceleration", 0, VBoxChannel.None), null);
                        var dashdatatype = new DashboardDataType(calchannel.UniqueChannelKeyIncludingGroupId,
                            calchannel.CaptionWithoutUnits,
                            false,
                            ParameterUnitType.Speed,
                            false,
                            0)
                        { Mode = DashboardDataMode.Digital };
                        var ctrl = new DashboardControlShell(dashdatatype) { Width = 600, Height = 100 };
                        ctrl.Loaded += item.Gauge_Loaded;
                        AddGauge(ctrl);
                    }

                    if (item.Calibration.GetType() == typeof(CoastdownSaeJ2263WindSpeedCalibration) || item.Calibration.GetType() == typeof(CoastdownWLTPWindSpeedAndDirectionCalibration))
                    {
                        var calchannel = new ChannelInfo(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), null);

                        var dashdatatype = new DashboardDataType(calchannel.UniqueChannelKeyIncludingGroupId,
                            calchannel.CaptionWithoutUnits,
                            false,
                            ParameterUnitType.Speed,
                            false,
                            0)
                        { Mode = DashboardDataMode.Digital };
                        var ctrl = new DashboardControlShell(dashdatatype) { Width = 600, Height = 100 };
                        ctrl.Loaded += item.Gauge_Loaded;
                        AddGauge(ctrl);

                        var latLongDataType = new DashboardDataType(calchannel.UniqueChannelKeyIncludingGroupId,
                            calchannel.CaptionWithoutUnits,
                            false,
                            ParameterUnitType.Speed,
                            false,
                            0)
                        { Mode = DashboardDataMode.GPSPositionDigital };

                        var ctrllatlong = new DashboardControlShell(latLongDataType) { Width = 600, HideCaption = true };
                        ctrllatlong.Loaded += item.Gauge_Loaded;
                        AddGauge(ctrllatlong);


                        // A third gauge is keyed by the combined Latitude and Longitude flag
                        // channel and uses the three-decimal speed mode.
                        var lattesChannel = new ChannelInfo(new MelmevoChannel(string.Empty, 0, (VBoxChannel.Latitude | VBoxChannel.Longitude)), null);

                        var dashdatatypelongvelocity = new DashboardDataType(lattesChannel.UniqueChannelKeyIncludingGroupId,
                            lattesChannel.CaptionWithoutUnits,
                            false,
                            true
                            )
                        { Mode = DashboardDataMode.DigitalSpeed3DecimalPlaces };

                        ctrllatlong = new DashboardControlShell(dashdatatypelongvelocity) { Width = 600, HideCaption = true };
                        ctrllatlong.Loaded += item.Gauge_Loaded;
                        AddGauge(ctrllatlong);
                    }
                }
            }

            // Raised once after the whole list is rebuilt.
            PropertyChanged.Raise(this, nameof(Gauges));//Notify change.
        }

        /// <summary>
        /// Set from outside this class; while false, Process skips all gauge updates.
        /// </summary>
        public bool DialogDisplayed { get; set; }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises Cancelled only when the value actually changes.
        /// </summary>
        public bool Cancelled
        {
            get => cancelled;
            set
            {
                if (cancelled != value)
                {
                    cancelled = value;
                    PropertyChanged.Raise(this, nameof(Cancelled));
                }
            }
        }

        /// <summary>
        /// Gates the auto-close countdown in calibToPerform_CalibrationComplete.
        /// </summary>
        public bool IsOnline { get; set; }

        /// <summary>
        /// Set both from Refresh on the UI thread and from the countdown timer thread; notification
        /// is raised only on change.
        /// </summary>
        public string CloseMessage
        {
            get => closeMessage;
            set
            {
                if (closeMessage != value)
                {
                    closeMessage = value;
                    PropertyChanged.Raise(this, nameof(CloseMessage));
                }
            }
        }
    }
}
