using System;
using Melmevo.DataSource;
using Melmevo.Utilities;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.TestConditions
{
    /// <summary>
    /// A channel counting down the remaining difference to a target value
    /// </summary>
    public class CountDownChannel : BasePropertyChanged
    {
        /// <summary>
        /// The running value - the property used to update
        /// </summary>
        private double target;

        /// <summary>
        /// The current channel value
        /// </summary>
        private double remaining;

        /// <summary>
        /// The channel that will eventually raise a condition
        /// </summary>        
        public readonly MelmevoChannel Channel = null;

        /// <summary>
        /// The channel that will eventually raise a condition
        /// </summary>        
        public readonly ChannelDefinition VbbChannel = null;

        /// <summary>
        /// Constucotr
        /// </summary>
        /// <param name="channel">The channel that will eventually raise a condition</param>
        /// <param name="targetValue">The target value</param>
        public CountDownChannel(MelmevoChannel channel, double targetValue)
        {
            // Only this constructor checks for null. The ChannelDefinition constructor reads
            // channel members directly.
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }
            Channel = channel;
            target = targetValue;
            // Remaining starts equal to the target and raises a Remaining change notification
            // during construction.
            Reset();
        }

        /// <summary>
        /// The target value that the test is aiming for
        /// </summary>
        public double Target
        {
            get { return target; }
            set
            {
                target = value;
                RaisePropertyChanged("Target");
            }
        }

        /// <summary>
        /// The difference between the channel value and the target, as the test gets nearer the target the remaining value reduces
        /// </summary>
        public double Remaining
        {
            get { return remaining; }
            set
            {
                remaining = value;
                RaisePropertyChanged("Remaining");
            }
        }

        /// <summary>
        /// Resets the remaining value to the target.
        /// </summary>
        internal void Reset()
        {
            // Goes through the property, so listeners are told about the reset.
            Remaining = target;
        }

        /// <summary>
        /// Constucotr
        /// </summary>
        /// <param name="channel">The channel that will eventually raise a condition</param>
        /// <param name="targetValue">The target value</param>
        public CountDownChannel(ChannelDefinition channel, double targetValue)
        {
            // A blank key or a group id of 0 is rejected as if the channel were null.
            if (String.IsNullOrWhiteSpace(channel.Key) || channel.GroupId == 0)
            {
                throw new ArgumentNullException("channel");
            }
            VbbChannel = channel;
            target = targetValue;
            Reset();
        }
    }
}
