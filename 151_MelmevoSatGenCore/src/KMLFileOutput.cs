/*
 * Collects a trajectory's sampled positions as geodetic points on a background task and writes
 * them as a KML document produced by the registered IExportService. The control methods follow the
 * same token-source pattern as the CSV output. Each Initialise replaces the token source, and
 * cancellation makes the task return mid-loop without exporting or raising completion. Export and
 * write failures are caught and reported as Error completion, and no fault continuation is
 * attached to the task.
 */
namespace Melmevo.SatGen.Core
{
  using Melmevo.Geodetics;
  using Melmevo.Gnss.SatGen;
  using Melmevo.MapsLibrary.Service;
  using Melmevo.Utilities;
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Threading;
  using System.Threading.Tasks;

  public class KMLFileOutput : BaseOutput<KMLFileOutputParameters>, IFileOutput
  {
    private ProgressEstimator progressEstimator;

    private SimulationState simulationState;

    /// <summary>
    /// Recreated by each Initialise and cancelled by Pause, Stop and DisposeModel.
    /// </summary>
    private CancellationTokenSource cancellationTokenSource;

    public KMLFileOutput(KMLFileOutputParameters parameters)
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
    /// Succeeds only when verification passes and a trajectory exists. Any other outcome raises
    /// OutputError, using OutputErrorSimulationObjectNull when no other message is given.
    /// </summary>
    public override bool Initialise()
    {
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
          // Must exist before the task runs, since every progress update reads its elapsed and
          // remaining time.
          this.progressEstimator = new ProgressEstimator();

          this.ProcessSimulation(this.ScenarioSimulation.Simulation.SimulationParameters.Trajectory);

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

      // Start reinitialises with a fresh token and collects points again from the first sample.
      this.Start();
    }

    public override void Stop()
    {
      this.OnSimulationStateChanged(SimulationState.Stopping);

      this.cancellationTokenSource.Cancel();

      this.ScenarioSimulation?.ClearSimulationObject();

      // Raised here because the cancelled task returns before its own completion events.
      this.OnOutputCompleted(this, new OutputCompletedEventArgs(ClosingReason.UserStopped, this.OutputFilePath));

      this.OnSimulationStateChanged(SimulationState.Stopped);
    }

    private void ProcessSimulation(Trajectory trajectory)
    {
      var cancellationToken = this.cancellationTokenSource.Token;
      // An exception thrown outside the try block leaves the task faulted, with no completion or
      // error event from this class.
      _ = Task.Run(() =>
        {
          var success = true;

          this.OnSimulationStateChanged(SimulationState.Processing);

          List<Geodetic> geodetics = new List<Geodetic>();
          var samples = trajectory.GetSamples(
            trajectory.Interval);

          foreach (var sample in samples ?? Array.Empty<Pvt>())
          {
            geodetics.Add(sample.Ecef.ToGeodetic());

            // Checked after the point is added; on cancellation the task exits without exporting.
            if (cancellationToken.IsCancellationRequested)
            {
              return;
            }

            this.UpdateSimulationProgress(sample.Time);
          }

          // Covers both a null and an empty sample list, since neither adds a point.
          if (geodetics.Count == 0)
          {
            success = false;
          }

          if (success)
          {
            try
            {
              // An exception from the export or the file write sets success to false, so
              // completion reports Error and no OutputError is raised.
              string kml = ViewModelLocator.Get<IExportService>().ToKML(geodetics, true);
              File.WriteAllText(this.OutputFilePath, kml);
            }
            catch (Exception)
            {
              success = false;
            }
          }

          this.UpdateSimulationProgress(trajectory.Interval.End);

          this.OnOutputCompleted(this, new OutputCompletedEventArgs(success ? ClosingReason.Success : ClosingReason.Error, this.OutputFilePath));
          this.OnSimulationStateChanged(success ? SimulationState.Completed : SimulationState.Stopped);
        },
        cancellationToken);
    }

    /// <summary>
    /// Updates the stored state and republishes CanBePaused, CanBeResumed and CanBeStopped with
    /// their current values.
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
      // Example: a 300 s interval and a sample 60 s after its start give a progress of 0.2.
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
    /// Releases any resources used by the <see cref="KMLFileOutput"/> instance.
    /// </summary>
    protected override void DisposeModel()
    {
      // Cancels a running task and disposes the token source, then disposes the scenario
      // simulation before the base cleanup.
      this.cancellationTokenSource?.Cancel();
      this.cancellationTokenSource?.Dispose();
      this.ScenarioSimulation?.Dispose();
      base.DisposeModel();
    }
  }
}
