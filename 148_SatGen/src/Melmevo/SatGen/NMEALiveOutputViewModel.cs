namespace Melmevo.SatGen
{
    using System;
    using System.ComponentModel;
    using System.Windows.Input;

    using Melmevo.Geodetics;
    using Melmevo.SatGen.Core;
    using Melmevo.Utilities;
    using Melmevo.WPF.Utilities;

    /// <summary>
    /// A class that represents a unique VM for the NMEALiveOutputByTypePage.xaml file.
    /// </summary>
    internal class NMEALiveOutputViewModel : ProgressContextViewModel
    {
        /// <summary>
        /// Contains a reference to the backing physical output management class.
        /// </summary>
        protected readonly NMEASerialOutput NmeaOutput;

        /// <summary>
        /// Contains a reference to the TogglePauseCommand.
        /// </summary>
        private readonly ICommand togglePauseCommand;

        /// <summary>
        /// Contains a reference to the ResetCommand.
        /// </summary>
        private readonly ICommand resetCommand;

        /// <summary>
        /// Initialises a new instance of the <see cref="NMEALiveOutputViewModel"/> class.
        /// </summary>
        /// <param name="model">Instance of simulation model.</param>
        /// <param name="mainViewModel">Main window viewmodel.</param>
        /// <exception cref="ArgumentNullException">If the active output was not what was expected.</exception>
        public NMEALiveOutputViewModel(SimulationModel model, OutputViewModel mainViewModel)
            : base(model, mainViewModel)
        {
            // The page is built only for a serial NMEA output. Any other active output, or none,
            // throws here, so every member below can use NmeaOutput without a null check.
            if (mainViewModel.ActiveOutput is not NMEASerialOutput output)
            {
                throw new ArgumentNullException(nameof(output), "Output was not NMEA.");
            }

            this.NmeaOutput = output;

            // The commands wrap the private overloads that take an object parameter, so the public
            // TogglePause stays callable without a command parameter.
            this.togglePauseCommand = new RelayCommand(this.TogglePause);
            this.resetCommand = new RelayCommand(this.Reset);
        }

        /// <summary>
        /// Gets a value indicating whether this output is running.
        /// </summary>
        public bool Running => this.NmeaOutput.Running;

        /// <summary>
        /// Gets a value indicating if output is editable
        /// </summary>
        public bool CanEdit => this.NmeaOutput.Running == false;

        /// <summary>
        /// Gets the available output sample rates from which the user can select one.
        /// </summary>
        public OutputSampleRates[] AvailableOutputRates => this.NmeaOutput.OutputParameters.AvailableOutputRates;

        /// <summary>
        /// Gets or sets the selected output sample rate.
        /// </summary>
        public OutputSampleRates OutputRate
        {
            get => this.NmeaOutput.OutputParameters.OutputRate;
            set
            {
                // Setters write straight into the output's parameters and keep no copy here, so
                // the bound value is always the one the output uses.
                this.NmeaOutput.OutputParameters.OutputRate = value;
                this.OnPropertyChangedUI(nameof(this.OutputRate));
                this.OnPropertyChangedUI(nameof(this.CustomOutputRate));
            }
        }

        /// <summary>
        /// Gets the custom output rate string.
        /// </summary>
        public string CustomOutputRate => this.OutputRate == OutputSampleRates.Custom ? $"{this.NmeaOutput.OutputParameters.OutputRateHz} Hz" : null;

        /// <summary>
        /// Gets the available output speeds from which the user can select one.
        /// </summary>
        public double[] AvailableOutputSpeeds => this.NmeaOutput.OutputParameters.AvailableOutputSpeeds;

        /// <summary>
        /// Gets or sets the selected output speed.
        /// </summary>
        public double OutputSpeed
        {
            get => this.NmeaOutput.OutputParameters.OutputSpeed;
            set
            {
                this.NmeaOutput.OutputParameters.OutputSpeed = value;
                this.OnPropertyChangedUI(nameof(this.OutputSpeed));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the outputs within the scenario should repeat.
        /// </summary>
        public bool Repeat
        {
            get => this.NmeaOutput.OutputParameters.Repeat;
            set
            {
                this.NmeaOutput.OutputParameters.Repeat = value;
                this.OnPropertyChangedUI(nameof(this.Repeat));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if VTG is output in NMEA strings
        /// </summary>
        public bool OutputVTGInNMEA
        {
            get => this.NmeaOutput.OutputParameters.OutputVTGInNMEA;
            set
            {
                this.NmeaOutput.OutputParameters.OutputVTGInNMEA = value;
                this.OnPropertyChangedUI(nameof(this.OutputVTGInNMEA));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if RMC is output in NMEA strings
        /// </summary>
        public bool OutputRMCInNMEA
        {
            get => this.NmeaOutput.OutputParameters.OutputRMCInNMEA;
            set
            {
                this.NmeaOutput.OutputParameters.OutputRMCInNMEA = value;
                this.OnPropertyChangedUI(nameof(this.OutputRMCInNMEA));
            }
        }

        /// <summary>
        /// Gets the most recent NMEA string that we sent out
        /// </summary>
        public string PreviousOutput => this.NmeaOutput.PreviousOutput;

        /// <summary>
        /// Gets a relay command that toggles the live output's pause state.
        /// </summary>
        public ICommand TogglePauseCommand => this.togglePauseCommand;

        /// <summary>
        /// Gets a relay command that resets the live output.
        /// </summary>
        public ICommand ResetCommand => this.resetCommand;

        /// <summary>
        /// Toggles the pause state of this live output.
        /// </summary>
        public void TogglePause()
        {
            // Running alone picks the direction: a running output is paused and any other state is
            // resumed.
            if (this.Running)
            {
                this.NmeaOutput.Pause();
            }
            else
            {
                this.NmeaOutput.Resume();
            }
        }

        /// <inheritdoc/>
        protected override void OnContextPropertyRaised(object sender, PropertyChangedEventArgs e)
        {
            base.OnContextPropertyRaised(sender, e);
            // Running and CanEdit are both computed from NmeaOutput and have no backing field.
            // They refresh only when the context reports the output's Running change, and CanEdit
            // must be raised with it because it is the negation.
            if (e.PropertyName == nameof(this.NmeaOutput.Running))
            {
                this.OnPropertyChangedUI(nameof(this.Running));
                this.OnPropertyChangedUI(nameof(this.CanEdit));
            }
        }

        /// <inheritdoc/>
        protected override void OnOutputProgressChanged(object sender, OutputProgressChangedEventArgs e)
        {
            base.OnOutputProgressChanged(sender, e);

            // NmeaOutput is assigned only after the base constructor has run. A progress event
            // arriving before that leaves the header unchanged.
            if (this.NmeaOutput == null)
            {
                return;
            }

            var leapSeconds = LeapSeconds.Default;
            // Elapsed time is truncated to whole seconds, so the header never shows fractions. For
            // example, 12.8 s is shown as 00:00:12. Simulated time is converted to UTC with the
            // default leap seconds.
            this.SetHeader(e.SimulatedTime.UtcTime(leapSeconds), TimeSpan.FromSeconds((int)e.ElapsedTime.TotalSeconds));
        }

        /// <inheritdoc/>
        protected override void DisposeVM()
        {
            base.DisposeVM();
        }

        /// <summary>
        /// Toggles the pause state of this live output.
        /// </summary>
        /// <param name="param">The command parameter.</param>
        private void TogglePause(object param)
        {
            this.TogglePause();
        }

        /// <summary>
        /// Resets this live output.
        /// </summary>
        /// <param name="param">The command parameter.</param>
        private void Reset(object param)
        {
            // Reset goes entirely through the output. Editable state follows from the Running
            // notification handled in OnContextPropertyRaised.
            this.NmeaOutput.Reset();
        }
    }
}
