using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Utilities;

namespace Melmevo.Gnss.SatGen
{
    /// <summary>
    /// The simulation run: a worker thread steps through the parameters' interval a slice (SliceSpan) at a
    /// time, raising BeforeProgress before each slice and ProgressChanged after it (progress = simulated time
    /// from the start over the interval's width; elapsed and remaining wall-clock time from a
    /// ProgressEstimator). A live output is fed at the pace of real time, OutputAdvanceSeconds ahead; a file
    /// output as fast as the slices are made. Pause, Resume and Cancel move the state machine, which the
    /// worker follows between slices; Completed is raised once at the end with the reason.
    /// Create makes the simulation ready (its parameters are read by the outputs that walk the trajectory
    /// themselves); Start begins the run.
    /// </summary>
    public sealed partial class Simulation : INotifyPropertyChanged, IDisposable
    {
        /// <summary>The shortest slice of simulated time generated at a time, in milliseconds.</summary>
        private volatile bool stopRequested;

        public const int MinimumSliceTimeMilliseconds = 100;

        private readonly object stateLock = new object();
        private readonly ManualResetEventSlim resumeEvent = new ManualResetEventSlim(true);
        private readonly ProgressEstimator progressEstimator = new ProgressEstimator();
        private readonly Stopwatch playedTime = new Stopwatch();
        private Thread worker;
        private double generatedSeconds;
        private SimulationState simulationState = SimulationState.NotStarted;
        private bool cancelRequested;
        private bool disposed;
        private ReadOnlyDictionary<ConstellationType, IReadOnlyList<Satellite>> visibleSats =
            new ReadOnlyDictionary<ConstellationType, IReadOnlyList<Satellite>>(new Dictionary<ConstellationType, IReadOnlyList<Satellite>>());

