using Melmevo.Geodetics;

namespace Melmevo.SatGen.Core
{
    /// <summary>
    /// What SatGenScriptParser.ParseScript gives: the samples of the route, the timeline markers, the start
    /// point, the totals and the script's errors and warnings.
    /// </summary>
    public class SatGenScriptParsedOutput
    {
        public SatGenScriptParsedOutput(List<SatGenScriptPosition> samples, List<SatGenScriptTimelineEvent> timeline, MotionModel model, ScriptStatus status, SatGenScriptParsingError[] errors)
        {
            Samples = samples;
            Timeline = timeline;
            Status = status;
            TotalDistance = model.TotalDistance;
            TotalTime = model.TotalTime;
            StartingPosition = new Geodetic(model.StartLatitude.ToRadians(), model.StartLongitude.ToRadians(), model.StartAltitude);
            Errors = errors.Where(error => error.IsError).ToArray();
            Warnings = errors.Where(error => !error.IsError).ToArray();
        }

        public List<SatGenScriptPosition> Samples { get; }

        public List<SatGenScriptTimelineEvent> Timeline { get; }

        public ScriptStatus Status { get; }

        /// <summary>The start point the script sets (radians, metres).</summary>
        public Geodetic StartingPosition { get; }

        /// <summary>The distance the script covers (m).</summary>
        public double TotalDistance { get; }

        /// <summary>The time the script runs (s).</summary>
        public double TotalTime { get; }

        public SatGenScriptParsingError[] Errors { get; }

        public SatGenScriptParsingError[] Warnings { get; }
    }
}
