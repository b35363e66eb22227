using Melmevo.SatGen.Core;
using Melmevo.Utilities;
using System;
using Application = System.Windows.Application;

/// <summary>
/// Abstract base class for <see cref="ContextItemViewModel"/> that includes progress reporting.
/// </summary>
abstract partial class ProgressContextViewModel : ContextItemViewModel
{
    /// <summary>
    /// Holds the progress percentage value.
    /// </summary>
    double progressPercentage;

    /// <summary>
    /// Reset to zero when the output progress returns to the start.
    /// </summary>
    protected int progressStarted;

    /// <summary>
    /// Initializes a new instance of the <see cref="ProgressContextViewModel"/> class.
    /// </summary>
    /// <param name="simulation">The model.</param>
    /// <param name="simulationContext">The output view model.</param>
    protected ProgressContextViewModel(SimulationModel simulation, OutputViewModel simulationContext) : base(simulation, simulationContext)
    {
        // Add for progress Report updates
        simulationContext.OutputPropertyChanged += OnContextPropertyRaised;
        // Both handlers are removed in DisposeVM.
        simulationContext.OutputProgressChanged += OnOutputProgressChanged;
    }

    /// <summary>
    /// Progress views show output details in the header.
    /// </summary>
    public override bool IsHeaderShowingOutput => true;

    /// <summary>
    /// Gets a value indicating whether this view model is a 'context'.
    /// </summary>
    /// <value><c>true</c> if this is a context; otherwise, <c>false</c>.</value>
    public override bool IsContextual => true;

    /// <summary>
    /// Gets a value indicating whether this ViewModel is enabled.
    /// </summary>
    /// <value><c>true</c> if this ViewModel is enabled; otherwise, <c>false</c>.</value>
    public override bool IsEnabled => true;

    /// <summary>
    /// Gets or sets the progress percentage.
    /// </summary>
    /// <value>The progress percentage.</value>
    public double ProgressPercentage
    {
        get => this.progressPercentage;
        protected set
        {
            // Exact comparison; repeated values raise no notification.
            if (value == this.progressPercentage)
            {
                return;
            }

            this.progressPercentage = value;
            OnPropertyChangedUI(nameof(ProgressPercentage), InvokeMode.IfRequired);
        }
    }

    /// <summary>
    /// Gets a command to stop the simulation.
    /// </summary>
    /// <value>The stop realtime simulation command.</value>
    public System.Windows.Input.ICommand StopRealTimeSimulationCommand => simulationContext.StopSimulationCommand;

    /// <summary>
    /// Handles property changes raised by the output view model.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
    protected virtual void OnContextPropertyRaised(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Re-raises every output property under the same name, so bindings here can use the output
        // view model's property names.
        OnPropertyChangedUI(e.PropertyName, InvokeMode.IfRequired);
        if (e.PropertyName == "ProgressReportText")
        {
            OnPropertyChangedUI("ProgressReportText", InvokeMode.IfRequired);
        }
    }

    /// <summary>
    /// Updates the header with the time and the elapsed progress.
    /// </summary>
    /// <param name="time">The time.</param>
    /// <param name="progress">The progress.</param>
    protected void SetHeader(DateTime time, TimeSpan progress) =>
        SetHeader(time, $" - {progress}");

    /// <summary>
    /// Example: a progress TimeSpan of 90 s gives the suffix " - 00:01:30".
    /// </summary>
    protected void SetHeader(DateTime time, string progress)
    {
        // Runs synchronously on the UI thread and blocks the caller until Header is set;
        // Application.Current must exist.
        Application.Current.Dispatcher.Invoke(() =>
        Header = $"{time.ToShortDateString()} {time.ToLongTimeString()}{progress}");
    }

    /// <summary>
    /// Handles the output progress updates.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="OutputProgressChangedEventArgs"/> instance containing the event data.</param>
    protected virtual void OnOutputProgressChanged(object sender, OutputProgressChangedEventArgs e)
    {
        // Progress is a fraction: 0.25 becomes 25.0.
        ProgressPercentage = 100.0 * e.Progress;
        // Zero or negative progress means output has returned to the start, so the start marker is
        // reset.
        if (e.Progress <= 0)
        {
            this.progressStarted = 0;
        }
    }

    /// <summary>
    /// Disposes this viewmodel.
    /// </summary>
    protected override void DisposeVM()
    {
        // Remove events subscriptions
        simulationContext.OutputPropertyChanged -= OnContextPropertyRaised;
        // Removed before base disposal, while simulationContext is still referenced.
        simulationContext.OutputProgressChanged -= OnOutputProgressChanged;
        base.DisposeVM();
    }
}
