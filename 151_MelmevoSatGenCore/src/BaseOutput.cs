/*
 * Defines the lifecycle that concrete outputs implement: initialise, start, pause, resume and
 * stop. It also holds the scenario simulation taken from the parameters, flags derived from the
 * simulation state, and five events. Derived classes raise those events through the protected On…
 * methods, which always pass this output as the sender. The generic subclass keeps the parameters
 * typed as T next to the untyped copy.
 */
using System.ComponentModel;

namespace Melmevo.SatGen.Core;

public abstract partial class BaseOutput : BaseModel
{
	private ScenarioSimulation scenarioSimulation;
	private readonly OutputParameters baseOutputParameters;
	private readonly SimulationState simulationState;

	public abstract bool Initialise();
	public abstract void Start();
	public abstract void Pause();
	public abstract void Resume();
	public abstract void Stop();

	protected internal BaseOutput(OutputParameters parameters)
	{
		// The simulation is stored here so that derived constructors can subscribe to it at once.
		this.scenarioSimulation = parameters.ScenarioSimulation;
		this.baseOutputParameters = parameters;
	}

	public OutputParameters BaseOutputParameters => this.baseOutputParameters;

	/// <summary>
	/// This is virtual because derived outputs read the state from their simulation.
	/// </summary>
	public virtual SimulationState SimulationState => this.simulationState;

	internal ScenarioSimulation ScenarioSimulation
	{
		get => this.scenarioSimulation;
		set
		{
			this.scenarioSimulation = value;
			this.OnPropertyChanged(nameof(this.ScenarioSimulation), true);
		}
	}

	public virtual bool IsLiveOutput => true;

	/// <summary>
	/// This relies on enum order. It is true for every state from Initialising through
	/// PausedWithDelayPending, inclusive.
	/// </summary>
	public bool IsActive => this.SimulationState >= SimulationState.Initialising && this.SimulationState <= SimulationState.PausedWithDelayPending;

	/// <summary>
	/// Only Running and Paused qualify, so an output that is Initialising is active but cannot be
	/// stopped.
	/// </summary>
	public bool CanBeStopped => this.SimulationState is SimulationState.Running or SimulationState.Paused ? true : false;


	#region Events
	public event EventHandler<OutputStartedEventArgs>? Started;
	public event EventHandler<OutputBeforeProgressEventArgs>? BeforeProgress;
	public event EventHandler<OutputProgressChangedEventArgs>? ProgressChanged;
	public event EventHandler<OutputCompletedEventArgs>? Completed;
	public event EventHandler<OutputErrorEventArgs>? Error;
	#endregion

	protected virtual void OnOutputStarted(OutputStartedEventArgs e) => this.Started?.Invoke(this, e);
	/// <summary>
	/// The source's property name is forwarded unchanged, so listeners on this output see the
	/// change under that name.
	/// </summary>
	protected virtual void OnOutputPropertyChanged(object sender, PropertyChangedEventArgs e) => this.OnPropertyChanged(e.PropertyName, true);
	protected virtual void OnOutputBeforeProgress(object sender, OutputBeforeProgressEventArgs e) => this.BeforeProgress?.Invoke(this, e);
	protected virtual void OnOutputProgressChanged(object sender, OutputProgressChangedEventArgs e) => this.ProgressChanged?.Invoke(this, e);
	protected virtual void OnOutputCompleted(object sender, OutputCompletedEventArgs e) => this.Completed?.Invoke(this, e);
	protected virtual void OnOutputError(object sender, OutputErrorEventArgs e) => this.Error?.Invoke(this, e);
}

public abstract class BaseOutput<T> : BaseOutput where T : OutputParameters
{
	private readonly T outputParameters;

	protected BaseOutput(T parameters) : base(parameters) => this.outputParameters = parameters;
	public T OutputParameters => this.outputParameters;
}
