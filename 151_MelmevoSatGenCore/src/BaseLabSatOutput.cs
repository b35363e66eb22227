/*
 * Adapts a scenario simulation to the general output contract. The constructor subscribes to the
 * simulation's property-change, before-progress, progress, completion and error events, and
 * re-raises each one as an output event with this output as the sender. Start runs initialisation
 * on a thread-pool task and raises the shared SimulationModel's initialising flag around that
 * call. If initialisation succeeds, it queues StartSimulation at background priority and raises
 * Started. Pause, Resume and Stop pass straight to the simulation. The query methods read
 * constellations, signals and visible satellites from the current simulation.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Melmevo.Gnss;
using Melmevo.Gnss.SatGen;

namespace Melmevo.SatGen.Core;

public abstract class BaseLabSatOutput<T> : BaseOutput<T>, ISatellitesOutput where T : LabSatOutputParameters
{
	protected internal BaseLabSatOutput(T parameters) : base(parameters)
	{
		// The base constructor has already taken ScenarioSimulation from the parameters, so it is
		// available to subscribe to here.
		this.ScenarioSimulation.PropertyChanged += OnOutputPropertyChanged;
		this.ScenarioSimulation.BeforeProgress += OnScenarioSimulationBeforeProgress;
		this.ScenarioSimulation.ProgressChanged += OnScenarioSimulationProgressChanged;
		this.ScenarioSimulation.Completed += OnScenarioSimulationCompleted;
		this.ScenarioSimulation.Error += OnScenarioSimulationError;
	}

	/// <inheritdoc />
	public override SimulationState SimulationState => this.ScenarioSimulation.SimulationState;

	/// <inheritdoc />
	public override bool Initialise()
	{
		// Initialise reports failure through the Error event and its false return. A null or empty
		// message is replaced by generic text, so listeners always get a message.
		if (!this.ScenarioSimulation.InitialiseSimulation(this, out string? errorMessage))
		{
			if (string.IsNullOrEmpty(errorMessage))
			{
				errorMessage = "An unknown error occurred initialising the LabSat output.";
			}

			OnOutputError(this, new OutputErrorEventArgs(errorMessage!));
			return false;
		}

		return true;
	}

	/// <inheritdoc />
	public override void Start()
	{
		Task.Run(() =>
		{
			// The flag is set through the application service rather than directly from the pool
			// thread. It is cleared again after Initialise, whether or not initialisation
			// succeeded.
			ViewModelLocator.Get<IApplicationService>().Invoke(() => ViewModelLocator.Get<SimulationModel>().IsInitialisingSimulation = true);
			bool success = Initialise();
			ViewModelLocator.Get<IApplicationService>().Invoke(() => ViewModelLocator.Get<SimulationModel>().IsInitialisingSimulation = false);
			if (success)
			{
				if (this.ScenarioSimulation != null)
				{
					// StartSimulation is only queued here, so Started is raised once the call is
					// queued, not once the simulation is running.
					ViewModelLocator.Get<IApplicationService>().BeginInvoke(this.ScenarioSimulation.StartSimulation, OperationPriority.Background);
				}

				OnOutputStarted(new OutputStartedEventArgs(null));
			}
		});
	}

	/// <inheritdoc />
	public override void Pause()
	{
		this.ScenarioSimulation.PauseSimulation();
	}

	/// <inheritdoc />
	public override void Resume()
	{
		this.ScenarioSimulation.ResumeSimulation();
	}

	/// <inheritdoc />
	public override void Stop()
	{
		this.ScenarioSimulation?.StopSimulation();
	}

	public IReadOnlyList<Constellation> GetConstellations()
	{
		// These queries need Simulation to be set. Without it they throw NullReferenceException
		// with this message instead of returning empty data.
		if (this.ScenarioSimulation.Simulation == null)
		{
			throw new NullReferenceException("scenarioSimulation.Simulation was null");
		}

		return this.ScenarioSimulation.Simulation.SimulationParameters.Constellations;
	}

	public (IReadOnlyList<Signal> Signals, ReadOnlyDictionary<SignalType, double[]> Levels) GetSignalsAndLevels()
	{
		if (this.ScenarioSimulation.Simulation == null)
		{
			throw new NullReferenceException("scenarioSimulation.Simulation was null");
		}

		// Both values are returned straight from the simulation parameters rather than copied.
		return (this.ScenarioSimulation.Simulation.SimulationParameters.Signals,
			this.ScenarioSimulation.Simulation.SimulationParameters.SignalLevels);
	}
	
	public ReadOnlyDictionary<ConstellationType, IReadOnlyList<Satellite>> GetVisibleSatellites()
	{
		if (this.ScenarioSimulation.Simulation == null)
		{
			throw new NullReferenceException("scenarioSimulation.Simulation was null");
		}

		return this.ScenarioSimulation.Simulation.VisibleSats;
	}

	protected override void OnOutputPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		// SimulationState, IsLiveOutput and IsActive are announced again under this output's names
		// because they depend on the simulation's state. The base call then relays the original
		// property name too.
		if (e.PropertyName == nameof(this.ScenarioSimulation.SimulationState))
		{
			// Wrap up properties relayed from data output:
			OnPropertyChanged(nameof(this.SimulationState), true);
			OnPropertyChanged(nameof(this.IsLiveOutput), true);
			OnPropertyChanged(nameof(this.IsActive), true);
		}

		base.OnOutputPropertyChanged(sender, e);
	}

	/// <summary>
	/// Each handler wraps the simulation's event arguments in the matching output arguments and
	/// re-raises them with this output as the sender. They are virtual so that subclasses can
	/// intercept them.
	/// </summary>
	protected virtual void OnScenarioSimulationBeforeProgress(object? sender, BeforeSimulationProgressEventArgs e) => this.OnOutputBeforeProgress(this, new(e));
	protected virtual void OnScenarioSimulationProgressChanged(object? sender, SimulationProgressChangedEventArgs e) => this.OnOutputProgressChanged(this, new(e));
	protected virtual void OnScenarioSimulationCompleted(object? sender, SimulationCompletedEventArgs e) => this.OnOutputCompleted(this, new(e, null));
	protected virtual void OnScenarioSimulationError(object? sender, ErrorEventArgs e) => this.OnOutputError(this, new(e));

	protected override void DisposeModel()
	{
		this.ScenarioSimulation.Completed -= this.OnScenarioSimulationCompleted;
		this.ScenarioSimulation.BeforeProgress -= this.OnScenarioSimulationBeforeProgress;
		this.ScenarioSimulation.ProgressChanged -= this.OnScenarioSimulationProgressChanged;
		this.ScenarioSimulation.PropertyChanged -= this.OnOutputPropertyChanged;
		// The handlers are detached before the simulation is disposed, and the simulation is
		// disposed before the base clean-up runs.
		this.ScenarioSimulation.Dispose();
		base.DisposeModel();
	}
}
