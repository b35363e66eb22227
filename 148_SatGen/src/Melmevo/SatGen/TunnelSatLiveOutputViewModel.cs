namespace Melmevo.SatGen
{
    using System;

    using Melmevo.SatGen.Core;

    /// <summary>
    /// A class that represents a unique VM for the TunnelSatLiveOutputByTypePage.xaml file.
    /// </summary>
    internal class TunnelSatLiveOutputViewModel : ProgressContextViewModel
    {
        /// <summary>
        /// Contains a reference to the backing physical output management class.
        /// </summary>
        protected readonly TunnelSatOutput tunnelSatOutput;

        /// <summary>
        /// Initialises a new instance of the <see cref="TunnelSatLiveOutputViewModel"/> class.
        /// </summary>
        /// <param name="model">Instance of simulation model.</param>
        /// <param name="mainViewModel">Main window viewmodel.</param>
        /// <exception cref="ArgumentNullException">If the active output was not what was expected.</exception>
        public TunnelSatLiveOutputViewModel(SimulationModel model, OutputViewModel mainViewModel)
            : base(model, mainViewModel)
        {
            // As with the NMEA page, any active output that is not a TunnelSat, or none, throws
            // before any member is used.
            if (mainViewModel.ActiveOutput is not TunnelSatOutput output)
            {
                throw new ArgumentNullException(nameof(output), "Output was not a TunnelSat.");
            }

            this.tunnelSatOutput = output;
            // The header starts at the output's simulation time with zero elapsed, so the page
            // shows a value before the first progress event.
            this.SetHeader(this.tunnelSatOutput.SimulationTime, TimeSpan.Zero);
        }

        /// <summary>
        /// Gets the IP address of the receiver we're sending data to.
        /// </summary>
        public string IPAddress => this.tunnelSatOutput.IPAddress;

        /// <summary>
        /// Gets the port number that we're using for communication.
        /// </summary>
        public int Port => this.tunnelSatOutput.Port;

        /// <inheritdoc/>
        protected override void OnOutputProgressChanged(object sender, OutputProgressChangedEventArgs e)
        {
            base.OnOutputProgressChanged(sender, e);

            int seconds = this.tunnelSatOutput.GetSimulationProgressWholeSeconds(e.SimulatedTimeFromStart);
            // The header is redrawn only when the whole-second count exceeds progressStarted.
            // Events at or below it leave the previous header in place.
            if (seconds > this.progressStarted)
            {
                var utc = e.SimulatedTime.UtcTime(LeapSecondsHelper.GetLeapSeconds());
                var elapsedTime = TimeSpan.FromSeconds(seconds);
                this.SetHeader(utc, elapsedTime);
            }
        }
    }
}
