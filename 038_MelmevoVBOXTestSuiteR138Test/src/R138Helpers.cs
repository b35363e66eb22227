/*
 * Classifies travel direction by comparing a GNSS heading with the best heading. A difference
 * under 20 degrees means Forwards, over 160 means Backwards, and anything in between means None.
 * One overload reads both headings from the start-of-test sample of a test result. The other reads
 * them from a GNSS record, using the channel that the session names as its best heading. Missing
 * heading data gives Forwards, while null arguments to the first overload give None.
 */
using System;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.SessionManager;
using Melmevo.TestConditions;

namespace Melmevo.VBOXTestSuite.R138Test
{
    public class R138Helpers
    {
        private static R138Helpers instance = null;

        private R138Helpers()
        {
        }

        public enum TravelDirection
        {
            None,
            Forwards,
            Backwards
        }

        /// <summary>
        /// Created lazily on the first access and reused afterwards.
        /// </summary>
        public static R138Helpers Instance => instance ?? (instance = new R138Helpers());

        public TravelDirection GetDirectionOfTravel(ITestResult testResult, R138Settings settings)
        {
            if (settings == null || testResult == null)
            {
                return TravelDirection.None;
            }

            // Both headings come from the required channels of the start-of-test sample. The best
            // heading is matched by standard channel and the GNSS heading by the TrueHeading2
            // name.
            var bestHeadingChannel = testResult.StartOfTest.RequiredChannels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Heading);
            var gpsHeadingChannel = testResult.StartOfTest.RequiredChannels.FirstOrDefault(c => string.Equals(c.Name, ChannelNames.TrueHeading2));

            // If either heading is absent, the result is Forwards rather than None.
            if (gpsHeadingChannel == null || bestHeadingChannel == null)
            {
                return TravelDirection.Forwards;
            }

            // A difference of 5 gives Forwards, 170 gives Backwards, and 90 falls through to None.
            if (AngleDegrees.DifferenceBetween(gpsHeadingChannel.Value, bestHeadingChannel.Value, true) < 20)
            {
                return TravelDirection.Forwards;
            }

            if (AngleDegrees.DifferenceBetween(gpsHeadingChannel.Value, bestHeadingChannel.Value, true) > 160)
            {
                return TravelDirection.Backwards;
            }

            return TravelDirection.None;
        }

        public TravelDirection GetDirectionOfTravel(GNSSGroupChannelsRecord gpsrecord, SessionBase session)
        {
            // Missing values become NaN, so the single check below handles either heading being
            // absent.
            double bestHeading = gpsrecord.GetChannelValue(session.GetBestHeadingChannel()) ?? Double.NaN;
            double gpsHeading = (double)(gpsrecord.GetGpsHeading() ?? (AngleDegrees)Double.NaN);

            if (double.IsNaN(gpsHeading) || Double.IsNaN(bestHeading))
            {
                return TravelDirection.Forwards;
            }

            double difference = AngleDegrees.DifferenceBetween(bestHeading, gpsHeading, true);

            if (difference < 20)
            {
                return TravelDirection.Forwards;
            }

            if (difference > 160)
            {
                return TravelDirection.Backwards;
            }

            return TravelDirection.None;
        }
    }
}
