using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using System;
using System.Collections.Generic;

namespace Melmevo.TestConditions
{
    /// <summary>
    /// Event Arguments for when the Add Channels method needs to be called when sample iterations are about to restart
    /// </summary>
    public class AddChannelsEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AddChannelsEventArgs" /> class for DSF test case.
        /// </summary>
        /// <param name="sample">The sample.</param>
        public AddChannelsEventArgs(Sample sample)
        {
            // Only Sample is set here; VbbSample keeps its default tuple.
            this.Sample = sample;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AddChannelsEventArgs" /> class for VBB test case.
        /// </summary>
        /// <param name="vbbSample">The VBB sample.</param>
        public AddChannelsEventArgs((int sampleNo, VbbFile.GroupRecord groupRecord, List<(int subSampleNo, List<VbbFile.GroupRecord> groupRecords)>) vbbSample)
        {
            // Only VbbSample is set here; Sample stays null, so handlers can use that to tell
            // which file kind raised the event.
            this.VbbSample = vbbSample;
        }

        /// <summary>
        /// Gets or sets the sample.
        /// </summary>
        /// <value>
        /// The sample.
        /// </value>
        public Sample Sample { get; set; }

        /// <summary>
        /// Gets or sets the VBB sample.
        /// </summary>
        /// <value>
        /// The VBB sample.
        /// </value>
        public (int sampleNo, VbbFile.GroupRecord groupRecord, List<(int subSampleNo, List<VbbFile.GroupRecord> groupRecords)>) VbbSample { get; set; }
    }
}
