/*
 * Writes a trajectory's samples to a CSV file of relative time, latitude, longitude and height,
 * and reports state, progress and completion through the base output's events. Start runs
 * Initialise, which replaces the cancellation token source and checks the scenario. It then hands
 * the trajectory to ProcessSimulation, which converts each sample on a background task and writes
 * the file once at the end. Pause and Stop cancel that shared token source, so the task returns
 * mid-loop without writing. Resume calls Start again, so processing restarts from the first sample
 * with a new token.
 */
namespace Melmevo.SatGen.Core
{
  using Melmevo.Geodetics;
  using Melmevo.Gnss.SatGen;
  using Melmevo.Utilities;
  using System;
  using System.Globalization;
  using System.IO;
  using System.Text;
  using System.Threading;
  using System.Threading.Tasks;

  public class CSVFileOutput : BaseOutput<CSVFileOutputParameters>, IFileOutput
  {
    private ProgressEstimator progressEstimator;

    private SimulationState simulationState;

    private CancellationTokenSource cancellationTokenSource;

    public CSVFileOutput(CSVFileOutputParameters parameters)
      : base(parameters)
    {
      this.OnSimulationStateChanged(SimulationState.NothingToProcess);
    }

    public override SimulationState SimulationState
    {
      get => this.simulationState;
    }

    public string OutputFilePath
      => this.ScenarioSimulation?.Scenario.OutputFilePath ?? string.Empty;

    /// <summary>
    /// Returns true only when VerifyScenario passes and a trajectory exists. Otherwise it raises
    /// OutputError with a message key, using OutputErrorSimulationObjectNull when verification
    /// passed without a trajectory or gave no message.
    /// </summary>
    public override bool Initialise()
    {
      // The previous source may already be cancelled by Pause or Stop, so each run needs a fresh
      // one.
      this.cancellationTokenSource?.Dispose();
      this.cancellationTokenSource = new CancellationTokenSource();

      this.OnSimulationStateChanged(SimulationState.Initialising);

      string errorMessage;
      if (this.ScenarioSimulation != null)
      {
        if (this.ScenarioSimulation.VerifyScenario(this, out errorMessage))
        {
          if (this.ScenarioSimulation.Simulation?.SimulationParameters?.Trajectory != null)
          {
            return true;
          }
        }

        if (string.IsNullOrEmpty(errorMessage))
        {
          errorMessage = "OutputErrorSimulationObjectNull";
        }
      }
      else
      {
        errorMessage = "OutputErrorSimulationObjectNull";
      }

      this.OnOutputError(this, new OutputErrorEventArgs(errorMessage));
      return false;
    }

    public override void Start()
    {
      if (this.Initialise())
      {
        if (this.ScenarioSimulation.Simulation?.SimulationParameters?.Trajectory != null)
        {
          this.progressEstimator = new ProgressEstimator();

          this.ProcessSimulation(this.ScenarioSimulation.Simulation.SimulationParameters.Trajectory);

          // ProcessSimulation only queues the work, so OutputStarted is raised while the
          // background task may already be processing.
          this.OnOutputStarted(new OutputStartedEventArgs());
        }
      }
    }

    public override void Pause()
    {
      this.OnSimulationStateChanged(SimulationState.Pausing);

      this.cancellationTokenSource.Cancel();

      this.OnSimulationStateChanged(SimulationState.Paused);
    }

    public override void Resume()
    {
      this.OnSimulationStateChanged(SimulationState.Resuming);

      this.Start();
    }

    public override void Stop()
    {
      this.OnSimulationStateChanged(SimulationState.Stopping);

      this.cancellationTokenSource.Cancel();

      this.ScenarioSimulation?.ClearSimulationObject();

      // Completion is raised here with UserStopped because the cancelled task returns without
      // raising its own.
      this.OnOutputCompleted(this, new OutputCompletedEventArgs(ClosingReason.UserStopped, this.OutputFilePath));

      this.OnSimulationStateChanged(SimulationState.Stopped);
    }

