/*
 * Adds derived channels (elapsed time, distance, longitudinal, lateral and combined acceleration)
 * to logged samples, and keeps the offered channels in step with what the incoming file provides.
 * UpdateOutgoingData decides which calculated channels the input can support. It rebuilds the
 * persisted selection list and advertises each selected entry as an extra CAN channel in the
 * outgoing file details. DoWork then walks the samples in order, carrying references to the
 * previous sample's channels, and writes each selected value into that sample's CAN channel list.
 * Values in one sample reuse values computed earlier for the same sample, so the order of entries
 * in CalculatedChannels matters.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.VBoxFileProcessor.PluginInterfaces;
using Melmevo.WPF.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Melmevo.VBoxFileProcessor.StandardCalculatedChannelPlugin
{
    /// <summary>
    /// Registered under the same product identifier as the view, as a data-process plugin without
    /// registration; DataContract limits serialization to members marked DataMember, which here is
    /// only calculatedChannels.
    /// </summary>
    [VBoxFileProcessorPlugin(ProductIdentifier = "AAJ", ProductName = "Calculated Channels", RequiresRegistration = false)]
    [DataContract]
    public class StandardCalculatedChannelPluginViewModel : VBoxFileProcessorPluginBase, IStandardCalculatedChannels
    {
        #region Constants

        /// <summary>
        /// Matched against ChannelSelection.Name both when UpdateOutgoingData creates entries and
        /// when DoWork's switch picks a calculation, so each constant must stay identical in both
        /// places.
        /// </summary>
        private const string CombinedAcceleration = "Combined Acceleration";
        private const string DistanceChannelName = "Distance";
        private const string ElapsedTime = "Elapsed Time";
        private const string LateralAcceleration = "Lateral Acceleration";
        private const string LongitudinalAcceleration = "Longitudinal Acceleration";

        #endregion

        #region Variables

        /// <summary>
        /// Starts empty, so Validate reports no error until a non-empty name is assigned.
        /// </summary>
        private string duplicateChannelName = string.Empty;
        /// <summary>
        /// The only serialized state, so the user's channel selections travel with the plugin's
        /// saved data; UpdateOutgoingData reassigns this field to a rebuilt list.
        /// </summary>
        [DataMember]
        private ChannelSelections calculatedChannels;
        /// <summary>
        /// Backing field for SelectionsChanged; UpdateOutgoingData sets it to null during a rebuild
        /// and afterwards points it back at ChannelSelectionChanged.
        /// </summary>
        private Action selectionsChanged;

        #endregion

        #region Properties

        protected override bool PluginRequiresMainSoftwareRegistration => false;

        public ChannelSelections CalculatedChannels => this.calculatedChannels;

        /// <summary>
        /// Gets the type of the plugin
        /// </summary>
        public override Category Category => Category.DataProcess;

        /// <summary>
        /// Gets description
        /// </summary>
        public override string Description => Properties.Resources.Description;

        /// <summary>
        /// Localized names of the standard channels present in the input, rebuilt only when
        /// UpdateOutgoingData runs with changedBySelf false.
        /// </summary>
        public ReadOnlyCollection<string> IncomingStandardChannels { get; private set; }

        /// <summary>
        /// Names of the input's CAN channels, taken before the calculated channels are appended to
        /// the outgoing details.
        /// </summary>
        public ReadOnlyCollection<string> IncomingAdditionalChannels { get; private set; }

        /// <summary>
        /// A non-empty value makes Validate return an error when the whole object is validated.
        /// </summary>
        public string DuplicateChannelName
        {
            get => this.duplicateChannelName;
            set
            {
                this.duplicateChannelName = value;
                this.OnPropertyChanged(nameof(this.DuplicateChannelName));
            }
        }

        /// <summary>
        ///  A callback which allows us to listen for changes to the calculated channel selections
        /// </summary>
        public Action SelectionsChanged
        {
            get => this.selectionsChanged;
            set
            {
                this.selectionsChanged = value;
                this.OnPropertyChanged(nameof(this.SelectionsChanged));
            }
        }

        /// <summary>
        /// Gets title
        /// </summary>
        public override string Title => Properties.Resources.Title;
        #endregion

        /// <summary>
        /// Perform the work of calculating the extra channels
        /// </summary>
        /// <param name="details">Details of the incoming file</param>
        /// <param name="data">The samples from the incoming file</param>
        /// <returns>
        /// All samples from the incoming file with the calculated data added to the equivalent
        /// sample objects.
        /// </returns>
        public override IEnumerable<Sample> DoWork(File.Details details, IEnumerable<Sample> data, AdditionalFileInformations additionalFilesUsed)
        {
            // Nominal time between samples, the reciprocal of the log rate, used wherever a
            // measured time difference is not available.
            var r_fSampleResolutionInSeconds = 1 / details.LogRateHz;

            // The previous sample's channels, kept across iterations so each calculation can form
            // a now-and-then pair; a null reference marks the first sample for that calculation.
            MelmevoChannel l_previousElapsedTimeChannel = null;
            MelmevoChannel l_previousUtcTimeChannel = null;
            MelmevoChannel l_previousSpeedChannel = null;
            MelmevoChannel l_previousLongitudinalAccelerationChannel = null;
            MelmevoChannel l_previousDistanceChannel = null;
            MelmevoChannel l_previousHeadingChannel = null;

            // Speed passed to the satellite-based elapsed-time calculation; it is set on the first
            // sample and afterwards only on samples reporting at least four satellites, so it
            // holds the last speed seen with that many satellites.
            double oldSpeed = 0.0;

            // Each sample is yielded only after it is updated, so no work happens until the caller
            // enumerates the result, and every new enumeration starts again with empty
            // previous-sample state.
            foreach (Sample sample in data)
            {
                // Standard channels are found by type; each is null when the sample has no
                // standard channels or lacks that channel.
                MelmevoChannel l_speedChannel = sample.StandardChannels != null ?
                    sample.StandardChannels.Channels.
                    Where(c => c.StandardChannel == VBoxChannel.Speed).
                    FirstOrDefault() : null;
                MelmevoChannel l_satellitesChannel = sample.StandardChannels != null ?
                    sample.StandardChannels.Channels.
                    Where(c => c.StandardChannel == VBoxChannel.Satellites).
                    FirstOrDefault() : null;
                MelmevoChannel l_utcTimeChannel = sample.StandardChannels != null ?
                    sample.StandardChannels.Channels.
                    Where(c => c.StandardChannel == VBoxChannel.Time).
                    FirstOrDefault() : null;
                MelmevoChannel l_headingChannel = sample.StandardChannels != null ?
                    sample.StandardChannels.Channels.
                    Where(c => c.StandardChannel == VBoxChannel.Heading).
                    FirstOrDefault() : null;

                // Guarantees the sample's calculated-channel list is non-null before any selection
                // is processed.
                if (sample.CalculatedChannels.Channels == null)
                {
                    sample.CalculatedChannels.Channels = new List<MelmevoChannel>();
                }

                // Results for this sample only, reset each time. Later cases read what earlier
                // cases produced: Combined Acceleration needs both accelerations to come before it
                // in CalculatedChannels, and distance and longitudinal acceleration use elapsed
                // time only if it came first.
                MelmevoChannel l_elapsedTimeChannel = null;
                MelmevoChannel l_longitudinalAccelerationChannel = null;
                MelmevoChannel l_distanceChannel = null;
                MelmevoChannel l_lateralAccelerationChannel = null;

                foreach (ChannelSelection selectedchannel in CalculatedChannels)
                {
                    // Only process selected channels that the current input supports.
                    if (selectedchannel.Selected == true && !selectedchannel.IsComingFromPersistence)
                    {
                        double calculatedChannelValue;
                        MelmevoChannel calculatedChannel;

                        // Dispatches on the selection's Name, while the channel written to the
                        // sample is named by DisplayName.
                        switch (selectedchannel.Name)
                        {
                            case ElapsedTime:
                                // With a satellites channel, elapsed time is derived from GPS UTC
                                // time; without one, the branch below advances it from the
                                // previous value and the nominal interval alone.
                                if (l_satellitesChannel != null)
                                {
                                #region Elapsed Time
                                    // The first sample starts the clock at zero and seeds oldSpeed
                                    // from the current speed.
                                    if (l_previousElapsedTimeChannel == null)
                                    {
                                        calculatedChannelValue = 0.0;
                                        if (l_speedChannel != null)
                                        {
                                            oldSpeed = l_speedChannel.Value;
                                        }
                                    }
                                    else if (l_satellitesChannel.Value == 0 && (l_utcTimeChannel == null || l_utcTimeChannel.Value == 0))
                                    {
                                        // With no satellites and no usable UTC time, the previous
                                        // elapsed time is held instead of advanced.
                                        calculatedChannelValue = l_previousElapsedTimeChannel.Value;
                                    }
                                    else
                                    {
                                        // Combines the previous elapsed time, the nominal
                                        // interval, UTC time now and at the previous sample, the
                                        // satellite count narrowed to a byte, and oldSpeed.
                                        calculatedChannelValue = (double)Calculate.ElapsedTime(
                                        new TimeSeconds(l_previousElapsedTimeChannel.Value),
                                        r_fSampleResolutionInSeconds,
                                        new DataNowAndThen(l_utcTimeChannel.Value, l_previousUtcTimeChannel.Value),
                                        (byte)l_satellitesChannel.Value,
                                        oldSpeed,
                                        2.5);

                                        if (l_speedChannel != null && l_satellitesChannel.Value >= 4)
                                        {
                                            oldSpeed = l_speedChannel.Value;
                                        }
                                    }
                                #endregion
                                }
                                else
                                {
                                #region MBL
                                    // Without a satellites channel, the first sample is zero and
                                    // each later value comes from the previous value and the
                                    // nominal interval.
                                    if (l_previousElapsedTimeChannel == null)
                                    {
                                        calculatedChannelValue = 0.0;
                                    }
                                    else
                                    {
                                        calculatedChannelValue = (double)Calculate.ElapsedTime(
                                        new TimeSeconds(l_previousElapsedTimeChannel.Value),
                                        r_fSampleResolutionInSeconds);
                                    }
                                #endregion
                                }

                                // Upserts by display name: an existing CAN channel of that name is
                                // overwritten, otherwise one is added with the selection's units,
                                // so this code never adds that name twice to one sample.
                                l_elapsedTimeChannel = sample.CanChannels.Channels.FirstOrDefault(c => c.Name == selectedchannel.DisplayName);
                                
                                if (l_elapsedTimeChannel == null)
                                {
                                    l_elapsedTimeChannel = new MelmevoChannel(selectedchannel.DisplayName, calculatedChannelValue, selectedchannel.Units);
                                    sample.CanChannels.Channels.Add(l_elapsedTimeChannel);
                                }
                                else
                                {
                                    l_elapsedTimeChannel.Value = calculatedChannelValue;
                                }

                                break;

                            case LongitudinalAcceleration:
                                // The first processed sample has no previous longitudinal value,
                                // so the speed change is taken from zero over one nominal
                                // interval.
                                if (l_previousLongitudinalAccelerationChannel == null)
                                {
                                #region LONG ACCEL - first
                                    calculatedChannelValue = (double)Calculate.LongitudinalAcceleration(
                                        new DataNowAndThen(l_speedChannel.Value, 0.0),
                                        r_fSampleResolutionInSeconds);
                                #endregion
                                }
                                else
                                {
                                #region LONG ACCEL - not first
                                    // When elapsed time exists for both this and the previous
                                    // sample, the speed change is taken over their measured time
                                    // difference; otherwise over the nominal interval.
                                    if (l_elapsedTimeChannel != null && l_previousElapsedTimeChannel != null)
                                    {
                                        calculatedChannelValue = (double)Calculate.LongitudinalAcceleration(
                                        new DataNowAndThen(l_speedChannel.Value, l_previousSpeedChannel.Value),
                                        new DataNowAndThen(l_elapsedTimeChannel.Value, l_previousElapsedTimeChannel.Value));
                                    }
                                    else
                                    {
                                        calculatedChannelValue = (double)new AccelerationG(Calculate.LongitudinalAcceleration(
                                        new DataNowAndThen(l_speedChannel.Value, l_previousSpeedChannel.Value),
                                        r_fSampleResolutionInSeconds));
                                    }
                                #endregion
                                }

                                l_longitudinalAccelerationChannel = sample.CanChannels.Channels.FirstOrDefault(c => c.Name == selectedchannel.DisplayName);

                                if (l_longitudinalAccelerationChannel == null)
                                {
                                    l_longitudinalAccelerationChannel = new MelmevoChannel(selectedchannel.DisplayName, calculatedChannelValue, selectedchannel.Units);
                                    sample.CanChannels.Channels.Add(l_longitudinalAccelerationChannel);
                                }
                                else
                                {
                                    l_longitudinalAccelerationChannel.Value = calculatedChannelValue;
                                }

                                // Set inside the case rather than at the end of the sample, and
                                // used only to tell the first sample from later ones.
                                l_previousLongitudinalAccelerationChannel = l_longitudinalAccelerationChannel;
                                break;

                            case DistanceChannelName:
                                // Distance starts at zero, then accumulates from the previous
                                // distance, the speed at both samples and the time step between
                                // them.
                                if (l_previousDistanceChannel == null)
                                {
                                    calculatedChannelValue = 0.0;
                                }
                                else
                                {
                                    // The overloads that take acceleration are used only when
                                    // longitudinal acceleration was already computed for this
                                    // sample. The time step is the elapsed-time difference when
                                    // elapsed time exists for this sample, else the UTC time
                                    // difference.
                                    if (l_longitudinalAccelerationChannel != null)
                                    {
                                        if (l_elapsedTimeChannel != null)
                                        {
                                            calculatedChannelValue = (double)Calculate.Distance(
                                            new DistanceMetres(l_previousDistanceChannel.Value),
                                            new DataNowAndThen(l_speedChannel.Value, l_previousSpeedChannel.Value),
                                            l_elapsedTimeChannel.Value - l_previousElapsedTimeChannel.Value,
                                            new AccelerationG(l_longitudinalAccelerationChannel.Value));
                                        }
                                        else
                                        {
                                            calculatedChannelValue = (double)Calculate.Distance(
                                            new DistanceMetres(l_previousDistanceChannel.Value),
                                            new DataNowAndThen(l_speedChannel.Value, l_previousSpeedChannel.Value),
                                            l_utcTimeChannel.Value - l_previousUtcTimeChannel.Value,
                                            new AccelerationG(l_longitudinalAccelerationChannel.Value));
                                        }
                                    }
                                    else
                                    {
                                        if (l_elapsedTimeChannel != null)
                                        {
                                            calculatedChannelValue = (double)Calculate.Distance(
                                            new DistanceMetres(l_previousDistanceChannel.Value),
                                            new DataNowAndThen(l_speedChannel.Value, l_previousSpeedChannel.Value),
                                            l_elapsedTimeChannel.Value - l_previousElapsedTimeChannel.Value);
                                        }
                                        else
                                        {
                                            calculatedChannelValue = (double)Calculate.Distance(
                                            new DistanceMetres(l_previousDistanceChannel.Value),
                                            new DataNowAndThen(l_speedChannel.Value, l_previousSpeedChannel.Value),
                                            l_utcTimeChannel.Value - l_previousUtcTimeChannel.Value);
                                        }
                                    }
                                }

                                l_distanceChannel = sample.CanChannels.Channels.FirstOrDefault(c => c.Name == selectedchannel.DisplayName);

                                if (l_distanceChannel == null)
                                {
                                    l_distanceChannel = new MelmevoChannel(selectedchannel.DisplayName, calculatedChannelValue, selectedchannel.Units);
                                    sample.CanChannels.Channels.Add(l_distanceChannel);
                                }
                                else
                                {
                                    l_distanceChannel.Value = calculatedChannelValue;
                                }

                                // Updated here so the next sample accumulates onto this value.
                                l_previousDistanceChannel = l_distanceChannel;
                                break;

                            case LateralAcceleration:
                                // The previous heading is refreshed every sample, so this
                                // zero-heading, zero-speed form applies on the first sample or
                                // after a sample without a heading channel.
                                if (l_previousHeadingChannel == null)
                                {
                                    calculatedChannelValue = (double)Calculate.LateralAcceleration(
                                        new DataNowAndThen(l_headingChannel.Value, 0.0),
                                        r_fSampleResolutionInSeconds,
                                        new SpeedKilometresPerHour(0.0));
                                }
                                else
                                {
                                    // Heading change over one nominal interval at the current
                                    // speed, passed as kilometres per hour.
                                    calculatedChannelValue = (double)Calculate.LateralAcceleration(
                                        new DataNowAndThen(l_headingChannel.Value, l_previousHeadingChannel.Value),
                                        r_fSampleResolutionInSeconds,
                                        new SpeedKilometresPerHour(l_speedChannel.Value));
                                }

                                l_lateralAccelerationChannel = sample.CanChannels.Channels.FirstOrDefault(c => c.Name == selectedchannel.DisplayName);

                                if (l_lateralAccelerationChannel == null)
                                {
                                    l_lateralAccelerationChannel = new MelmevoChannel(selectedchannel.DisplayName, calculatedChannelValue, selectedchannel.Units);
                                    sample.CanChannels.Channels.Add(l_lateralAccelerationChannel);
                                }
                                else
                                {
                                    l_lateralAccelerationChannel.Value = calculatedChannelValue;
                                }

                                break;
                            case CombinedAcceleration:
                                 // Magnitude of the two acceleration components computed earlier
                                 // in this sample, e.g. 0.3 g lateral and 0.4 g longitudinal give
                                 // sqrt(0.09 + 0.16) = 0.5 g.
                                 calculatedChannelValue = Math.Sqrt(Math.Pow(l_lateralAccelerationChannel.Value, 2) + Math.Pow(l_longitudinalAccelerationChannel.Value, 2));

                                calculatedChannel = sample.CanChannels.Channels.FirstOrDefault(c => c.Name == selectedchannel.DisplayName);

                                if (calculatedChannel == null)
                                {
                                    calculatedChannel = new MelmevoChannel(selectedchannel.DisplayName, calculatedChannelValue, selectedchannel.Units);
                                    sample.CanChannels.Channels.Add(calculatedChannel);
                                }
                                else
                                {
                                    calculatedChannel.Value = calculatedChannelValue;
                                }

                                break;
                        }
                    }
                }

                // These four references advance only after every selection is processed, so each
                // case above saw the previous sample's values; elapsed time becomes null here if
                // it was not computed for this sample.
                l_previousElapsedTimeChannel = l_elapsedTimeChannel;
                l_previousUtcTimeChannel = l_utcTimeChannel;
                l_previousSpeedChannel = l_speedChannel;
                l_previousHeadingChannel = l_headingChannel;
                yield return sample;
            }
        }

        /// <summary>
        /// Validate the UI
        /// </summary>
        /// <param name="propertyName">Name of the property that's changed</param>
        /// <returns>An empty string if there are no problems, an error message if there are</returns>
        public override string Validate(string propertyName)
        {
            // An empty property name means whole-object validation; only then does a pending
            // duplicate channel name return the fixed NonDisplayedError string.
            if (string.IsNullOrEmpty(propertyName) && !string.IsNullOrEmpty(this.DuplicateChannelName))
            {
                return "NonDisplayedError";
            }

            return string.Empty;
        }

        protected override File.Details UpdateOutgoingData(File.Details incomingData, bool changedBySelf)
        {
            // The incoming channel name lists are rebuilt only for changes arriving from upstream,
            // not for updates this plugin triggered itself.
            if (!changedBySelf)
            {
                var allStandardChannels = Enum.GetValues(typeof(VBoxChannel));
                // Multi-file input carries a MultipleFileInfo whose channel unions are used;
                // otherwise the single file's own available channels are used.
                var filesInfo = incomingData.CustomObject as MultipleFileInfo;
                VBoxChannel availableStandardChannels = filesInfo != null ? filesInfo.StandardChannelsUnion : incomingData.AvailableChannels;
                //If the VBOx hasn't got any CAN devices, the CustomObject will be null, we should still show the GPS Calculated channels
                var availableCanChannels = filesInfo != null ? filesInfo.AdditionalChannelsUnion : new ReadOnlyCollection<File.CanChannel>(incomingData.AvailableCanChannels);

                // VBoxChannel is used as a bit mask: each enum value sharing a bit with the
                // available mask becomes its localized name.
                var incomingStandardChannels = allStandardChannels.Cast<VBoxChannel>().
                    Where(channel => (availableStandardChannels & channel) != 0).
                    Select(channel => GlobalisedEnumConverter.ConvertToString(channel)).ToList();

                // Names are copied into a list now, before AddOrRemoveCalculatedChannel appends
                // the calculated channels to the details' CAN channel list.
                var incomingAdditionalChannels = availableCanChannels.Select(canChannel => canChannel.Name).ToList();

                this.IncomingStandardChannels = new ReadOnlyCollection<string>
                    (incomingStandardChannels);

                this.IncomingAdditionalChannels = new ReadOnlyCollection<string>
                    (incomingAdditionalChannels);

                OnPropertyChanged(nameof(this.IncomingStandardChannels));
                OnPropertyChanged(nameof(this.IncomingAdditionalChannels));
            }

            // The callback is cleared while the selections are rebuilt and restored in finally,
            // even if the rebuild throws, so it cannot reach OutgoingDataChanged partway through.
            this.SelectionsChanged = null;
            try
            {
                // Works on a new ChannelSelections built from the current one, or an empty one
                // before any exist; the field is replaced only after every channel has been
                // handled.
                var l_calculatedChannelHandler = this.CalculatedChannels == null ? new ChannelSelections() : new ChannelSelections(this.CalculatedChannels);
                // These flags test the file's own AvailableChannels, not the multi-file union used
                // above; hasOnlySatellitesChannel tests the Time flag.
                bool hasSpeedChannel = (incomingData.AvailableChannels & VBoxChannel.Speed) == VBoxChannel.Speed;
                bool hasSpeedAndHeadingChannels = hasSpeedChannel && (incomingData.AvailableChannels & VBoxChannel.Heading) == VBoxChannel.Heading;
                bool hasOnlySatellitesChannel = (incomingData.AvailableChannels & VBoxChannel.Time) == VBoxChannel.Time;
                // Combined acceleration is offered only when the log rate is non-zero and the
                // lateral and longitudinal entries are both present and selected, judged on the
                // selections before this call adds or removes anything.
                bool showCombinedAcceleration = incomingData.LogRateHz == 0 ? false : l_calculatedChannelHandler.Where(c => c.Name == LateralAcceleration && c.Selected).Any() && l_calculatedChannelHandler.Where(c => c.Name == LongitudinalAcceleration && c.Selected).Any();

                // Each call keeps or creates the named entry when its condition holds and, if
                // selected, advertises it in incomingData; when the condition fails, only entries
                // not restored from persistence are removed.
                AddOrRemoveCalculatedChannel(incomingData, l_calculatedChannelHandler, DistanceChannelName, "m", hasSpeedChannel);
                AddOrRemoveCalculatedChannel(incomingData, l_calculatedChannelHandler, LongitudinalAcceleration, "g", hasSpeedChannel);
                AddOrRemoveCalculatedChannel(incomingData, l_calculatedChannelHandler, LateralAcceleration, "g", hasSpeedAndHeadingChannels);
                AddOrRemoveCalculatedChannel(incomingData, l_calculatedChannelHandler, CombinedAcceleration, "g", showCombinedAcceleration);
                AddOrRemoveCalculatedChannel(incomingData, l_calculatedChannelHandler, ElapsedTime, "s", hasOnlySatellitesChannel);

                this.calculatedChannels = l_calculatedChannelHandler;
                OnPropertyChanged(nameof(this.CalculatedChannels));
                // The returned details now list the selected calculated channels among
                // AvailableCanChannels, so later stages see them like any CAN channel.
                return incomingData;
            }
            finally
            {
                this.SelectionsChanged = this.ChannelSelectionChanged;
            }
        }

        #region private methods

        /// <summary>
        /// Finds the entry by Name. When add is true, a missing entry is created with the given
        /// unit, and an existing one has IsComingFromPersistence cleared so DoWork will compute it.
        /// A selected entry is then published as a CAN channel unless it must accept an alternate
        /// name and has none. When add is false, entries restored from persistence are kept, so a
        /// saved choice survives an input that cannot supply the channel, and other entries are
        /// removed.
        /// </summary>
        private void AddOrRemoveCalculatedChannel(File.Details incomingData, ChannelSelections target, string name, string unit, bool add)
        {
            var l_calculatedChannel = target.Where(c => c.Name == name).FirstOrDefault();
            if (add)
            {
                if (l_calculatedChannel == null)
                {
                    l_calculatedChannel = new ChannelSelection(name, unit);
                    target.Add(l_calculatedChannel);
                }
                else
                {
                    l_calculatedChannel.IsComingFromPersistence = false;
                }

                if (l_calculatedChannel.IsComingFromPersistence == false)
                {
                    if (l_calculatedChannel.Selected)
                    {
                        // Publishes DisplayName and Units, the same name DoWork looks up and
                        // writes in each sample.
                        if (!l_calculatedChannel.MustAcceptAlternateName || string.IsNullOrEmpty(l_calculatedChannel.AlternateName) == false)
                        {
                            incomingData.AvailableCanChannels.Add(new File.CanChannel(l_calculatedChannel.DisplayName, l_calculatedChannel.Units));
                        }
                    }
                }
            }
            else if (l_calculatedChannel != null)
            {
                if (!l_calculatedChannel.IsComingFromPersistence)
                {
                    //If the channel wasn't from persistence, remove it.
                    target.Remove(l_calculatedChannel);
                }
            }
        }

        /// <summary>
        /// Target of SelectionsChanged; it asks the base class to recompute outgoing data through
        /// OutgoingDataChanged.
        /// </summary>
        private void ChannelSelectionChanged()
        {
            this.OutgoingDataChanged();
        }

        #endregion private methods

        #region AutoTest

        /// <summary>
        /// Runs ChannelSelectionChanged directly, without going through the SelectionsChanged
        /// callback.
        /// </summary>
        public void TestChannelSelectionChanged()
        {
            this.ChannelSelectionChanged();
        }

        #endregion // AutoTest
    }
}
