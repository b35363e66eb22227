namespace Melmevo.SatGen.Core;

public abstract partial class BaseOutput
{
	/// <summary>
	/// Only a running output can be paused.
	/// </summary>
	public bool CanBePaused => this.SimulationState == SimulationState.Running;

	/// <summary>
	/// Only a paused output can be resumed.
	/// </summary>
	public bool CanBeResumed => this.SimulationState == SimulationState.Paused;
}
