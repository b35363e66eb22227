using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Utilities;

namespace Melmevo.TestConditions.Mining
{
    /// <summary>
    /// Follows one haul truck through logged samples and collects a cycle result each time the
    /// cycle identification logic reports a completed load-to-dump cycle.
    /// </summary>
    public partial class TxPHGetCycles : BasePropertyChanged, ITestSetup, IGetTxPHCycles, ITestSetupResult
    {
        #region Fields

        private ObservableCollection<CycleResult> results;

        private MiningStatus cycleStatus = MiningStatus.None;

        private TestStatus status = TestStatus.StartConditionMet;

        #endregion

        #region Constructors

        /// <summary>
        /// Any optional argument left null gets a default: first-load-to-last-dump identification,
        /// timers of 500, 20000 and 5, and minimum speeds of 0, 5 and 5.
        /// </summary>
        public TxPHGetCycles(Ecef reference, IRegionList loadSites, IRegionList dumpSites, IRegionList restSites, IWeightDistribution weightDistribution, IAmbientTemperature ambientTemperature = null, ITxPHTimerConfiguration timerConfiguration = null, ITxPHMinimumSpeedConfiguration minimumSpeedConfiguration = null, TxPHCycleIdentification cycleIdentification = null, bool log = true)
        {
            CycleIdentification = cycleIdentification ?? new TxPHFirstLoadToLastDump(log);
            // The identification logic appends finished cycles through this callback, so it must
            // be wired before any data is processed.
            CycleIdentification.AddNewResult = AddResult;
            CycleIdentification.TimerConfiguration = timerConfiguration ?? new TxPHDefaultTimerConfiguration(500, 20000, 5);
            CycleIdentification.MinimumSpeedConfig = minimumSpeedConfiguration ?? new TxPHDefaultMinimumSpeedConfiguration(0, 5, 5);
            CycleIdentification.SetSites(reference, loadSites, dumpSites, restSites);
            // Clears only the loaded flag, so every run starts as empty whatever flags were set
            // before.
            CycleStatus &= ~MiningStatus.IsLoaded;
            // Channel indices are reset so the first processed sample finds its channels again.
            CycleIdentification.ResetChannelIndices();
            results = new ObservableCollection<CycleResult>();
            CycleIdentification.SetWeightDistribution(weightDistribution);
            CycleIdentification.SetAmbientTemperature(ambientTemperature);
        }

        #endregion

        #region Properties - Interface

        /// <inheritdoc />
        ///<summary>Gets or sets the status of the various mining states</summary>
        public MiningStatus CycleStatus 
        {
            get 
            {
                return cycleStatus;
            }
            private set 
            {
                if (value != cycleStatus) 
                {
                    cycleStatus = value;

                    RaisePropertyChanged(nameof(CycleStatus));
                }
            }
        }

        /// <inheritdoc />
        /// <summary>
        /// Gets the dump sites.
        /// </summary>
        public IRegionList DumpSites => CycleIdentification?.DumpSites;

        /// <inheritdoc />
        /// <summary>
        /// Gets and sets the Id of the test.
        /// Used for rule book and logging purposes
        /// </summary>
        public string Id { get; set; }

        /// <inheritdoc />
        /// <summary>
        /// Gets the load sites
        /// </summary>
        public IRegionList LoadSites => CycleIdentification?.LoadSites;
        
        /// <inheritdoc cref="ITestSetup.LineResults"/>
        public List<ILineResult> LineResults => null;

        /// <inheritdoc />
        /// <summary>Gets the required channels for a test.</summary>
        /// <returns>An enumerable object containing channels.</returns>
        public ReadOnlyCollection<MelmevoChannelResult> RequiredChannels => CycleIdentification.RequiredChannels;

        /// <inheritdoc />
        /// <summary>
        /// Gets the rest sites.
        /// </summary>
        public IRegionList RestSites => CycleIdentification?.RestSites;

        /// <inheritdoc />
        /// <summary>
        /// Gets the result set
        /// </summary>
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

