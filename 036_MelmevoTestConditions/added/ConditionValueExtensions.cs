using System;
using Melmevo.DataSource;
using Melmevo.FileRoutines.MelmevoDataFile;

namespace Melmevo.TestConditions
{
    /// <summary>Value look-ups and formats the test conditions use.</summary>
    internal static class ConditionValueExtensions
    {
        /// <summary>The seconds as a plain number in the provider's format (for settings files).</summary>
        public static string ToString(this TimeSeconds time, IFormatProvider provider) => ((double)time).ToString(provider);

        /// <summary>
        /// The value of a CAN log channel at a time that carries a day count, NaN where the log has no
        /// value: the whole days before the day the test starts on are taken off first.
        /// </summary>
        public static double GetValueAt(this VbbFile.AscChannelDefinition channel, double timeSeconds, double testStartTimeIncludingDayCount)
            => channel.GetValueAt(timeSeconds - (Math.Floor(testStartTimeIncludingDayCount / TestSetup.SecondsInADay) * TestSetup.SecondsInADay)) ?? double.NaN;
    }
}
