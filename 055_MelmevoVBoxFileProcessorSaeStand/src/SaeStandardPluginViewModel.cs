/*
 * Negates lateral acceleration channels in every sample so they read positive to the left, and
 * tells the user which matching channels the incoming file offers. DoWork streams samples,
 * flipping the sign of channels named "Lateral acceleration" or "y_accel" regardless of case.
 * UpdateOutgoingData matches the same names against the available channel list and builds the
 * user-facing message. It passes the file details on unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.VBoxFileProcessor.PluginBase;
using Melmevo.DataSource;

namespace Melmevo.VBoxFileProcessor.SaeStandardPlugin
{
    [VBoxFileProcessorPlugin(ProductIdentifier = "AAE", ProductName = "SAE Standard", RequiresRegistration = false)]
    [DataContract]
    [CLSCompliant(false)]
    public class SaeStandardPluginViewModel : VBoxFileProcessorPluginBase
    {
        string saeStandardMessage;

        public SaeStandardPluginViewModel()
            : base()
        {

        }

        #region Abstract Overides

        protected override bool PluginRequiresMainSoftwareRegistration
        {
            get { return false; }
        }

        /// <summary>
        /// Setting this raises a change notification, so a bound view refreshes the message.
        /// </summary>
        public string SaeStandardMessage
        {
            get
            {
                return saeStandardMessage;
            }
            set
            {
                saeStandardMessage = value;
                OnPropertyChanged("SaeStandardMessage", false);
            }
        }

        public override string Title
        {
            get
            {
                return Properties.Resources.Title;
            }
        }

        public override string Description
        {
            get
            {
                return Properties.Resources.Description;
            }
        }

        public override string Validate(string propertyName)
        {
            // No validation required for this plugin.
            return string.Empty;
        }

        /// <inheritdoc/>
        public override Category Category => Category.Validation;

        /// <summary>
        /// Runs lazily as an iterator, so no channel changes until the caller enumerates the
        /// result. It yields one row per input row, in input order, each changed in place.
        /// </summary>
        public override IEnumerable<Sample> DoWork(File.Details details, IEnumerable<Sample> data, AdditionalFileInformations additionalFilesUsed)
        {
            foreach (var row in data)
            {
                //Change lateral accel to be positive left, to be SAE comptable

                var desiredChannels = new[] { "Lateral acceleration", "y_accel" };
                // Names must match exactly apart from case: "Y_ACCEL" matches, but "Lateral
                // acceleration g" does not.
                foreach (MelmevoChannel c in row.CanChannels.Channels.Where(c => desiredChannels.Contains(c.Name, StringComparer.InvariantCultureIgnoreCase)))
                {
                    // For example, 0.3 becomes -0.3.
                    c.Value *= -1;
                }

                yield return row;

            }
        }

        protected override File.Details UpdateOutgoingData(File.Details incomingData, bool changedBySelf)
        {
            var desiredChannels = new[] { "Lateral acceleration", "y_accel" };
            // With both channels present this gives "Lateral acceleration, y_accel". With neither
            // present it is an empty string.
            var channelName = string.Join(", ", incomingData.AvailableCanChannels.Where(c => desiredChannels.Contains(c.Name, StringComparer.InvariantCultureIgnoreCase)).Select(c => c.Name));
            
            // An empty name list is replaced by the "No" resource, so the message never shows a
            // blank channel name.
            SaeStandardMessage = string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.Message, string.IsNullOrEmpty(channelName) ? Properties.Resources.No : channelName);



            // The details pass through unchanged, because only the message depends on them.
            return incomingData;
        }
        #endregion

    }
}
