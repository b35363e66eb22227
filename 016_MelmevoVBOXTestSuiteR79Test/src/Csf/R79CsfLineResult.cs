/*
 * Fills one result row per line: time, delta, audio and optical alert state, and, for each of two
 * lanes, the range channel closest to zero. The alert columns show On or Off only when the state
 * changes from the previous line, and "--" otherwise. To do this, the last shown state is kept
 * between rows in static fields. Those fields are reset on the start-of-test line, so lines must
 * arrive in order, beginning with that one.
 */
using System.Linq;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.R79Test.Properties;

namespace Melmevo.VBOXTestSuite.R79Test.Csf
{
    public class R79CsfLineResult : TestRunLineResultBase
    {
        private const string NoChange = "--";
        /// <summary>
        /// These fields are static, so they are shared by every row and carry the last shown alert
        /// text from one line to the next.
        /// </summary>
        private static string LastOptical;
        private static string LastAudio;
        /// <summary>
        /// Localized On and Off captions, loaded again on each start-of-test line.
        /// </summary>
        private static string OnText;
        private static string OffText;

        [ResultColumn(1)]
        [LocalizableDescription("Caption_Time", typeof(Resources))]
        public TimeAlwaysInSeconds Time => TimeAtLine;

        /// <summary>
        /// A missing delta shows as 0.
        /// </summary>
        [ResultColumn(2)]
        [LocalizableDescription("Caption_Delta", typeof(Resources))]
        public TimeAlwaysInSeconds Delta => TimeDelta ?? 0;

        [ResultColumn(3)]
        [LocalizableDescription("Caption_AudioAlert", typeof(Resources))]
        public string AudioAlert { get; private set; }

        [ResultColumn(4)]
        [LocalizableDescription("Caption_OpticalAlert", typeof(Resources))]
        public string OpticalAlert { get; private set; }

        [ResultColumn(5)]
        [LocalizableDescription("Caption_ClosestToL1", typeof(Resources))]
        public string RangeSide1 { get; private set; }

        [ResultColumn(6)]
        [LocalizableDescription("Caption_RangeS1L1", typeof(Resources))]
        public string RangeS1L1 { get; private set; }

        [ResultColumn(7)]
        [LocalizableDescription("Caption_ClosestToL2", typeof(Resources))]
        public string RangeSide2 { get; private set; }

        [ResultColumn(8)]
        [LocalizableDescription("Caption_RangeS2L2", typeof(Resources))]
        public string RangeS2L2 { get; private set; }

        protected override void OnResultRecieved(LineResult lineResult)
        {
            (string Range, string DisplayValue) GetRange(string laneName)
            {
                // Takes this plugin's channels whose names start with "RangeP" and end with the
                // lane, keeping only those with a value on this line. It strips the prefix and the
                // "_lane" suffix, rounds each value to 3 decimals away from zero, and keeps the
                // one with the smallest absolute value. For example, with RangeP1_L1 = -0.1236 and
                // RangeP2_L1 = 0.4, the result is "1" with "-0.124".
                var rangeWithLeastValue = Session
                    .GetPluginDefinedChannels(Plugin)
                    .Where(v => v.ChannelName.StartsWith("RangeP") && v.ChannelName.EndsWith(laneName)
                        && this.GetChannelValue(v).HasValue)
                    .Select(x => (Name: x.ChannelName
                            .Replace("RangeP", string.Empty)
                            .Replace($"_{laneName}", string.Empty),
                        Value: System
                            .Math
                            .Round(this.GetChannelValue(x).Value, 3, System.MidpointRounding.AwayFromZero)))
                    .OrderBy(x => System.Math.Abs(x.Value))
                    .FirstOrDefault();

                // With no matching channel, FirstOrDefault yields the default tuple, so the name
                // is null and the value shows as 0.000.
                return (rangeWithLeastValue.Name, $"{rangeWithLeastValue.Value:F3}");
            }

            // The start line resets both last states to Off. An alert that is off at the start
            // then shows "--", and one that is on shows On.
            if (lineResult.IsStartOfTestLine())
            {
                OnText = new ResourceMapper(typeof(Resources), "Caption_On").Text;
                OffText = new ResourceMapper(typeof(Resources), "Caption_Off").Text;
                LastAudio = OffText;
                LastOptical = OffText;
            }          
           
            // If the channel has no value on this line, AudioAlert is not assigned here.
            var audioValue = this.GetChannelValue("Audio Alert");

            if (audioValue != null)
            {
                // The 0.5 threshold matches the ValueCrossed level used by the alert line conditions.
                AudioAlert = audioValue > 0.5 ? OnText : OffText;

                // For example, values 0.7, 0.8 and 0.2 on three lines after the start give On,
                // "--" and Off.
                if (string.Equals(AudioAlert, LastAudio))
                {
                    AudioAlert = NoChange;
                }
                else
                {
                    LastAudio = AudioAlert;
                }
            }

            var opticalValue = this.GetChannelValue("Optical Alert");

            // The optical alert uses the same change-only logic as the audio alert.
            if (opticalValue.HasValue)
            {
                OpticalAlert = opticalValue.Value > 0.5 ? OnText : OffText;

                if (string.Equals(OpticalAlert, LastOptical))
                {
                    OpticalAlert = NoChange;
                }
                else
                {
                    LastOptical = OpticalAlert;
                }
            }

            (RangeSide1, RangeS1L1) = GetRange($"L{1}");
            (RangeSide2, RangeS2L2) = GetRange($"L{2}");
        }
    }
}