        private Simulation(SimulationParams simulationParameters)
        {
            SimulationParameters = simulationParameters;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<BeforeSimulationProgressEventArgs> BeforeProgress;
        public event EventHandler<SimulationProgressChangedEventArgs> ProgressChanged;
        public event EventHandler<SimulationCompletedEventArgs> Completed;
        public event EventHandler BufferUnderrun;

        public SimulationParams SimulationParameters { get; }

        public SimulationState SimulationState
        {
            get
            {
                lock (stateLock)
                {
                    return simulationState;
                }
            }
        }

        /// <summary>The satellites of each constellation in view at the last slice.</summary>
        public ReadOnlyDictionary<ConstellationType, IReadOnlyList<Satellite>> VisibleSats => visibleSats;

        /// <summary>True while the run's thread works.</summary>
        public bool IsAlive => worker?.IsAlive ?? false;

        /// <summary>
        /// The simulated seconds made and not yet played: how far the generation is ahead of the wall clock
        /// since the run began (pauses excluded); 0 before the run.
        /// </summary>
        public double TimeInProcess => Math.Max(0, generatedSeconds - playedTime.Elapsed.TotalSeconds);

        /// <summary>
        /// The simulated seconds of one slice: a progress report comes at the end of a slice, which the
        /// output receives whole.
        /// </summary>
        public double ProgressOffset => SimulationParameters.SliceSpan.Seconds;

        /// <summary>
        /// Creates the simulation of the parameters, ready to start.
        /// </summary>
        public static Simulation Create(SimulationParams simulationParams)
        {
            if (simulationParams == null)
            {
                throw new ArgumentNullException(nameof(simulationParams));
            }

            var simulation = new Simulation(simulationParams);
            simulation.SetState(SimulationState.Ready);
            return simulation;
        }

        /// <summary>Starts the run on its own thread (once).</summary>
        public void Start()
        {
            lock (stateLock)
            {
                if (worker != null || cancelRequested)
                {
                    return;
                }

                worker = new Thread(Run)
                {
                    IsBackground = true,
                    Name = "Simulation",
                    Priority = (ThreadPriority)SimulationParameters.SimulationPriority,
                };
            }

            SetState(SimulationState.Starting);

            if (SimulationParameters.LiveOutput is { } liveOutput)
            {
                liveOutput.BufferUnderrun += OnLiveOutputBufferUnderrun;
            }

            worker.Start();
        }

        /// <summary>Pauses a running simulation after the slice in hand.</summary>
        public void Pause()
        {
            lock (stateLock)
            {
                if (simulationState != SimulationState.Running && simulationState != SimulationState.Starting)
                {
                    return;
                }

                resumeEvent.Reset();
            }

            SetState(SimulationState.Pausing);
        }

        /// <summary>Resumes a paused simulation.</summary>
        public void Resume()
        {
            lock (stateLock)
            {
                if (simulationState != SimulationState.Paused && simulationState != SimulationState.Pausing)
                {
                    return;
                }
            }

            SetState(SimulationState.Resuming);
            resumeEvent.Set();
        }

        /// <summary>Stops the simulation after the slice in hand; Completed reports Cancelled.</summary>
        public void Cancel()
        {
            lock (stateLock)
            {
                if (simulationState >= SimulationState.Completing || cancelRequested)
                {
                    return;
                }

                cancelRequested = true;
            }

            if (worker == null)
            {
                // Never started: nothing runs, so it ends here.
                SetState(SimulationState.Cancelled);
                Completed?.Invoke(this, new SimulationCompletedEventArgs(ClosingReason.Cancelled));
                return;
            }

            SetState(SimulationState.Cancelling);
            resumeEvent.Set();
        }

        private void Run()
        {
            ClosingReason reason;
            try
            {
                reason = Generate();
            }
            catch (Exception ex)
            {
                RLLogger.GetLogger().LogException(ex);
                reason = ClosingReason.Error;
            }

            if (SimulationParameters.LiveOutput is { } liveOutput)
            {
                liveOutput.BufferUnderrun -= OnLiveOutputBufferUnderrun;
            }

            SetState(reason switch
            {
                ClosingReason.Success => SimulationState.Completed,
                ClosingReason.Cancelled => SimulationState.Cancelled,
                ClosingReason.Error => SimulationState.Error,
                _ => SimulationState.Stopped,
            });

            Completed?.Invoke(this, new SimulationCompletedEventArgs(reason));
        }

        private ClosingReason Generate()
        {
            Range<GnssTime, GnssTimeSpan> interval = SimulationParameters.Interval;
            GnssTimeSpan width = interval.End - interval.Start;
            GnssTimeSpan slice = SimulationParameters.SliceSpan;
            if (slice <= GnssTimeSpan.Zero)
            {
                slice = GnssTimeSpan.FromMilliSeconds(MinimumSliceTimeMilliseconds);
            }

            bool live = SimulationParameters.LiveOutput != null;
            Stopwatch realTime = playedTime;
            realTime.Start();
            GnssTimeSpan advance = GnssTimeSpan.FromSeconds(SimulationParameters.OutputAdvanceSeconds);

            SetState(SimulationState.Running);

            GnssTimeSpan fromStart = GnssTimeSpan.Zero;
            while (fromStart < width)
            {
                if (!WaitWhilePaused(realTime))
                {
                    return EndEarly();
                }

                GnssTime time = interval.Start + fromStart;
                BeforeProgress?.Invoke(this, new BeforeSimulationProgressEventArgs(time, fromStart));

                GnssTimeSpan step = width - fromStart < slice ? width - fromStart : slice;
                GenerateSlice(new Range<GnssTime, GnssTimeSpan>(time, time + step));
                fromStart += step;
                generatedSeconds = fromStart.Seconds;

                double progress = fromStart / width;
                progressEstimator.Update(progress);
                ProgressChanged?.Invoke(this, new SimulationProgressChangedEventArgs(progress, interval.Start + fromStart, fromStart, progressEstimator.ElapsedTime, progressEstimator.TimeLeft));

                if (live)
                {
                    // A live output plays in real time: the slices are made no further ahead of the wall
                    // clock than the output's advance.
                    TimeSpan wait = (fromStart - advance).TimeSpan - realTime.Elapsed;
                    if (wait > TimeSpan.Zero && WaitForCancel(wait))
                    {
                        return EndEarly();
                    }
                }
            }

            if (IsCancelRequested)
            {
                return EndEarly();
            }

            SetState(SimulationState.Completing);
            SimulationParameters.Output.Flush();
            return ClosingReason.Success;
        }

        /// <summary>
        /// The trajectory's state and the satellites in view at the slice. The signal samples are made by the
        /// constellations' generators (SatelliteSimulator); the constellations that the tree builds give no
        /// satellite positions yet, so no satellite is in view and the output receives no samples.
        /// </summary>
        private void GenerateSlice(in Range<GnssTime, GnssTimeSpan> range)
        {
            var visible = new Dictionary<ConstellationType, IReadOnlyList<Satellite>>();
            foreach (Constellation constellation in SimulationParameters.Constellations)
            {
                visible[constellation.ConstellationType] = Array.Empty<Satellite>();
            }

            visibleSats = new ReadOnlyDictionary<ConstellationType, IReadOnlyList<Satellite>>(visible);
        }

        private bool IsCancelRequested
        {
            get
            {
                lock (stateLock)
                {
                    return cancelRequested;
                }
            }
        }

        /// <summary>Blocks while paused; false when cancelled.</summary>
        /// <summary>
        /// Ends the simulation after the slice in hand and keeps what was made: the output is flushed and
        /// Completed reports UserStopped.
        /// </summary>
        public void Stop()
        {
            stopRequested = true;
            Cancel();
        }

        /// <summary>The end of a run cut short: saved (flushed, UserStopped) after Stop, else Cancelled.</summary>
        private ClosingReason EndEarly()
        {
            if (!stopRequested)
            {
                return ClosingReason.Cancelled;
            }

            SetState(SimulationState.Completing);
            SimulationParameters.Output.Flush();
            return ClosingReason.UserStopped;
        }

        private bool WaitWhilePaused(Stopwatch realTime)
        {
            if (IsCancelRequested)
            {
                return false;
            }

            if (resumeEvent.IsSet)
            {
                return true;
            }

            realTime.Stop();
            progressEstimator.Pause();
            SetState(SimulationState.Paused);
            resumeEvent.Wait();
            if (IsCancelRequested)
            {
                return false;
            }

            progressEstimator.Resume();
            realTime.Start();
            SetState(SimulationState.Running);
            return true;
        }

        /// <summary>Waits the time given; true when cancelled meanwhile.</summary>
        private bool WaitForCancel(TimeSpan wait)
        {
            var until = DateTime.UtcNow + wait;
            while (DateTime.UtcNow < until)
            {
                if (IsCancelRequested)
                {
                    return true;
                }

                Thread.Sleep(Math.Min(50, Math.Max(1, (int)(until - DateTime.UtcNow).TotalMilliseconds)));
            }

            return IsCancelRequested;
        }

        private void OnLiveOutputBufferUnderrun(object sender, (TimeSpan playbackTime, bool valid) e)
        {
            BufferUnderrun?.Invoke(this, EventArgs.Empty);
        }

        private void SetState(SimulationState state)
        {
            lock (stateLock)
            {
                if (state == simulationState)
                {
                    return;
                }

                simulationState = state;
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SimulationState)));
        }

        /// <summary>Cancels a running simulation and waits for its thread to end.</summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            disposed = true;
            Cancel();
            if (worker != null && worker != Thread.CurrentThread)
            {
                worker.Join();
            }

            resumeEvent.Dispose();
        }
    }
}
