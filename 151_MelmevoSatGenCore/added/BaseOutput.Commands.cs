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

public abstract partial class BaseOutput
{
	private System.Windows.Input.ICommand startCommand;
	private System.Windows.Input.ICommand pauseCommand;
	private System.Windows.Input.ICommand stopCommand;

	/// <summary>Starts the output; it can while the output is not active.</summary>
	public System.Windows.Input.ICommand StartCommand
		=> this.startCommand ??= new GalaSoft.MvvmLight.Command.RelayCommand(this.Start, () => !this.IsActive);

	/// <summary>Pauses the output; it can while it runs.</summary>
	public System.Windows.Input.ICommand PauseCommand
		=> this.pauseCommand ??= new GalaSoft.MvvmLight.Command.RelayCommand(this.Pause, () => this.CanBePaused);

	/// <summary>Stops the output; it can while it runs or is paused.</summary>
	public System.Windows.Input.ICommand StopCommand
		=> this.stopCommand ??= new GalaSoft.MvvmLight.Command.RelayCommand(this.Stop, () => this.CanBeStopped);
}
