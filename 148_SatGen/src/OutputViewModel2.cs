using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Windows;

using GalaSoft.MvvmLight.CommandWpf;

using Melmevo.Gnss.SatGen;
using Melmevo.SatGen.Core;
using Melmevo.Utilities;

/// <summary>
///     Backing class for the State of Output in the Queue
/// </summary>
/// <remarks>
///     This class provides the output progress and timing estimation, as well as UI specific to the simulation.
/// </remarks>
internal class OutputViewModel2 : Melmevo.SatGen.BaseViewModel
{
    /// <summary>
    /// The output
    /// </summary>
    private readonly BaseOutput output;

    /// <summary>
    /// The output file path
    /// </summary>
    private readonly string outputFilePath;

    /// <summary>
    /// The progress
    /// </summary>
    private double progress;

    /// <summary>
    /// The progress message
    /// </summary>
    private string progressMessage = Melmevo.SatGen.Properties.Resources.Queue_ProgressMessageNone;

    /// <summary>
    ///     Initializes a new instance of the <see cref="OutputViewModel2" /> class.
    /// </summary>
    /// <param name="output">
    /// The output.
    /// </param>
    public OutputViewModel2(BaseOutput output)
    {
        this.output = output;
        // Outputs that are not files leave the path null, so FileName and FilePath are null for
        // them.
        if (output is IFileOutput fileOutput)
        {
            outputFilePath = fileOutput.OutputFilePath;
        }

        // These subscriptions keep this view model reachable from the output until completion
        // detaches them or DisposeVM runs.
        output.PropertyChanged += this.OutputOnPropertyChanged;
        output.ProgressChanged += this.OutputProgressChanged;
        output.Completed += this.OnOutputComplete;
    }

    #region "Properties"

    /// <summary>
    ///     Gets the filename of the output file
    /// </summary>
    public string FileName => System.IO.Path.GetFileName(this.outputFilePath);

    /// <summary>
    ///     Gets the output file path.
    /// </summary>
    public string FilePath => this.outputFilePath;

    /// <summary>
    ///     Gets or sets the progress of the current simulation output
    /// </summary>
    public double Progress
    {
        get => this.progress;
        set
        {
            // The comparison is exact, so any change in the double raises a notification.
            if (value == this.progress)
            {
                return;
            }

            this.progress = value;

            this.OnPropertyChangedUI(nameof(Progress));
        }
    }

    /// <summary>
    ///     Gets or sets the progress message.
    /// </summary>
    public string ProgressMessage
    {
        get => this.progressMessage;
        private set
        {
            if (value == this.progressMessage)
            {
                return;
            }

            this.progressMessage = value;

            this.OnPropertyChangedUI(nameof(ProgressMessage));
        }
    }

    /// <summary>
    /// Gets the state of the Simulation.
    /// </summary>
    public SimulationState SimulationState => this.output.SimulationState;

    /// <summary>
    ///     Gets the output.
    /// </summary>
    public BaseOutput Output => this.output;

    /// <summary>
    /// Gets the tool tip for the play button.
    /// </summary>
    public string PlayButtonToolTip
    {
        get
        {
            // Pausing and Resuming count as running, so the button still offers to pause.
            switch (this.SimulationState)
            {
                case SimulationState.Pausing:
                case SimulationState.Resuming:
                case SimulationState.Transmitting:
                    return Melmevo.SatGen.Properties.Resources.Queue_PauseSimulationToolTip;
                case SimulationState.Paused:
                    return Melmevo.SatGen.Properties.Resources.Queue_ResumeSimulationToolTip;
                default:
                    return Melmevo.SatGen.Properties.Resources.Queue_PlaySimulationToolTip;
            }
        }
    }

    #endregion

    #region "Event Handling"

    /// <summary>
    /// Called when [output progress changed].
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The <see cref="OutputProgressChangedEventArgs"/> instance containing the event data.
    /// </param>
    private void OutputProgressChanged(object sender, OutputProgressChangedEventArgs e)
    {
        this.UpdateProgress(e);
    }

