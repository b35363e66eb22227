namespace Melmevo.VBoxFileProcessor.LocalTimePlugin
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.Serialization;
    using Melmevo.Core;
    using Melmevo.DataSource;
    using Melmevo.FileRoutines;
    using Melmevo.VBoxFileProcessor.LocalTimePlugin.Properties;
    using Resources = Melmevo.VBoxFileProcessor.LocalTimePlugin.Properties.Resources;
    using MainProperties = Melmevo.VBoxFileProcessor.Properties;

    /// <summary>
    /// Class used to manage the Local Time plugin.
    /// </summary>
    [VBoxFileProcessorPlugin(ProductIdentifier = "AAC", ProductName = "Local Time", RequiresRegistration = false)]
    [DataContract]
    [CLSCompliant(false)]
    public class LocalTimeViewModel : VBoxFileProcessorPluginBase
    {
        /// <summary>
        /// Not a data member; it is rebuilt by Initialise after construction and after
        /// deserialization.
        /// </summary>
        private ReadOnlyCollection<TimeZoneInfo> systemTimeZones;

        [DataMember]
        private string channelName = "Local Time";

        /// <summary>
        /// Persists the zone as its StandardName rather than the TimeZoneInfo, which is restored in
        /// OnDeserialized.
        /// </summary>
        [DataMember]
        private string selectedTimeZoneName;

        [DataMember]
        private double timeOffset;

        /// <summary>
        /// Not serialized; restored from selectedTimeZoneName, and it can end up null when no
        /// system zone has that StandardName.
        /// </summary>
        private TimeZoneInfo selectedTimeZone;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalTimeViewModel" /> class.
        /// </summary>
        public LocalTimeViewModel()
        {
            // Fills the zone list before SelectedTimeZone is set so a bound view can match the
            // selection against it.
            this.Initialise();

            this.SelectedTimeZone = TimeZoneInfo.Local;
        }

        /// <summary>
        /// Gets a value indicating whether the Plugin requires the main software to be registered.
        /// </summary>
        protected override bool PluginRequiresMainSoftwareRegistration => false;

        /// <summary>
        /// Gets the standard channel that the plugin needs to run.
        /// </summary>
        public override VBoxChannel RequiredStandardChannel => VBoxChannel.Time;

        /// <summary>
        /// Gets the category where the plugin should be displayed in.
        /// </summary>
        public override Category Category => Category.General;

        /// <summary>
        /// Gets the description of this instance.
        /// </summary>
        public override string Description => Resources.Description;

        /// <summary>
        /// Gets the title of this instance.
        /// </summary>
        public override string Title => Resources.Title;

        public ReadOnlyCollection<TimeZoneInfo> SystemTimeZones => this.systemTimeZones;

        public string ChannelName
        {
            get => this.channelName;
            set
            {
                if (this.channelName != value)
                {
                    this.channelName = value;
                    this.OnPropertyChanged("ChannelName");
                    // The channel name is announced to later steps, so a rename must refresh the
                    // outgoing data; a change of offset or zone does not.
                    this.OutgoingDataChanged();
                }
            }
        }

        public double TimeOffset
        {
            get => this.timeOffset;
            set
            {
                // The 1e-11 tolerance stops tiny floating-point edits from raising change
                // notifications.
                if (Maths.Compare(value, this.timeOffset, 1e-11) == ValueIs.Equal)
                {
                    return;
                }

                this.timeOffset = value;
                this.OnPropertyChanged("TimeOffset");
            }
        }

        public TimeZoneInfo SelectedTimeZone
        {
            get => this.selectedTimeZone;
            set
            {
                this.selectedTimeZone = value;

                if (this.selectedTimeZone != null)
                {
                    // Keeps the persisted name in step with the selection, so setting null also
                    // clears what is saved.
                    this.selectedTimeZoneName = this.selectedTimeZone.StandardName;
                }
                else
                {
                    this.selectedTimeZoneName = null;
                }

                this.OnPropertyChanged("SelectedTimeZone");
            }
        }

        /// <summary>
        /// Validates the plugin controls.
        /// </summary>
        /// <returns>
        /// Error message or empty if not invalid.
        /// </returns>
        public override string Validate(string propertyName)
        {
            // An empty propertyName validates every field and returns only the first error found.
            if (string.IsNullOrEmpty(propertyName) || propertyName == "SelectedTimeZone")
            {
                if (this.selectedTimeZone == null)
                {
                    return string.Format(CultureInfo.CurrentCulture, MainProperties.Resources.FieldMandatoryMessage, Resources.TimeZone);
                }
            }

            if (string.IsNullOrEmpty(propertyName) || propertyName == "ChannelName")
            {
                if (string.IsNullOrEmpty(this.channelName))
                {
                    return string.Format(CultureInfo.CurrentCulture, MainProperties.Resources.FieldMandatoryMessage, Resources.LocalTimeChannel);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Does the plugin's work.
        /// </summary>
        /// <param name="details">The details.</param>
        /// <param name="data">The data.</param>
        /// <param name="additionalFilesUsed">The additional files used.</param>
        /// <returns>
        /// THe samples.
        /// </returns>
        public override IEnumerable<Sample> DoWork(MelmevoDataFile.File.Details details, IEnumerable<Sample> data, AdditionalFileInformations additionalFilesUsed)
        {
            // Daylight saving follows the day the file was logged, from its creation line; today when it has none.
            DateTime fileDay;
            if (!DateTime.TryParseExact(details?.CreationDateTime?.Replace("File created on", string.Empty).Trim(), "dd/MM/yyyy @ HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out fileDay))
            {
                fileDay = DateTime.Today;
            }

            // Essentially fake the current time based on the selected time zone and optional user time correction.
            foreach (var sample in data)
            {                
                // Trying to find the time in GMT.
                var timeInGMT = sample.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Time);
                // A sample without a TLT channel is never yielded, so it is dropped from the
                // output.
                if (timeInGMT != null)
                {
                    // Apply the time correction supplied by the user.
                    if (Maths.Compare(this.timeOffset, 0, 1e-11) != ValueIs.Equal)
                    {
                        // This changes the TLT value on the sample itself, so later steps see the
                        // corrected UTC time too.
                        timeInGMT.Value += this.timeOffset;

                        // only add 24 hrs as you can correct time by a fraction of a second.
                        if (timeInGMT.Value < 0)
                        {
                            // Adding a single day is enough only while the offset stays within one
                            // day; for example, -5 on 2 gives -3, which becomes 86397.
                            timeInGMT.Value = timeInGMT.Value + 86400;
                        }

                        // Wraps results past midnight; for example, 86398 + 5 becomes 3.
                        timeInGMT.Value = timeInGMT.Value % 86400;
                    }
                    
                    // Convert to the selected time zone.
                    DateTime tltInSelectedTimeZone = TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(fileDay.Date.AddSeconds(timeInGMT.Value), DateTimeKind.Utc), this.SelectedTimeZone);

                    // If the result is different from T - add a channel.
                    if (Maths.Compare(tltInSelectedTimeZone.TimeOfDay.TotalSeconds, timeInGMT.Value, 1e-11) != ValueIs.Equal)
                    {
                        // Encodes the time as the number hhmmss.fff; for example, 13:05:09.250
                        // becomes 130509.25. Invariant culture keeps the decimal point fixed.
                        double calculatedLocalTime = Convert.ToDouble(tltInSelectedTimeZone.ToString("HHmmss.fff", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                        // The match ignores case, so a channel already called "local time" is
                        // overwritten rather than duplicated.
                        MelmevoChannel urgentCanRateChannel = sample.CanChannels.Channels.FirstOrDefault(c => string.Equals(c.Name, this.ChannelName, StringComparison.InvariantCultureIgnoreCase));

                        if (urgentCanRateChannel == null)
                        {
                            sample.CanChannels.Channels.Add(new MelmevoChannel(this.ChannelName, calculatedLocalTime, "hhmmss"));
                        }
                        else
                        {
                            urgentCanRateChannel.Units = "hhmmss";
                            urgentCanRateChannel.Value = calculatedLocalTime;
                        }
                    }

                    yield return sample;
                }
            }
        }

        protected override MelmevoDataFile.File.Details UpdateOutgoingData(MelmevoDataFile.File.Details incomingData, bool changedBySelf)
        {
            // Update available data with the new information.
            if (!string.IsNullOrEmpty(this.ChannelName))
            {
                // Creates the list lazily so the channel can still be announced when the incoming
                // data has none.
                if (incomingData.AvailableCanChannels == null) { incomingData.AvailableCanChannels = new List<MelmevoDataFile.File.CanChannel>(); }
                var c = incomingData.AvailableCanChannels.FirstOrDefault(a => string.Equals(a.Name, ChannelName, StringComparison.InvariantCultureIgnoreCase));
                if (c == null) 
                {
                    // Units must match the "hhmmss" written by DoWork so later steps see the same
                    // channel description.
                    c = new MelmevoDataFile.File.CanChannel(ChannelName, "hhmmss");
                    incomingData.AvailableCanChannels.Add(c); 
                }
                else 
                { 
                    c.Units = "hhmmss"; 
                }
            }
            return incomingData;
        }

        /// <summary>
        /// Called when [deserialized].
        /// </summary>
        /// <param name="context">The context.</param>
        protected override void OnDeserialized(StreamingContext context)
        {
            base.OnDeserialized(context);

            // Deserialization skips the constructor, so the zone list has to be rebuilt here.
            this.Initialise();

            if (string.IsNullOrEmpty(this.selectedTimeZoneName) == false)
            {
                // Matching by StandardName can fail on another machine and leave the selection
                // null, which Validate then reports.
                this.SelectedTimeZone = TimeZoneInfo.GetSystemTimeZones().Where(c => c.StandardName == this.selectedTimeZoneName).FirstOrDefault();
            }
        }

        private void Initialise()
        {
            this.systemTimeZones = TimeZoneInfo.GetSystemTimeZones();
            this.OnPropertyChanged("SystemTimeZones");
        }
    }
}
