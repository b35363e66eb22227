/*
 * One point for a tanh curve chart in a report, tagged with a colour, session and run. The
 * constructor puts the distance into exactly one of two properties, chosen by actualPoint, and
 * sets the other to NaN. This keeps actual measured points and curve points in separate values.
 * The base class is given null.
 */
using System;

using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase;

using static System.Math;

namespace Melmevo.VBOXTestSuite.BrakeTest.J2909
{
    public class TanHCurveReportData : ReportDataBase
    {
        private readonly string colour;
        private readonly string session;
        private readonly double run;
        private double correctedDistance;
        private readonly double actualCorrectedDistance;
        private readonly bool actualPoint;

        public TanHCurveReportData(string colour, string session, double run, double correctedDistance, bool actualPoint) : base(null)
        {
            this.colour = colour;
            this.session = session;
            this.run = run;

            // For example, actualPoint true with 35 gives ActualCorrectedDistance 35 and
            // CorrectedDistance NaN.
            if (actualPoint)
            {
                actualCorrectedDistance = correctedDistance;
                this.correctedDistance = double.NaN;
            }
            else
            {
                actualCorrectedDistance = double.NaN;
                this.correctedDistance = correctedDistance;
            }
            this.actualPoint = actualPoint;
        }

        public string Session => session;


        public string Colour => colour;

        public double Run => run;

        /// <summary>
        /// The only settable value; setting it on an actual point leaves both distances non-NaN.
        /// </summary>
        public double CorrectedDistance
        {
            get => correctedDistance;
            set => correctedDistance = value;
        }

        public double ActualCorrectedDistance => actualCorrectedDistance;

        public bool ActualPoint => actualPoint;
    }
}
