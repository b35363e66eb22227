using Melmevo.Geodetics;
using Melmevo.Gnss.SatGen;

namespace Melmevo.SatGen.Core
{
    public partial class ImportedTrajectoryData
    {
        /// <summary>
        /// The data of a trajectory that was loaded whole (read-only): its samples over its interval, its sample
        /// rate and span, and the trajectory itself, which <see cref="ToTrajectory"/> gives back.
        /// </summary>
        public ImportedTrajectoryData(ImportedDataType dataType, string filePath, Trajectory trajectory, object? additionalParameters)
            : this(dataType, filePath, trajectory.GetSamples(trajectory.Interval).ToList(), trajectory.SampleRate, trajectory.SampleSpan, false, additionalParameters)
        {
            this.nmeaFileTrajectory = trajectory;
        }
    }
}
