using System.Diagnostics;

namespace Melmevo.Gnss.SatGen
{
    /// <summary>
    /// Wall-clock time spent on a job since it was created, and the time left at the rate so far: the
    /// elapsed time scaled by the part not yet done over the part done.
    /// </summary>
    public class ProgressEstimator
    {
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();
        private double progress;

        /// <summary>The time since the estimator was created, pauses excluded.</summary>
        public TimeSpan ElapsedTime => stopwatch.Elapsed;

        /// <summary>
        /// The time left at the rate so far; zero before any progress is reported.
        /// </summary>
        public TimeSpan TimeLeft
        {
            get
            {
                double done = progress;
                if (done <= 0)
                {
                    return TimeSpan.Zero;
                }

                if (done >= 1)
                {
                    return TimeSpan.Zero;
                }

                return TimeSpan.FromTicks((long)(ElapsedTime.Ticks * (1 - done) / done));
            }
        }

        /// <summary>Records the fraction done (0 to 1).</summary>
        public void Update(double progress) => this.progress = progress;

        /// <summary>Stops the clock (a paused job).</summary>
        public void Pause() => stopwatch.Stop();

        /// <summary>Starts the clock again.</summary>
        public void Resume() => stopwatch.Start();
    }
}
