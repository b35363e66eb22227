/*
 * Exposes a live LabSat output's buffer, connection and satellite-count-limit settings by
 * forwarding each one to the current ScenarioSimulation, with fixed fallbacks when there is none.
 * Each limit setter writes only when a simulation exists and the value differs, then raises a
 * change notification. Changing a numeric limit also resets the buffer underrun count to zero. Two
 * helpers turn simulated time into displayed time by subtracting the simulation's TimeInProcess
 * and ProgressOffset.
 */
namespace Melmevo.SatGen.Core
{
  using Melmevo.Geodetics;
  using Melmevo.Gnss;
  using Melmevo.Gnss.SatGen;
  using Melmevo.Maths;
  using System;
  using System.Diagnostics;

  public partial class LabSatRealTimeOutput : BaseLabSatOutput<BaseLabSatRealTimeOutputParameters>
  {
    internal LabSatRealTimeOutput(BaseLabSatRealTimeOutputParameters parameters)
      : base(parameters)
    {
    }

    /// <summary>
    /// Reports 0 when there is no scenario simulation.
    /// </summary>
    public int BufferLevel
      => this.ScenarioSimulation?.BufferLevel ?? 0;

    public int BufferUnderrunCount
      => this.ScenarioSimulation?.BufferUnderrunCount ?? 0;

    /// <summary>
    /// Unknown when no scenario simulation exists.
    /// </summary>
    public ConnectionStatus ConnectionStatus
      => this.ScenarioSimulation?.ConnectionStatus ?? ConnectionStatus.Unknown;

    public override bool IsLiveOutput
      => true;

    /// <summary>
    /// Reads Expert when no simulation exists. A set with no simulation is ignored, and an
    /// unchanged value returns before any notification.
    /// </summary>
    public SatCountLimitMode SatCountLimitMode
    {
      [DebuggerStepThrough]
      get => this.ScenarioSimulation?.SatCountLimitMode
        ?? SatCountLimitMode.Expert;

      [DebuggerStepThrough]
      set
      {
        if (this.ScenarioSimulation != null)
        {
          if (value == this.ScenarioSimulation.SatCountLimitMode)
          {
            return;
          }

          this.ScenarioSimulation.SatCountLimitMode = value;
          this.OnPropertyChanged(nameof(this.SatCountLimitMode), true);
        }
      }
    }

    /// <summary>
    /// Without a simulation, the getter falls back to the AutomaticSatCountLimit in the application
    /// settings.
    /// </summary>
    public int AutomaticSatCountLimit
    {
      [DebuggerStepThrough]
      get => this.ScenarioSimulation?.AutomaticSatCountLimit
        ?? ViewModelLocator.Settings.AutomaticSatCountLimit;

      [DebuggerStepThrough]
      set
      {
        if (this.ScenarioSimulation != null)
        {
          if (value == this.ScenarioSimulation.AutomaticSatCountLimit)
          {
            return;
          }

          this.ScenarioSimulation.AutomaticSatCountLimit = value;
          // A new limit starts the underrun count again from zero, so the count covers only the
          // current limit.
          this.ScenarioSimulation.BufferUnderrunCount = 0;
          this.OnPropertyChanged(nameof(this.AutomaticSatCountLimit), true);
        }
      }
    }

    /// <summary>
    /// Each per-constellation limit reads 8 when no simulation exists and otherwise follows the
    /// same set pattern as AutomaticSatCountLimit.
    /// </summary>
    public int GpsSatCountLimit
    {
      [DebuggerStepThrough]
      get => this.ScenarioSimulation?.GpsSatCountLimit ?? 8;

      [DebuggerStepThrough]
      set
      {
        if (this.ScenarioSimulation != null)
        {
          if (value == this.ScenarioSimulation.GpsSatCountLimit)
          {
            return;
          }

          this.ScenarioSimulation.GpsSatCountLimit = value;
          this.ScenarioSimulation.BufferUnderrunCount = 0;
          this.OnPropertyChanged(nameof(this.GpsSatCountLimit), true);
        }
      }
    }

    public int GalileoSatCountLimit
    {
      [DebuggerStepThrough]
      get => this.ScenarioSimulation?.GalileoSatCountLimit ?? 8;

      [DebuggerStepThrough]
      set
      {
        if (this.ScenarioSimulation != null)
        {
          if (value == this.ScenarioSimulation.GalileoSatCountLimit)
          {
            return;
          }

          this.ScenarioSimulation.GalileoSatCountLimit = value;
          this.ScenarioSimulation.BufferUnderrunCount = 0;
          this.OnPropertyChanged(nameof(this.GalileoSatCountLimit), true);
        }
      }
    }