    /// <summary>
    ///     Updates the progress property and status message based on the value of the
    /// </summary>
    private void UpdateProgress(OutputProgressChangedEventArgs e = null)
    {
        switch (this.SimulationState)
        {
            case SimulationState.Ready:
            case SimulationState.Starting:
            case SimulationState.Resuming:
            {
                this.ProgressMessage = Melmevo.SatGen.Properties.Resources.Queue_ProgressMessageReady;
                break;
            }
            case SimulationState.Transmitting:
            {
                TimeSpan timeLeft = e?.TimeLeft ?? TimeSpan.Zero;

                string messageFormat;
                // Zero time left, including when no event data is given, selects the unknown-time
                // format.
                if (timeLeft.TotalMilliseconds == 0)
                {
                    messageFormat = Melmevo.SatGen.Properties.Resources.Queue_ProgressMessageFormatTimeLeftUnknown;
                }
                else if (timeLeft.Days > 1)
                {
                    // Days counts whole days, so the day format starts at two days. For example, 1
                    // day 20 hours gives Days = 1 and uses the plain format.
                    messageFormat = Melmevo.SatGen.Properties.Resources.Queue_ProgressMessageFormatWithDays;
                }
                else
                {
                    messageFormat = Melmevo.SatGen.Properties.Resources.Queue_ProgressMessageFormat;
                }

                double progress = e?.Progress ?? 0;
                // The event reports a fraction and the property holds a percentage, so 0.42
                // becomes 42. The format receives the raw fraction, the time left and the day
                // count as arguments 0, 1 and 2.
                this.Progress = 100 * progress;
                this.ProgressMessage = string.Format(
                    messageFormat,
                    progress,
                    timeLeft,
                    timeLeft.Days);
                break;
            }
            case SimulationState.Pausing:
            {
                this.ProgressMessage = Melmevo.SatGen.Properties.Resources.Queue_ProgressMessagePausing;
                break;
            }
            case SimulationState.Paused:
            {
                // Don't want to show 100% when it hasn't actived fully complete
                this.Progress = Math.Min(this.Progress, 99);
                this.ProgressMessage = Melmevo.SatGen.Properties.Resources.Queue_ProgressMessagePaused;
                break;
            }
            case SimulationState.Cancelling:
            {
                this.ProgressMessage = Melmevo.SatGen.Properties.Resources.Queue_ProgressMessageCancelling;
                break;
            }
            case SimulationState.Cancelled:
            {
                // Don't want to show 100% when it hasn't actived fully complete
                this.Progress = 99;
                this.ProgressMessage = Melmevo.SatGen.Properties.Resources.Queue_ProgressMessageCancelled;
                break;
            }
            case SimulationState.Finished:
            {
                this.Progress = 100;
                this.ProgressMessage = Melmevo.SatGen.Properties.Resources.Queue_ProgressMessageFinished;
                break;
            }
            case SimulationState.Failed:
            {
                // Failed also fills the bar, and only the message tells it apart from Finished.
                this.Progress = 100;
                this.ProgressMessage = Melmevo.SatGen.Properties.Resources.Queue_ProgressMessageError;
                break;
            }
            case SimulationState.Restarting:
            {
                this.ProgressMessage = Melmevo.SatGen.Properties.Resources.Queue_ProgressMessageRestarting;
                break;
            }
            default:
            {
                this.ProgressMessage = Melmevo.SatGen.Properties.Resources.Queue_ProgressMessageError;
                break;
            }
        }
    }

    /// <summary>
    /// Outputs the property changed.
    /// </summary>
    /// <param name="s">
    /// The s.
    /// </param>
    /// <param name="e">
    /// The <see cref="PropertyChangedEventArgs"/> instance containing the event data.
    /// </param>
    private void OutputOnPropertyChanged(object s, PropertyChangedEventArgs e)
    {
        // Other property changes on the output are ignored. Only a state change refreshes the
        // state, the tooltip and the progress.
        if (e.PropertyName == nameof(this.output.SimulationState))
        {
            this.OnPropertyChangedUI(nameof(SimulationState));
            this.OnPropertyChangedUI(nameof(PlayButtonToolTip));
            // Called without event data, so entering Transmitting shows zero progress and the
            // unknown time-left message until the next ProgressChanged event.
            this.UpdateProgress();
        }
    }

    /// <summary>
    /// Called when [output complete].
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The <see cref="OutputCompletedEventArgs"/> instance containing the event data.
    /// </param>
    private void OnOutputComplete(object sender, OutputCompletedEventArgs e)
    {
        this.OnPropertyChangedUI(nameof(SimulationState));

        // Note: Also, there's nothing else we need to care about when it's finished
        // Unsubscribes the event handlers to prevent memory leaks
        if (this.SimulationState >= SimulationState.Cancelling)
        {
            // This relies on the declared order of SimulationState: only states at or after
            // Cancelling detach the handlers. Earlier states stay subscribed, so later progress
            // keeps arriving.
            this.output.PropertyChanged -= this.OutputOnPropertyChanged;
            this.output.ProgressChanged -= this.OutputProgressChanged;
            this.output.Completed -= this.OnOutputComplete;
        }
    }

    #endregion

    #region "Overrides"

    /// <summary>
    ///     When overridden in a derived class, raises the on property changed ui event for all properties that should
    ///     be notified on.
    /// </summary>
    protected override void RaiseAllOnPropertyChangedUI()
    {
        base.RaiseAllOnPropertyChangedUI();
        // These are held in fields rather than derived, so they are raised explicitly when all
        // properties are refreshed.
        this.OnPropertyChangedUI(nameof(Progress));
        this.OnPropertyChangedUI(nameof(ProgressMessage));
    }

    /// <summary>
    ///     Performs tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    protected override void DisposeVM()
    {
        // Unsubscribes the event handlers to prevent memory leaks
        this.output.PropertyChanged -= this.OutputOnPropertyChanged;
        this.output.ProgressChanged -= this.OutputProgressChanged;
        this.output.Completed -= this.OnOutputComplete;

        base.DisposeVM();
    }

    #endregion
}
