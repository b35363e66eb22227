/*
 * Chooses a version 2 parser for a file type and declared version, returning null for any other
 * pairing.
 */
using Melmevo.Gnss.Rinex.V2.Glonass;
using Melmevo.Gnss.Rinex.V2.GPS;

namespace Melmevo.Gnss.Rinex.V2
{
    using System;

    public static class ParsingStrategyFactory
    {
        /// <summary>
        /// Versions are doubles, so they are compared within 0.001 rather than for exact equality.
        /// </summary>
        private const double Epsilon = 0.001;

        /// <summary>
        /// Each type accepts one version only: navigation 2, GLONASS navigation 2.1, observation
        /// 2.11. A caller must handle null.
        /// </summary>
        public static ParsingStrategy GetStrategy(double version, FileType ft)
        {
            switch (ft)
            {
                case FileType.Navigation:
                    if (Math.Abs(version - 2) < Epsilon)
                    {
                        return new GpsNavigationMessageV2Parser();
                    }
                    break;
                case FileType.GlonassNavigationMessage:
                    if (Math.Abs(version - 2.1) < Epsilon)
                    {
                        return new GlonassNavigationMessageV2Parser();
                    }
                    break;
                case FileType.Observation:
                    if (Math.Abs(version - 2.11) < Epsilon)
                    {
                        return new ObservationDataV2Parser();
                    }
                    break;
            }

            return null;
        }
    }
}
