/*
 * Adds a heading channel to each incoming VBOX sample by pairing it with the sample at the same
 * UTC time in a second .vbo file and taking the direction from the first position to the second.
 * The user picks that file through OpenFileCommand, which also records its time span.
 * UpdateOutgoingData announces the new channel downstream and keeps the incoming details, which
 * Validate uses to check the channel name and the time overlap. DoWork reads the second file
 * alongside the incoming samples in one forward pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Geodetics;
using Melmevo.Core;

using Melmevo.FileRoutines.MelmevoDataFile.File;
using Microsoft.Win32;
using Melmevo.Core.Win;
using System.IO;

namespace Melmevo.VBoxFileProcessor.TrueHeadingPlugin
{
    [VBoxFileProcessorPluginAttribute(ProductIdentifier = "AAZ", ProductName = "True Heading", RequiresRegistration = false)]
    [DataContract]
    public class TrueHeadingPluginViewModel : VBoxFileProcessorPluginBase
    {
        #region Variables

        /// <summary>
        /// Of this class's fields only this one is marked as a data member, so the chosen second
        /// file is not part of this class's data contract.
        /// </summary>
        [DataMember]
        private string outputChannelName = "True_Head";

        /// <summary>
        /// Set only in OnOpenFile; both stay null until a file is picked there, and Validate skips
        /// the overlap check while they are null.
        /// </summary>
        private double? otherFileStartUtcTime;
        private double? otherFileEndUtcTime;

        /// <summary>
        /// Details last passed to UpdateOutgoingData, already holding the channel that method adds;
        /// Validate's channel and overlap checks are skipped while it is null.
        /// </summary>
        private Details lastIncomingData;

        #endregion

        #region Properties

        public override string Description
        {
            get { return Properties.Resources.Description; }
        }

        public override string Title
        {
            get { return Properties.Resources.Title; }
        }

        public override Category Category
        {
            get { return Category.Calculations; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Lazily yields every incoming sample with the output channel added, so the second file is
        /// opened only when enumeration begins. Both streams must be in ascending UTC order,
        /// because the other file is only read forward; a sample with no match within 0.1 ms gets a
        /// heading of 0.
        /// </summary>
        public override IEnumerable<Sample> DoWork(Details details, IEnumerable<Sample> data, AdditionalFileInformations additionalFilesUsed)
        {
            // Stays null when no existing second file is set, and every sample then gets 0.
            IEnumerator<Sample> otherFile = null;
            if (!string.IsNullOrEmpty(SecondFile) && File.Exists(SecondFile))
            {
                VBOFile vboFile = new VBOFile(SecondFile, (VBoxChannel)ulong.MaxValue);

                otherFile = vboFile.Samples.GetEnumerator();
            }
            // moveNextOther turns false once the other file is exhausted and ends all later
            // lookups; continueOther marks an other sample that is not yet consumed and must be
            // compared with the next incoming sample before advancing.
            bool moveNextOther = true;
            bool continueOther = false;

            foreach (Sample sample in data)
            {
                TimeSeconds utcTime = sample.GetUtcTime().Value;
                // value used when no time-matched sample is found in the other file.
                double trueHeading = 0.0;

                if (otherFile != null && moveNextOther)
                {
                    // Earlier and matched other samples are consumed, so each other sample can
                    // match at most one incoming sample.
                    while (continueOther || (moveNextOther = otherFile.MoveNext()))
                    {
                        continueOther = false;
                        TimeSeconds otherUtcTime = otherFile.Current.GetUtcTime().Value;

                        if (Math.Abs(otherUtcTime - utcTime) < 0.0001)
                        {
                            // Calculate the bearing.
                            Geodetic? lastGeodetic = sample.GetGeodetic();
                            Geodetic? currentGeodetic = otherFile.Current.GetGeodetic();
                            // Either position missing leaves the heading at 0 and consumes that
                            // other sample.
                            if (!lastGeodetic.HasValue || !currentGeodetic.HasValue)
                            {
                                continue;
                            }
                            Geodetic lastPosition = lastGeodetic.Value;
                            // North-east-down offset of the other file's position from this
                            // sample's position.
                            LocalTangentPlane ned = currentGeodetic.Value.ToNed(ref lastPosition, null, Geoid.EGM96);
                            double trueBearing = Math.Atan2(ned.North, ned.East) / AngleConstants.DegreeToRadians;
                            //Change Bearing from Bearing to North to True Heading
                            trueHeading = 90 - trueBearing;
                            if (trueHeading > 360)
                            {
                                trueHeading = 360 - trueHeading;
                            }
                            // Atan2 measures from east toward north, from -180 to 180, so 90 minus
                            // it lies between -90 and 270 and adding 360 to negatives gives 0 to
                            // 360; due north gives 90 - 90 = 0, due west gives 90 - 180 = -90,
                            // which becomes 270.
                            if (trueHeading < 0)
                            {
                                trueHeading = trueHeading + 360;
                            }
                        }
                        else if (otherUtcTime > utcTime)
                        {
                            // Keep this later other sample for the next incoming sample instead of
                            // skipping it.
                            continueOther = true;
                            break;
                        }
                    }
                }

                if (sample.CanChannels == null)
                {
                    sample.CanChannels = new CanChannels();
                }

                sample.CanChannels.Channels.Add(new MelmevoChannel(outputChannelName, trueHeading, "Degrees"));

                yield return sample;
            }
        }

        /// <summary>
        /// Validate the passed propertyName and return an error message, or an empty string when it is valid.
        /// </summary>
        public override string Validate(string propertyName)
        {
            // An empty propertyName validates every field at once.
            if (propertyName == "OutpuChannelName" || string.IsNullOrEmpty(propertyName))
            {
                // A name clashes only when more than one available channel matches it ignoring
                // case, because UpdateOutgoingData has already added this plugin's own channel to
                // the same list.
                if (string.IsNullOrEmpty(OutpuChannelName))
                {
                    return String.Format(System.Globalization.CultureInfo.CurrentCulture, VBoxFileProcessor.Properties.Resources.FieldMandatoryMessage, Properties.Resources.OutputChannelName);
                }
                else if (lastIncomingData != null && lastIncomingData.AvailableCanChannels.Count(c => string.Compare(c.Name, OutpuChannelName, ignoreCase: true) == 0) > 1)
                {
                    return String.Format(System.Globalization.CultureInfo.CurrentCulture, VBoxFileProcessor.Properties.Resources.ChannelAlreadyExistsMessage, Properties.Resources.OutputChannelName);
                }
            }

            if (propertyName == "SecondFileName" || string.IsNullOrEmpty(propertyName))
            {
                if (otherFileStartUtcTime.HasValue && otherFileEndUtcTime.HasValue && lastIncomingData != null)
                {
                    if (lastIncomingData.StartUtcTime != null && lastIncomingData.EndUtcTime != null)
                    {
                        // E.g. incoming data over 100–200 s and another file over 250–300 s fail,
                        // since 250 > 200.
                        if (otherFileStartUtcTime.Value > lastIncomingData.EndUtcTime || otherFileEndUtcTime.Value < lastIncomingData.StartUtcTime)
                        {
                            return Properties.Resources.TimeRangesNotOverlapping;
                        }
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Records the details for Validate and announces the output channel by adding it to the
        /// same details object that is returned.
        /// </summary>
        protected override Details UpdateOutgoingData(Details incomingData, bool changedBySelf)
        {
            lastIncomingData = incomingData;

            if (incomingData.AvailableCanChannels == null)
            {
                incomingData.AvailableCanChannels = new List<CanChannel>();
            }

            // Should be degrees
            incomingData.AvailableCanChannels.Add(new CanChannel(outputChannelName, "Degree"));

            return incomingData;
        }

        #endregion

        #region Commands

        /// <summary>
        /// Command to open a file dialog and open the selected file.
        /// </summary>
        public Melmevo.Core.MelmevoCommand OpenFileCommand
        {
            get
            {
                // Created on first access and reused afterwards.
                if (openFileCommand == null)
                {
                    openFileCommand = new Melmevo.Core.Win.MelmevoCommand(OnOpenFile, CanOpenFile);
                }
                return openFileCommand;
            }
        }

        private bool CanOpenFile(object parameter)
        {
            return true;
        }

        private void OnOpenFile(object parameter)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filter = "(*.vbo)|*.vbo";
            if (fileDialog.ShowDialog() == true)
            {
                // Opened with only three channels requested; its UTC start and end are kept for
                // the overlap check in Validate.
                VBOFile vboFile = new VBOFile(fileDialog.FileName, VBoxChannel.Latitude | VBoxChannel.Longitude | VBoxChannel.Satellites);
                otherFileStartUtcTime = vboFile.StartUtcTime;
                otherFileEndUtcTime = vboFile.EndUtcTime;

                // Set after the time span so anything reacting to the SecondFile and
                // SecondFileName notifications sees matching times.
                SecondFile = fileDialog.FileName;
            }
        }

        private string secondFile;
        public string SecondFile
        {
            get { return secondFile; }
            set
            {
                if (secondFile != value)
                {
                    secondFile = value;
                    // SecondFileName is derived from this path, and Validate checks the time
                    // overlap under that name, so both are raised.
                    RaisePropertyChanged("SecondFile");
                    RaisePropertyChanged("SecondFileName");
                }
            }
        }

        public string SecondFileName
        {
            get { return Path.GetFileName(secondFile); }
            set
            {
                RaisePropertyChanged("SecondFileName");
            }
        }

        public string OutpuChannelName
        {
            get { return outputChannelName; }
            set
            {
                if (outputChannelName != value)
                {
                    outputChannelName = value;
                    RaisePropertyChanged("OutpuChannelName");
                    // Re-announces outgoing data so the downstream channel list carries the new
                    // name.
                    OutgoingDataChanged();
                }
            }
        }

        private Melmevo.Core.MelmevoCommand openFileCommand;
        #endregion
    }
}
