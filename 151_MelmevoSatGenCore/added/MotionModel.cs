namespace Melmevo.SatGen.Core
{
    /// <summary>
    /// The state a SatGen script is run with: the limits of the vehicle (from the parser's input
    /// parameters), the start point and running heading that the script's lines set, and the distance and
    /// time totals that each step adds to.
    /// </summary>
    public class MotionModel
    {
        public MotionModel(SatGenScriptParserInputParameters inputParameters)
        {
            MaxJerk = inputParameters.MaxJerk;
            MaxVertJerk = inputParameters.MaxVertJerk;
            MaxLatJerk = inputParameters.MaxLatJerk;
            MaxLongAcc = inputParameters.MaxLongAcc;
            MaxLatAcc = inputParameters.MaxLatAcc;
            SamplePeriod = inputParameters.SamplePeriod;
        }

        public double MaxJerk { get; }

        public double MaxVertJerk { get; }

        public double MaxLatJerk { get; }

        public double MaxLongAcc { get; }

        public double MaxLatAcc { get; }

        /// <summary>The time between samples (s).</summary>
        public double SamplePeriod { get; }

        /// <summary>The start latitude (degrees).</summary>
        public double StartLatitude { get; set; }

        /// <summary>The start longitude (degrees).</summary>
        public double StartLongitude { get; set; }

        /// <summary>The start height (m).</summary>
        public double StartAltitude { get; set; }

        /// <summary>The running heading (degrees from north).</summary>
        public double Heading { get; set; }

        /// <summary>The distance covered so far (m).</summary>
        public double TotalDistance { get; set; }

        /// <summary>The time run so far (s).</summary>
        public double TotalTime { get; set; }
    }
}
