using Melmevo.Core;
using Melmevo.DataSource;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.FileRoutines
{

    /// <summary>
    /// Channel definition for additional smoothed channels.
    /// </summary>
    public struct AddedChannel
    {
        /// <summary>
        /// Channel name
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// Channel units
        /// </summary>
        public readonly string Units;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Channel name</param>
        /// <param name="units">Channel Units</param>
        public AddedChannel(string name, string units)
        {
            Name = name;
            Units = units;
        }
    }


    /// <summary>
    /// SmoothedChannel defines a channel processing unit that will calculate a smoothed
    /// value for the channels provided in the constructor.
    /// This can be used to filter out noise in channels which are at a high sampling frequency.
    /// The constructor defines what channels to smooth and what smoothing filters are applied to them. 
    /// When 'GetSmoothedData' is called the values are calculated and inserted into the 'Sample' under Can Channels.
    /// The channel name is the original channel postfixed with 'channelFix'.
    /// To remove the filtered affect 'Reset' should be called (typically before looping through the experiment file from the start).
    /// </summary>
    public class SmoothedChannel
    {
        #region Variables
        /// <summary>
        /// Channels to smooth
        /// </summary>
        private readonly MelmevoChannel[] Channels;

        /// <summary>
        /// Smoothed data processing
        /// </summary>
        private readonly SmoothedData[] SmoothedData;

        /// <summary>
        /// Postfix to append to the specified channel names.
        /// </summary>
        private readonly string ChannelPostFix;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="channelsToSmooth">
        /// List of channels define the channel data that will be processed. 
        /// For standard channels supported by the VBox its sufficient to provide a MelmevoChannel defining the 'StandardChannel', the 'Name' and 'Units' are not required.
        /// For calculated channels or can channels the MelmevoChannel must define the 'Name' and 'Units'.</param>
        /// <param name="smoothBy">
        /// List of filtering constants to apply to the 'channelsToSmooth'. 
        /// The list must have a one-to-one correspondence with each item in the 'channelsToSmooth'.
        /// </param>
        /// <param name="channelPostFix">Channel postfix to append to the calculated smoothed channel.</param>
        /// <exception cref="ArgumentNullException">List of channels required.</exception>
        /// <exception cref="ArgumentException">At least one channel must be provided.</exception>
        /// <exception cref="ArgumentNullException">List of filters required.</exception>
        /// <exception cref="ArgumentException">List of filters count did not match the number of channels to smooth.</exception>
        public SmoothedChannel(IList<MelmevoChannel> channelsToSmooth, IList<ushort> smoothBy, string channelPostFix = "_smoothed")
        {
            if (channelsToSmooth == null)
            {
                throw new ArgumentNullException("channelsToSmooth");
            }

            if (channelsToSmooth.Count == 0)
            {
                throw new ArgumentException("Count must be greater than 0", "channelsToSmooth");
            }


            if (smoothBy == null)
            {
                throw new ArgumentNullException("smoothBy");
            }

            // smoothBy is matched to channelsToSmooth by position, so the counts must be equal.
            if (smoothBy.Count != channelsToSmooth.Count)
            {
                throw new ArgumentException("Count must equal channelsToSmooth.Count", "smoothBy");
            }


            // Copied into arrays so later changes to the caller's list do not alter which channels
            // are smoothed. Index i pairs Channels[i] with SmoothedData[i].
            Channels = new MelmevoChannel[channelsToSmooth.Count];
            SmoothedData = new SmoothedData[channelsToSmooth.Count];

            for (int i = 0; i < channelsToSmooth.Count; i++)
            {
                Channels[i] = channelsToSmooth[i];
                // Each channel gets its own filter, so state never mixes between channels even
                // when two entries share the same smoothBy constant.
                SmoothedData[i] = new SmoothedData(smoothBy[i]);
            }

            // Not validated. A null postfix concatenates as empty, which gives the smoothed
            // channel the same name as its source.
            ChannelPostFix = channelPostFix;
        }
        #endregion


        /// <summary>
        /// Performs filtering and populates the Sample with the results.
        /// </summary>
        /// <param name="sample">Smoothed channels final results will be populated here.</param>
        public void GetSmoothedData(Sample sample)
        {
            for(int i =  0; i < Channels.Length; i++)
            {
                // The output name is the standard channel name or, for User_Defined, the given
                // Name, plus ChannelPostFix. This lookup must build the name the same way as the
                // Add below, or every call appends a duplicate channel instead of updating one.
                MelmevoChannel canChannel =
                    sample.CanChannels.Channels.Find(c => c.Equals(
                        new MelmevoChannel(
                            (Channels[i].StandardChannel != VBoxChannel.User_Defined
                            ? Channels[i].StandardChannel.ToString()
                            : Channels[i].Name) + ChannelPostFix,
                        0,
                        Channels[i].Units
                        ))
                    );

                // Stays 0 when no source channel matches, so the output channel still exists with
                // a zero value.
                double smoothedValue = 0;


                // The filter state in SmoothedData[i] advances only when a matching source channel
                // is found in this sample; a sample without the source leaves the state untouched
                // and writes 0 to the smoothed channel.
                if (Channels[i].StandardChannel != VBoxChannel.User_Defined)
                {
                    // Work out what channel need smoothing from standard channel
                    foreach (MelmevoChannel removeNoiseChannel in
                         sample.StandardChannels.Channels.Where(c => c.Equals(Channels[i])))
                    {
                        // Found standard channel, now smooth it
                        smoothedValue = SmoothedData[i].GetSmoothedValue(removeNoiseChannel.Value);
                    }
                }
                else
                {
                    // Not a standard channel, now looking at can channels for match
                    bool foundCANChannel = false;
                    // Only this branch checks CanChannels for null. The lookup above and the Add
                    // below dereference it unconditionally, so a sample without CanChannels throws
                    // before reaching here.
                    if (sample.CanChannels != null)
                    {
                        foreach (MelmevoChannel removeNoiseChannel in
                            sample.CanChannels.Channels.Where(c => c.Equals(Channels[i])))
                        {
                            // Found CAN channel, now smooth it
                            foundCANChannel = true;
                            // If several channels match, each one feeds the same filter in turn
                            // and only the last result is kept.
                            smoothedValue = SmoothedData[i].GetSmoothedValue(removeNoiseChannel.Value);
                        }
                    }

                    // CAN channels take precedence over calculated channels. A calculated channel
                    // with the same identity as a CAN channel is smoothed only when the CAN
                    // channel is absent from this sample.
                    if (!foundCANChannel && sample.CalculatedChannels != null)
                    {
                        // Didn't find CAN channel to smooth, looking for math channel
                        foreach (MelmevoChannel removeNoiseChannel in
                            sample.CalculatedChannels.Channels.Where(c => c.Equals(Channels[i])))
                        {
                            // Found Math channel, now smooth it
                            smoothedValue = SmoothedData[i].GetSmoothedValue(removeNoiseChannel.Value);
                        }
                    }
                }

                // Reusing the existing smoothed channel keeps exactly one entry per name when the
                // same Sample object is processed repeatedly.
                if (canChannel == null)
                {
                    // Smoothed channel doesn't exist, so create one
                    sample.CanChannels.Channels.Add(new MelmevoChannel(
                            (Channels[i].StandardChannel != VBoxChannel.User_Defined
                            ? Channels[i].StandardChannel.ToString()
                            : Channels[i].Name) + ChannelPostFix,
                            smoothedValue,
                            Channels[i].Units));
                }
                else
                {
                    // Smoothed channel already exists, so update it
                    canChannel.Value = smoothedValue;
                }

            }
        }


        /// <summary>
        /// Resets the smoothed channels
        /// Typically used between experiments when looping through all of the samples in the file.
        /// </summary>
        public void Reset()
        {
            // Clears every filter, so the next GetSmoothedData starts fresh instead of blending in
            // values from the end of the previous pass through the file.
            foreach (SmoothedData smoothedData in SmoothedData)
            {
                smoothedData.Reset();
            }
        }
    }
}
