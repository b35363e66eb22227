/*
 * Adds local X and Y position channels, in metres, to each sample of a processed sample stream.
 * DoWork walks the samples lazily, sets up a base point from the first sample carrying latitude
 * and longitude, converts each sample's position to metres and writes the results as channels
 * named by the two configurable properties. UpdateOutgoingData declares the same two names with
 * units "m" in the file details, and the name setters call OutgoingDataChanged whenever a name
 * changes. Validate reports an empty channel name as a mandatory-field error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile.File;
using Melmevo.LapTiming;
using Melmevo.Maths;
using Melmevo.VBoxFileProcessor.Properties;
using Resources_Local = Melmevo.VBoxFileProcessor.LocalXYPlugin.Properties.Resources;
using Resources = Melmevo.VBoxFileProcessor.Properties.Resources;
using CanChannel = Melmevo.FileRoutines.MelmevoDataFile.File.CanChannel;

namespace Melmevo.VBoxFileProcessor.LocalXYPlugin
{
    [VBoxFileProcessorPlugin(ProductName = "Local XY", ProductIdentifier = "AAD", RequiresRegistration = false)]
    [DataContract]
    [CLSCompliant(false)]
    public class LocalXYPluginViewModel : VBoxFileProcessorPluginBase
    {
        /// <summary>
        /// Data-contract serialized name of the output channel that receives the X coordinate; it
        /// defaults to "X".
        /// </summary>
        [DataMember]
        private string xChannelName = "X";

        [DataMember]
        private string yChannelName = "Y";
        public LocalXYPluginViewModel()
        {
        }

        public string XChannelName
        {
            get => this.xChannelName;

            // The comparison is ordinal and case-sensitive, so renaming "X" to "x" still counts as
            // a change, while an identical value returns early and raises neither a notification
            // nor an outgoing-data update.
            set
            {
                if (string.Equals(this.xChannelName, value))
                {
                    return;
                }

                this.xChannelName = value;
                this.OnPropertyChanged(nameof(XChannelName));
                // Called after the name is stored, so the declarations built by UpdateOutgoingData
                // can pick up the new name.
                this.OutgoingDataChanged();
            }
        }

        public string YChannelName
        {
            get => this.yChannelName;

            set
            {
                // Same early return as XChannelName, so an unchanged value raises nothing.
                if (string.Equals(this.yChannelName, value))
                {
                    return;
                }

                this.yChannelName = value;
                this.OnPropertyChanged(nameof(YChannelName));
                this.OutgoingDataChanged();
            }
        }

        protected override bool PluginRequiresMainSoftwareRegistration => false;

        /// <summary>
        /// A flag combination, meaning the plugin needs both latitude and longitude in its input.
        /// </summary>
        public override VBoxChannel RequiredStandardChannel => VBoxChannel.Latitude | VBoxChannel.Longitude;

        public override Category Category => Category.Calculations;

        public override string Title => Resources_Local.Title;

        public override string Description => Resources_Local.Description;

        /// <summary>
        /// Runs lazily as an iterator, so no work happens until the result is enumerated, and each
        /// yielded sample is the input object with channels added in place. Samples missing
        /// latitude or longitude are not yielded, so the output can be shorter than the input.
        /// </summary>
        public override IEnumerable<Sample> DoWork(Details details, IEnumerable<Sample> data, AdditionalFileInformations additionalFilesUsed)
        {
            foreach (var sample in data)
            {
                // The base point is set up once: Calculate is only called while Calculated is
                // false, using the first sample that has both channels.
                if (!BasePoint.Calculated
                    && sample.StandardChannels.Channels.Any(c => c.StandardChannel == VBoxChannel.Latitude)
                    && sample.StandardChannels.Channels.Any(c => c.StandardChannel == VBoxChannel.Longitude))
                {
                    // Both channels are present here, so First finds each of them.
                    BasePoint.Calculate(
                        sample.StandardChannels.Channels.First(c => c.StandardChannel == VBoxChannel.Latitude)
                            .Value,
                        sample.StandardChannels.Channels.First(c => c.StandardChannel == VBoxChannel.Longitude)
                            .Value);
                }

                // Looked up again for every sample, including the one that just set the base
                // point; FirstOrDefault gives null when a channel is absent.
                var latChannel = sample.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Latitude);
                var longChannel = sample.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Longitude);
                if (latChannel != null && longChannel != null)
                {
                    // The raw channel values are cast to minute-based latitude and longitude types
                    // before conversion, and the result's X and Y are in metres.
                    Point xyPosition = UniversalTransverseMercator.ConvertLatLongToMetres((LatitudeMinutes)latChannel.Value, (LongitudeMinutes)longChannel.Value);
                    AddChannelToSample(sample, this.XChannelName, "m", xyPosition.X);
                    AddChannelToSample(sample, this.YChannelName, "m", xyPosition.Y);
                    yield return sample;
                }
            }
        }

        /// <summary>
        /// Returns the first error found, checking X before Y; a null or empty propertyName
        /// validates both, and an empty string means no error. For example, with both names empty
        /// and propertyName null, only the X message comes back.
        /// </summary>
        public override string Validate(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName) || propertyName == nameof(XChannelName))
            {
                if (string.IsNullOrEmpty(this.XChannelName))
                {
                    return string.Format(CultureInfo.CurrentCulture, Resources.FieldMandatoryMessage, Resources_Local.XChannelName);
                }
            }

            if (string.IsNullOrEmpty(propertyName) || propertyName == nameof(YChannelName))
            {
                if (string.IsNullOrEmpty(this.YChannelName))
                {
                    return string.Format(CultureInfo.CurrentCulture, Resources.FieldMandatoryMessage, Resources_Local.YChannelName);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Changes and returns the incoming details object itself rather than a copy, adding or
        /// updating the two output channel declarations with units "m"; changedBySelf is not
        /// consulted.
        /// </summary>
        protected override Details UpdateOutgoingData(Details incomingData, bool changedBySelf)
        {
            AddChannelToDetails(incomingData, XChannelName, "m");
            AddChannelToDetails(incomingData, YChannelName, "m");

            return incomingData;
        }

        /// <summary>
        /// The name match is case-insensitive, so a sample already holding "x" has that channel's
        /// value and units replaced instead of gaining a second "X" channel.
        /// </summary>
        private static void AddChannelToSample(Sample sample, string channelName, string units, double value)
        {
            var canChannel = sample.CanChannels.Channels.FirstOrDefault(c => string.Equals(c.Name, channelName, StringComparison.InvariantCultureIgnoreCase));
            if (canChannel == null)
            {
                sample.CanChannels.Channels.Add(new MelmevoChannel(channelName, value, units));
            }
            else
            {
                canChannel.Units = units;
                canChannel.Value = value;
            }
        }

        private static void AddChannelToDetails(Details details, string channelName, string units)
        {
            // An empty name declares nothing here; Validate reports it as an error instead.
            if (string.IsNullOrEmpty(channelName))
            {
                return;
            }

            // The list can be null on incoming details, so it is created before the lookup.
            if (details.AvailableCanChannels == null)
            {
                details.AvailableCanChannels = new List<CanChannel>();
            }

            // Same case-insensitive match as AddChannelToSample; an existing channel keeps its
            // name and only has its units set to the given value.
            var canChannel = details.AvailableCanChannels.FirstOrDefault(c => string.Equals(c.Name, channelName, StringComparison.InvariantCultureIgnoreCase));
            if (canChannel == null)
            {
                canChannel = new CanChannel(channelName, units);
                details.AvailableCanChannels.Add(canChannel);
            }
            else
            {
                canChannel.Units = units;
            }
        }
    }
}
