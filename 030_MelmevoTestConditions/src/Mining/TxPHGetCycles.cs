using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.Core.Win;
using Melmevo.Utilities;

namespace Melmevo.TestConditions.Mining
{
    /// <summary>
    /// The TxPH Test class
    /// </summary>
    public class TxPHGetCycles : BasePropertyChanged, ITestSetup, IGetTxPHCycles, ITestSetupResult
    {
        #region Fields

        private MiningStatus cycleStatus;

        private ObservableCollection<CycleResult> results;
        private TestStatus status = TestStatus.Invalid;
        public EventHandler<AddChannelsEventArgs> OnPreProcessData;
        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TxPHGetCycles"/> class.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <param name="loadSites">The load sites.</param>
        /// <param name="dumpSites">The dump sites.</param>
        /// <param name="restSites">The rest sites.</param>
        /// <param name="weightDistribution">The weight distribution.</param>
        /// <param name="ambientTemperature">The ambient temperature.</param>
        /// <param name="timerConfiguration">The timer configuration.</param>
        /// <param name="minimumSpeedConfiguration">The minimum speed configuration.</param>
        /// <param name="cycleIdentification">The cycle identification.</param>
        /// <param name="log">Log information.</param>
        public TxPHGetCycles(Ecef reference, IRegionList loadSites, IRegionList dumpSites, IRegionList restSites,
            IWeightDistribution weightDistribution, IAmbientTemperature ambientTemperature = null,
            ITxPHTimerConfiguration timerConfiguration = null,
            ITxPHMinimumSpeedConfiguration minimumSpeedConfiguration = null, TxPHCycleIdentification cycleIdentification = null, bool log = true)
        {
            // Without a supplied strategy, cycles are identified from first load to last dump, and
            // the log flag is passed on to that default.
            CycleIdentification = cycleIdentification ?? new TxPHFirstLoadToLastDump(log);
            // Every cycle the identification completes is routed through AddResult, so results
            // arrive on the UI dispatcher.
            CycleIdentification.AddNewResult = AddResult;
            // Defaults are 500, 20000 and 5, passed in the order the default timer configuration
            // takes them.
            CycleIdentification.TimerConfiguration = timerConfiguration ?? new TxPHDefaultTimerConfiguration(500, 20000, 5);
            // Defaults are 0, 5 and 5, passed in the order the default minimum-speed configuration
            // takes them.
            CycleIdentification.MinimumSpeedConfig = minimumSpeedConfiguration ?? new TxPHDefaultMinimumSpeedConfiguration(0, 5, 5);
            // Sites are set before the channel indices are reset and before weight and temperature
            // are supplied.
            CycleIdentification.SetSites(reference, loadSites, dumpSites, restSites);

            // Clears the in-progress and dump-reached flags so a new instance never starts
            // mid-trial; this runs before ResetChannelIndices so the identification begins from a
            // clean state.
            CycleStatus &= ~(MiningStatus.TrialInProgress | MiningStatus.DumpSiteReached);
            CycleIdentification.ResetChannelIndices();

            results = new ObservableCollection<CycleResult>();
            CycleIdentification.SetWeightDistribution(weightDistribution);
            CycleIdentification.SetAmbientTemperature(ambientTemperature);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the cycle status.
        /// </summary>
        /// <value>
        /// The cycle status.
        /// </value>
        public MiningStatus CycleStatus
        {
            get => cycleStatus;
            private set
            {
                // Only a real change raises PropertyChanged, so the repeated assignment on every
                // sample stays quiet when the status holds.
                if (value != cycleStatus)
                {
                    cycleStatus = value;
                    RaisePropertyChanged(nameof(CycleStatus));
                }
            }
        }

        /// <summary>
        /// Gets the dump sites defined for this cycle identification setup
        /// </summary>
        /// <value>
        /// The dump sites.
        /// </value>
        public IRegionList DumpSites => CycleIdentification?.DumpSites;

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public string Id { get; set; }

        /// <summary>
        /// Gets the load sites defined for this cycle identification setup
        /// </summary>
        /// <value>
        /// The load sites.
        /// </value>
        public IRegionList LoadSites => CycleIdentification?.LoadSites;

        /// <summary>
        /// Gets the line results.
        /// </summary>
        /// <value>
        /// The line results.
        /// </value>
        public List<ILineResult> LineResults => null;

        /// <summary>
        /// Gets the required channels.
        /// </summary>
        /// <value>
        /// The required channels.
        /// </value>
        public ReadOnlyCollection<MelmevoChannelResult> RequiredChannels => CycleIdentification.RequiredChannels;

        /// <summary>
        /// Gets the rest sites defined for this cycle identification setup
        /// </summary>
        /// <value>
        /// The rest sites.
        /// </value>
        public IRegionList RestSites => CycleIdentification?.RestSites;

        /// <summary>
        /// Gets the results.
        /// </summary>
        /// <value>
        /// The results.
        /// </value>
        public ObservableCollection<CycleResult> Results
        {
            get
            {
                return results;
            }
            private set
            {
                results = value;
                RaisePropertyChanged(nameof(Results));
            }
        }

        /// <summary>
        /// Gets the test results.
        /// </summary>
        /// <value>
        /// The test results.
        /// </value>
        public List<ITestResult> TestResults
        {
            get
            {
                // Returns null rather than an empty list when no result collection exists; callers
                // must check for null.
                List<ITestResult> testResults = null;
                if (results != null)
                {
                    testResults = new List<ITestResult>(results.Count);
                    foreach (CycleResult result in results)
                    {
                        testResults.Add(result);
                    }
                }

                return testResults;
            }
        }

        /// <summary>
        /// Gets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public TestStatus Status => status;

        /// <summary>
        /// Gets or sets a value indicating whether [supplementary test].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [supplementary test]; otherwise, <c>false</c>.
        /// </value>
        public bool SupplementaryTest { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [validation region].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [validation region]; otherwise, <c>false</c>.
        /// </value>
        public bool ValidationRegion { get; set; }

        /// <summary>
        /// Gets or sets the cycle identification.
        /// </summary>
        /// <value>
        /// The cycle identification.
        /// </value>
        private TxPHCycleIdentification CycleIdentification { get; set; }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Adds the weight channel.
        /// </summary>
        /// <param name="samples">The samples.</param>
        /// <param name="results">The results.</param>
        /// <param name="weightDistribution">The weight distribution.</param>
        /// <param name="channelName">Name of the channel.</param>
        /// <param name="weightUnit">The weight unit.</param>
        /// <param name="isLoaded">if set to <c>true</c> [is loaded].</param>
        /// <returns></returns>
        public IEnumerable<Sample> AddWeightChannel(IEnumerable<Sample> samples, IList<CycleResult> results, IWeightDistribution weightDistribution, string channelName = "Weight", string weightUnit = "Ton", bool isLoaded = false)
        {
            // Streams the samples lazily and writes a loaded or empty weight value into each one.
            // Nothing runs until the caller enumerates, and the samples are changed in place as
            // they are yielded.
            int utcIndex = -1;
            int loadIndex = 0;
            int dumpIndex = 0;
            int weightChannelIndex = -1;
            var dayCount = 0;
            var oldUtcTime = double.NaN;
            double[] loadTimes = new double[0];
            double[] dumpTimes = new double[0];
            foreach (Sample s in samples)
            {
                // The cycle time tables are built on the first sample only, because the weight
                // channel and UTC indices are taken from that sample.
                if (loadTimes.Length == 0)
                {
                    if (results == null || results.Count == 0)
                    {
                        // With no cycles, only the sentinel slot exists, so every sample stays at
                        // the starting isLoaded state.
                        loadTimes = new double[1];
                        dumpTimes = new double[1];
                    }
                    else
                    {
                        // One slot per cycle plus a final sentinel slot.
                        loadTimes = new double[results.Count + 1];
                        dumpTimes = new double[results.Count + 1];
                        int lastDay = 0;

                        // Cycle times are seconds of day. When a time falls below the one before
                        // it, the day has rolled over, so 86400 is added per rollover. For
                        // example, a load at 86000 followed by one at 300 becomes 300 + 86400 =
                        // 86700.
                        for (int i = 0; i < results.Count; i++)
                        {
                            if (i > 0 && results[i].StartTime + dayCount * 86400 < loadTimes[i - 1])
                            {
                                dayCount++;
                            }

                            loadTimes[i] = results[i].StartTime + dayCount * 86400;
                            dumpTimes[i] = results[i].DumpTime;
                            // Catches a dump that rolls past midnight after its own load did not.
                            // The lastDay check stops a second increment when the load in the same
                            // cycle already bumped the day.
                            if (i > 0 && results[i].DumpTime + dayCount * 86400 < dumpTimes[i - 1] && lastDay == dayCount)
                            {
                                dayCount++;
                            }

                            dumpTimes[i] = results[i].DumpTime + dayCount * 86400;
                            lastDay = dayCount;
                        }
                    }

                    // The sentinel value is MaxValue, so once every cycle has been passed, no
                    // later sample can trigger another change of state.
                    loadTimes[loadTimes.Length - 1] = double.MaxValue;
                    dumpTimes[dumpTimes.Length - 1] = double.MaxValue;
                    // An existing channel with this name and unit is reused and overwritten.
                    // Otherwise a new channel is appended to each sample.
                    weightChannelIndex = s.CanChannels.Channels.FindIndex(c => c.Equals(new MelmevoChannel(channelName, 0, weightUnit)));
                    utcIndex = s.StandardChannels.Channels.FindIndex(c => c.StandardChannel == VBoxChannel.Time);
                    if (utcIndex == -1)
                    {
                        // Every timing comparison depends on UTC, so without it no weight can be
                        // assigned.
                        throw new ArgumentException("Sample does not contain UTC time.");
                    }

                    oldUtcTime = s.StandardChannels.Channels[utcIndex].Value;
                    // The sample day counter restarts at zero after the table build has used
                    // dayCount. It has the same baseline as the cycle table, which also starts at
                    // day zero.
                    dayCount = 0;
                }

                // A drop in UTC counts as midnight only when the previous time was past 82800
                // (23:00), so small backward jitter earlier in the day does not add a day.
                if (s.StandardChannels.Channels[utcIndex].Value < oldUtcTime && oldUtcTime > 82800)
                {
                    dayCount++;
                }

                // Loaded and empty alternate. Load and dump indices advance one at a time, so a
                // dump is only looked for after a load has been seen, and the reverse.
                if (isLoaded)
                {
                    if (s.StandardChannels.Channels[utcIndex].Value + dayCount * 86400 >= dumpTimes[dumpIndex])
                    {
                        isLoaded = false;
                        dumpIndex++;
                    }
                }
                else if (s.StandardChannels.Channels[utcIndex].Value + dayCount * 86400 >= loadTimes[loadIndex])
                {
                    isLoaded = true;
                    loadIndex++;
                }

                if (weightChannelIndex == -1)
                {
                    s.CanChannels.Channels.Add(new MelmevoChannel(channelName, isLoaded ? weightDistribution.LoadedWeightTonne : weightDistribution.EmptyWeightTonne, weightUnit));
                }
                else
                {
                    s.CanChannels.Channels[weightChannelIndex].Value = isLoaded ? weightDistribution.LoadedWeightTonne : weightDistribution.EmptyWeightTonne;
                }

                oldUtcTime = s.StandardChannels.Channels[utcIndex].Value;
                yield return s;
            }
        }

        /// <summary>
        /// Handles one sample. Subscribers may add channels first, and oversampled records are
        /// skipped before distance, speed and cycle state are updated.
        /// </summary>
        public void ProcessData(Melmevo.DataSource.VBoxType vboxType, double gpsLatency, Collection<Sample> data, double sampleRateHz, int index)
        {
            int nextIndex = index;
            // Runs before the oversample check, so added channels appear even on samples that are
            // then skipped.
            OnPreProcessData?.Invoke(this, new AddChannelsEventArgs(data[index]));

            if (TestSetup.CheckForOverSamples(vboxType, data, index, out nextIndex))
            {
                return;
            }

            CycleIdentification.GetDistanceAndSpeed(data[index], sampleRateHz);

            CycleStatus = CycleIdentification.GetCycles(CycleStatus);
        }

        internal void AddResult(CycleResult result)
        {
            // Results is an ObservableCollection bound to the UI, so the add is marshalled to the
            // dispatcher thread.
            Helper.ApplicationCurrentDispatcher.Invoke(() => Results.Add(result));
        }

        #endregion Public Methods
    }
}