        /// <inheritdoc />
        /// <summary>
        /// Gets the test results
        /// </summary>
        public List<ITestResult> TestResults
        {
            // Builds a new list on each read, so callers can change it without touching Results;
            // this gives null only when results is null.
            get
            {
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

        /// <inheritdoc />
        /// <summary>
        /// Gets the status of the test
        /// </summary>
        public TestStatus Status => status;
        
        /// <inheritdoc />
        /// <summary>
        /// Gets or sets a value indicating whether this test is a supplementary test.
        /// </summary>
        public bool SupplementaryTest { get; set; }

        /// <inheritdoc />
        /// <summary>
        /// Gets or sets a value indicating whether the start point is in the validation region.
        /// </summary>
        public bool ValidationRegion { get; set; }

        #endregion



        #region Properties

        /// <summary>
        /// Gets the cycleIdentification logic.
        /// </summary>
        private TxPHCycleIdentification CycleIdentification { get; set; }

        #endregion

        #region Events - Interface

        /// <summary>
        /// Method to add the weight channel with values from the given weight distribution.
        /// </summary>
        /// <param name="samples">The samples to add a channel to.</param>
        /// <param name="results">The list of mining cycle results.</param>
        /// <param name="weightDistribution">The weight distribution to use.</param>
        /// <param name="channelName">The name to use for the added channel.</param>
        /// <param name="weightUnit">The weight unit to use.</param>
        /// <param name="isLoaded">If the truck is loaded at the start of a new day without any results.</param>
        /// <returns>The samples with a weight channel added.</returns>
        public IEnumerable<Sample> AddWeightChannel(IEnumerable<Sample> samples, IList<CycleResult> results, IWeightDistribution weightDistribution, string channelName = "Weight", string weightUnit = "Ton", bool isLoaded = false)
        {
            // dayCount adds whole days of 86400 seconds so that times past midnight keep rising
            // instead of wrapping back to zero.
            int utcIndex = -1, loadIndex = 0, dumpIndex = 0, weightChannelIndex = -1, dayCount = 0;

            double oldUtcTime = double.NaN;

            double[] loadTimes = Array.Empty<double>();

            double[] dumpTimes = Array.Empty<double>();

            foreach (Sample sample in samples)
            {
                int oldDayCount;

                // The load and dump tables are built only once, on the first sample, because that
                // sample also supplies the channel indices.
                if (loadTimes.Length == 0)
                {   // Set up load and dump times before adding the channel.
                    if (results == null || results.Count == 0)
                    {
                        loadTimes = new double[1];

                        dumpTimes = new double[1];
                    }
                    else
                    {
                        loadTimes = new double[results.Count + 1];

                        dumpTimes = new double[results.Count + 1];

                        oldDayCount = 0;

                        for (int i = 0; i < results.Count; i++)
                        {
                            if (i > 0)
                            {
                                // A start time earlier than the previous load time means the cycle
                                // crossed midnight. For example, a start at 100 after a load at
                                // 86000 becomes 86500.
                                if ((double)results[i].StartTime + (dayCount * 86400) < loadTimes[i - 1])
                                {
                                    dayCount++;
                                }
                            }

                            loadTimes[i] = (double)results[i].StartTime + (dayCount * 86400);

                            dumpTimes[i] = (double)results[i].DumpTime;

                            if (i > 0)
                            {
                                if ((double)results[i].DumpTime + (dayCount * 86400) < dumpTimes[i - 1])
                                {
                                    // The count moves on only if the load check for this cycle did
                                    // not already move it, so one midnight is never counted twice.
                                    if (oldDayCount == dayCount)
                                    {
                                        dayCount++;
                                    }
                                }
                            }

                            dumpTimes[i] = (double)results[i].DumpTime + (dayCount * 86400);

                            oldDayCount = dayCount;
                        }
                    }

                    // A final MaxValue entry acts as a sentinel, so loadIndex and dumpIndex never
                    // run past the end after the last real cycle.
                    loadTimes[loadTimes.Length - 1] = double.MaxValue;

                    dumpTimes[dumpTimes.Length - 1] = double.MaxValue;

                    // If the weight channel already exists, its value is overwritten; otherwise a
                    // new channel is added to each sample.
                    weightChannelIndex = sample.CanChannels.Channels.FindIndex(c => c.Equals(new MelmevoChannel(channelName, 0.0, weightUnit)));

                    utcIndex = sample.StandardChannels.Channels.FindIndex(c => c.StandardChannel == VBoxChannel.Time);

                    if (utcIndex == -1)
                    {
                        throw new ArgumentException("Sample does not contain UTC time.");
                    }

                    oldUtcTime = sample.StandardChannels.Channels[utcIndex].Value;

                    // The count from the result tables is dropped, so sample times count days from
                    // their own start again.
                    dayCount = 0;
                }

                // A rollover is counted only when time goes backwards after 23:00 (82800 s), so
                // small backward jitter earlier in the day does not add a day.
                if (sample.StandardChannels.Channels[utcIndex].Value < oldUtcTime && oldUtcTime > 82800)
                {
                    dayCount++;
                }

                // The truck switches between empty and loaded at each load time, then at each dump
                // time, and each switch uses up one table entry.
                if (isLoaded)
                {
                    if (sample.StandardChannels.Channels[utcIndex].Value + (dayCount * 86400) >= dumpTimes[dumpIndex])
                    {
                        isLoaded = false;

                        dumpIndex++;
                    }
                }
                else
                {
                    if (sample.StandardChannels.Channels[utcIndex].Value + (dayCount * 86400) >= loadTimes[loadIndex])
                    {
                        isLoaded = true;

                        loadIndex++;
                    }
                }

                // The weight comes only from the loaded or empty tonnage, with no value in
                // between.
                if (weightChannelIndex == -1)
                {
                    sample.CanChannels.Channels.Add(new MelmevoChannel(channelName, isLoaded ? weightDistribution.LoadedWeightTonne : weightDistribution.EmptyWeightTonne, weightUnit));
                }
                else
                {
                    sample.CanChannels.Channels[weightChannelIndex].Value = isLoaded ? weightDistribution.LoadedWeightTonne : weightDistribution.EmptyWeightTonne;
                }

                oldUtcTime = sample.StandardChannels.Channels[utcIndex].Value;

                // The result is lazy: nothing above runs and no sample changes until the caller
                // enumerates.
                yield return sample;
            }
        }


        /// <summary>
        /// This method is to process the real time data of a test.
        /// </summary>
        /// <param name="vboxType">The type of vbox.</param>
        /// <param name="gpsLatency">The latency of the GPS.</param>
        /// <param name="data">THe collection of samples of data.</param>
        /// <param name="sampleRateHz">The sample rate.</param>
        /// <param name="index">The index of the most up to date value.</param>
        /// <param name="updatedPreviousSamples">Specifies that the previous samples have been updated.</param>
        public void ProcessData(VBoxType vboxType, double gpsLatency, Collection<Sample> data, double sampleRateHz, int index, out bool updatedPreviousSamples)
        {
            updatedPreviousSamples = false;

            int newIndex = index;

            // Subscribers can add channels to the newest sample before it is processed.
            OnPreProcessData?.Invoke(this, new AddChannelsEventArgs(data[index]));

            // Samples reported as over-samples skip speed and cycle updates, so they never move
            // the cycle status.
            if (!TestSetup.CheckForOverSamples(vboxType, data, index, out newIndex))
            {
                CycleIdentification.GetDistanceAndSpeed(data[index], sampleRateHz);

                CycleStatus = CycleIdentification.GetCycles(CycleStatus);
            }
        }

        /// <summary>
        /// This method is to add a result to the results list.
        /// </summary>
        /// <param name="result">The result.</param>
        internal void AddResult(CycleResult result)
        {
            Results.Add(result);
        }

        public System.EventHandler<AddChannelsEventArgs> OnPreProcessData;

        #endregion




    }
}
