/*
 * Defines the event-argument types that outputs raise when queued, started, about to progress,
 * progressing, completed or failed. Several of them have a constructor that copies the matching
 * fields from the simulator's Gnss.SatGen event arguments, so simulator events can be forwarded
 * directly.
 */
namespace Melmevo.SatGen.Core
{
  using System;

  /// <summary>
  /// Only stores the output passed in, exposed through Output.
  /// </summary>
  public class OutputQueuedEventArgs : EventArgs
  {
    private readonly BaseOutput output;

    public OutputQueuedEventArgs(BaseOutput output)
    {
      this.output = output;
    }

    public BaseOutput Output
    {
      get => this.output;
    }
  }

  public class OutputStartedEventArgs : EventArgs
  {
    /// <summary>
    /// A null or empty key means the start succeeded; any other value names the error message key.
    /// </summary>
    public OutputStartedEventArgs(string errorMessageKey = null)
    {
      this.ErrorMessageKey = errorMessageKey;
    }

    public bool Success
    {
      get => string.IsNullOrEmpty(this.ErrorMessageKey);
    }

    public string ErrorMessageKey { get; }
  }

  public class OutputBeforeProgressEventArgs : EventArgs
  {
    /// <summary>
    /// Copies only the simulated time and the time from start from the simulator's arguments.
    /// </summary>
    public OutputBeforeProgressEventArgs(Gnss.SatGen.BeforeSimulationProgressEventArgs eventArgs)
      : this(eventArgs.SimulatedTime, eventArgs.SimulatedTimeFromStart)
    {
    }

    public OutputBeforeProgressEventArgs(
      Geodetics.GnssTime simulatedTime,
      Geodetics.GnssTimeSpan simulatedTimeFromStart)
    {
      this.SimulatedTime = simulatedTime;
      this.SimulatedTimeFromStart = simulatedTimeFromStart;
    }

    /// <summary>
    /// Gets the current absolute time of the scenario being simulated in the current output.
    /// </summary>
    public Geodetics.GnssTime SimulatedTime { get; }

    /// <summary>
    /// Gets the current time (relative to scenario start) the scenario has been simulated for in the current output.
    /// </summary>
    public Geodetics.GnssTimeSpan SimulatedTimeFromStart { get; }
  }

  public class OutputProgressChangedEventArgs : EventArgs
  {
    /// <summary>
    /// Copies the five progress values from the simulator's arguments; Reset keeps its default of
    /// false.
    /// </summary>
    public OutputProgressChangedEventArgs(Gnss.SatGen.SimulationProgressChangedEventArgs eventArgs)
      : this(eventArgs.Progress, eventArgs.SimulatedTime, eventArgs.SimulatedTimeFromStart, eventArgs.ElapsedTime, eventArgs.TimeLeft)
    {
    }

    public OutputProgressChangedEventArgs(
      double progress,
      Geodetics.GnssTime simulatedTime,
      Geodetics.GnssTimeSpan simulatedTimeFromStart,
      TimeSpan elapsedTime,
      TimeSpan timeLeft,
      bool reset = false)
    {
      this.Progress = progress;
      this.SimulatedTime = simulatedTime;
      this.SimulatedTimeFromStart = simulatedTimeFromStart;
      this.ElapsedTime = elapsedTime;
      this.TimeLeft = timeLeft;
      this.Reset = reset;
    }

    /// <summary>
    /// The file outputs fill this with the time from start divided by the simulation interval width
    /// in seconds.
    /// </summary>
    public double Progress { get; }

    public Geodetics.GnssTime SimulatedTime { get; }

    public Geodetics.GnssTimeSpan SimulatedTimeFromStart { get; }

    public TimeSpan ElapsedTime { get; }

    public TimeSpan TimeLeft { get; }

    public bool Reset { get; }
  }

  public class OutputCompletedEventArgs : EventArgs
  {
    /// <summary>
    /// Takes the closing reason from the simulator's completion arguments; the output file path is
    /// supplied separately and may stay null.
    /// </summary>
    public OutputCompletedEventArgs(Gnss.SatGen.SimulationCompletedEventArgs eventArgs, string outputFilePath = null)
      : this(eventArgs.Reason, outputFilePath)
    {
    }

    public OutputCompletedEventArgs(Gnss.SatGen.ClosingReason reason, string outputFilePath = null)
    {
      this.Reason = reason;
      this.OutputFilePath = outputFilePath;
    }

    public Gnss.SatGen.ClosingReason Reason { get; }

    public string OutputFilePath { get; }
  }

  public class OutputErrorEventArgs : System.IO.ErrorEventArgs
  {
    /// <summary>
    /// Reuses the exception held by an existing ErrorEventArgs.
    /// </summary>
    public OutputErrorEventArgs(System.IO.ErrorEventArgs eventArgs)
      : this(eventArgs.GetException())
    {
    }

    public OutputErrorEventArgs(Exception exception)
      : base(exception)
    {
    }

    /// <summary>
    /// Passes a new Exception with no message so the base class still holds one; the error itself
    /// is identified by ErrorMessageKey.
    /// </summary>
    public OutputErrorEventArgs(string errorMessageKey)
      : base(new Exception())
    {
      this.ErrorMessageKey = errorMessageKey;
    }

    public string ErrorMessageKey { get; }
  }
}