    public int GlonassSatCountLimit
    {
      [DebuggerStepThrough]
      get => this.ScenarioSimulation?.GlonassSatCountLimit ?? 8;

      [DebuggerStepThrough]
      set
      {
        if (this.ScenarioSimulation != null)
        {
          if (value == this.ScenarioSimulation.GlonassSatCountLimit)
          {
            return;
          }

          this.ScenarioSimulation.GlonassSatCountLimit = value;
          this.ScenarioSimulation.BufferUnderrunCount = 0;
          this.OnPropertyChanged(nameof(this.GlonassSatCountLimit), true);
        }
      }
    }

    public int BeiDouSatCountLimit
    {
      [DebuggerStepThrough]
      get => this.ScenarioSimulation?.BeiDouSatCountLimit ?? 8;

      [DebuggerStepThrough]
      set
      {
        if (this.ScenarioSimulation != null)
        {
          if (value == this.ScenarioSimulation.BeiDouSatCountLimit)
          {
            return;
          }

          this.ScenarioSimulation.BeiDouSatCountLimit = value;
          this.ScenarioSimulation.BufferUnderrunCount = 0;
          this.OnPropertyChanged(nameof(this.BeiDouSatCountLimit), true);
        }
      }
    }

    public int NavicSatCountLimit
    {
      [DebuggerStepThrough]
      get => this.ScenarioSimulation?.NavicSatCountLimit ?? 8;

      [DebuggerStepThrough]
      set
      {
        if (this.ScenarioSimulation != null)
        {
          if (value == this.ScenarioSimulation.NavicSatCountLimit)
          {
            return;
          }

          this.ScenarioSimulation.NavicSatCountLimit = value;
          this.ScenarioSimulation.BufferUnderrunCount = 0;
          this.OnPropertyChanged(nameof(this.NavicSatCountLimit), true);
        }
      }
    }

    public int SbasSatCountLimit
    {
      [DebuggerStepThrough]
      get => this.ScenarioSimulation?.SbasSatCountLimit ?? 8;

      [DebuggerStepThrough]
      set
      {
        if (this.ScenarioSimulation != null)
        {
          if (value == this.ScenarioSimulation.SbasSatCountLimit)
          {
            return;
          }

          this.ScenarioSimulation.SbasSatCountLimit = value;
          this.ScenarioSimulation.BufferUnderrunCount = 0;
          this.OnPropertyChanged(nameof(this.SbasSatCountLimit), true);
        }
      }
    }

    /// <summary>
    /// Start time in UTC, or default(DateTime) when no simulation exists.
    /// </summary>
    public DateTime SimulationTime
      => this.ScenarioSimulation?.StartTime.UtcTime() ?? default(DateTime);

    /// <summary>
    /// Converts the simulated time to UTC with the current leap-second count, then moves it back by
    /// TimeInProcess plus ProgressOffset seconds. For example, a simulated 12:00:10 with 2.5 s in
    /// process and a 0.5 s offset gives 12:00:07. ScenarioSimulation must be non-null; only a null
    /// Simulation is handled, by returning the unshifted time.
    /// </summary>
    public DateTime GetAccurateSimulationTime(GnssTime simulatedTime)
    {
      DateTime simulationTime = simulatedTime.UtcTime(LeapSecondsHelper.GetLeapSeconds());
      if (this.ScenarioSimulation.Simulation == null)
      {
        return simulationTime;
      }

      return simulationTime - TimeSpan.FromSeconds(this.ScenarioSimulation.Simulation.TimeInProcess + this.ScenarioSimulation.Simulation.ProgressOffset);
    }

    /// <summary>
    /// Whole seconds of progress after removing the same TimeInProcess plus ProgressOffset shift:
    /// 10.7 s from start with a 3.0 s total shift floors to 7. Returns 0 when Simulation is null.
    /// </summary>
    public int GetSimulationProgressWholeSeconds(GnssTimeSpan simulatedTimeFromStart)
    {
      if (this.ScenarioSimulation.Simulation == null)
      {
        return 0;
      }

      return FastMath.SafeFloorToInt(simulatedTimeFromStart.Seconds - (this.ScenarioSimulation.Simulation.TimeInProcess + this.ScenarioSimulation.Simulation.ProgressOffset));
    }

    /// <summary>
    /// False when there is no simulation or no visible-satellite map; otherwise true only if the
    /// map has an entry for that constellation.
    /// </summary>
    public bool IsConstellationPresent(ConstellationType constellationType)
      => this.ScenarioSimulation?.VisibleSats?.ContainsKey(constellationType) ?? false;
  }
}