    private void ProcessSimulation(Trajectory trajectory)
    {
      var cancellationToken = this.cancellationTokenSource.Token;
      _ = Task.Run(() =>
        {
          var success = true;

          this.OnSimulationStateChanged(SimulationState.Processing);

          StringBuilder filestr = new StringBuilder();
          filestr.AppendLine("Relative (s),Latitude (deg),Longitude (deg),Height (m)");

          var samples = trajectory.GetSamples(
            trajectory.Interval);

          foreach (var sample in samples ?? Array.Empty<Pvt>())
          {
            var positionGeo = sample.Ecef.ToGeodetic();

            // Example: a latitude of 51.50749 deg formats as 51.507 and a height of 12.3456 m as
            // 12.35. The invariant culture keeps dots as decimal separators, so commas only
            // separate columns.
            filestr.AppendLine(string.Format(
              CultureInfo.InvariantCulture,
              "{0:0.000},{1:0.###},{2:0.###},{3:0.##}",
              (sample.Time - trajectory.Interval.Start).ToStringInvariant(),
              positionGeo.Latitude.ToDegrees(),
              positionGeo.Longitude.ToDegrees(),
              positionGeo.Altitude));

            // The row is appended before this check, so a cancelled run ends with no file written
            // and no completion event.
            if (cancellationToken.IsCancellationRequested)
            {
              return;
            }

            this.UpdateSimulationProgress(sample.Time);
          }

          // A null or empty sample list counts as failure: no file is written, completion reports
          // Error and the state ends as Stopped.
          if (samples == null ||
              samples.Count == 0)
          {
            success = false;
          }

          if (success)
          {
            File.WriteAllText(this.OutputFilePath, filestr.ToString());
          }

          this.UpdateSimulationProgress(trajectory.Interval.End);

          this.OnOutputCompleted(this, new OutputCompletedEventArgs(success ? ClosingReason.Success : ClosingReason.Error, this.OutputFilePath));
          this.OnSimulationStateChanged(success ? SimulationState.Completed : SimulationState.Stopped);
        },
        cancellationToken).ContinueWith(
          task =>
          {
            // Runs only if the task faulted, for example when the file write throws. It reports
            // the base exception's message, then Error completion.
            this.OnOutputError(this, new OutputErrorEventArgs(task.Exception.GetBaseException().Message));
            this.OnOutputCompleted(this, new OutputCompletedEventArgs(ClosingReason.Error, this.OutputFilePath));
            this.OnSimulationStateChanged(SimulationState.Stopped);
          },
          TaskContinuationOptions.OnlyOnFaulted);
    }

    /// <summary>
    /// Stores the state, then republishes CanBePaused, CanBeResumed and CanBeStopped with their
    /// current values.
    /// </summary>
    private void OnSimulationStateChanged(SimulationState simulationState)
    {
      this.simulationState = simulationState;
      this.OnPropertyChanged(nameof(this.CanBePaused), this.CanBePaused);
      this.OnPropertyChanged(nameof(this.CanBeResumed), this.CanBeResumed);
      this.OnPropertyChanged(nameof(this.CanBeStopped), this.CanBeStopped);
    }

    private void UpdateSimulationProgress(GnssTime currentTime)
    {
      if (this.ScenarioSimulation?.Simulation == null)
      {
        return;
      }

      GnssTimeSpan timeFromStart = currentTime - this.ScenarioSimulation.Simulation.SimulationParameters.Interval.Start;
      // Fraction of the simulation interval covered: with a 600 s interval and a sample 150 s
      // after its start, progress is 0.25.
      double currentProgress = timeFromStart.Seconds / this.ScenarioSimulation.Simulation.SimulationParameters.Interval.Width.Seconds;

      this.OnOutputProgressChanged(
        this,
        new OutputProgressChangedEventArgs(
          currentProgress,
          currentTime,
          timeFromStart,
          this.progressEstimator.ElapsedTime,
          this.progressEstimator.TimeLeft));
    }

    /// <summary>
    /// Releases any resources used by the <see cref="CSVFileOutput"/> instance.
    /// </summary>
    protected override void DisposeModel()
    {
      // Cancels any running task before disposing the token source, then disposes the scenario
      // simulation ahead of the base cleanup.
      this.cancellationTokenSource?.Cancel();
      this.cancellationTokenSource?.Dispose();
      this.ScenarioSimulation?.Dispose();
      base.DisposeModel();
    }
  }
}
