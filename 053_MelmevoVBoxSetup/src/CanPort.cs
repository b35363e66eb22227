/*
 * Models a CAN port whose BTR timing lives in the base class, adding an output update rate and a
 * command that opens a custom bit-timing editor. The command is enabled only while the baud rate
 * is Custom. Running it builds an editor view model from the current timing, chip and clock, and
 * publishes it through CustomBaudRateViewModel. When the editor closes, its callback copies back
 * any returned timing, refreshes the summary and clears the view model, so a non-null view model
 * marks an open editor.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Input;

using Melmevo.Core.Win;
using Melmevo.Core;

namespace Melmevo.VBox.Setup
{
    public class CanPort : CanPortBase
    {
        private SetCanBaudRateViewModel customBaudRateViewModel;

        private LogRate updateRateHz;

        private ICommand setCustomBaudRate;

        public CanPort(
            CanPortType portType,
            CanChipType canChip,
            double clockRateMhz,
            NumberOfSamples numberOfSamples,
            byte btr0,
            byte btr1,
            bool isTerminated,
            ReadOnlyCollection<LogRate> availableUpdateRates,
            LogRate updateRateHz)
            : base(portType, canChip, clockRateMhz, numberOfSamples, btr0, btr1, isTerminated)
        {
            // Wraps the given collection rather than copying it; a null argument throws
            // ArgumentNullException here.
            AvailableUpdateRates = new ReadOnlyCollection<LogRate>(availableUpdateRates);
            this.updateRateHz = updateRateHz;
        }

        /// <summary>
        /// Gets the available baud rates.
        /// </summary>
        public override ReadOnlyCollection<DefaultBaudRate> AvailableBaudRates
        {
            get
            {
                // Builds a new list on every read, so each get returns a distinct instance. Custom
                // is the only entry that enables SetCustomBaudRate.
                return new ReadOnlyCollection<DefaultBaudRate>(new List<DefaultBaudRate>
                {
                    DefaultBaudRate.Kbps1M,
                    DefaultBaudRate.Kbps500,
                    DefaultBaudRate.Kbps250,
                    DefaultBaudRate.Kbps125,
                    DefaultBaudRate.Custom
                });
            }
        }

        /// <summary>
        /// Gets the available update rates.
        /// </summary>
        public ReadOnlyCollection<LogRate> AvailableUpdateRates { get; private set; }

        /// <summary>
        /// Gets or sets the custom baud rate view model.
        /// </summary>
        /// <value>
        /// The custom baud rate view model.
        /// </value>
        public SetCanBaudRateViewModel CustomBaudRateViewModel
        {
            get
            {
                return customBaudRateViewModel;
            }

            set
            {
                customBaudRateViewModel = value;
                RaisePropertyChanged("CustomBaudRateViewModel");
            }
        }

        /// <summary>
        /// Gets the set custom baud rate.
        /// </summary>
        /// <value>
        /// The set custom baud rate.
        /// </value>
        public ICommand SetCustomBaudRate
        {
            get
            {
                // Created on first read and then cached, so every binding gets the same command
                // object.
                return setCustomBaudRate ?? (setCustomBaudRate = new Melmevo.Core.Win.MelmevoCommand(ExecuteSetCustomBaudRate, CanExecuteSetCustomBaudRate));
            }
        }

        /// <summary>
        /// Gets or sets the update rate hz.
        /// </summary>
        /// <value>
        /// The update rate hz.
        /// </value>
        public LogRate UpdateRateHz
        {
            get
            {
                return updateRateHz;
            }

            set
            {
                // The equality guard keeps a repeated value from raising UpdateRateHz and Summary
                // notifications again.
                if (value != updateRateHz)
                {
                    updateRateHz = value;
                    RaisePropertyChanged("UpdateRateHz");
                    RaisePropertyChanged("Summary");
                }
            }
        }

        /// <summary>
        /// Gets a summary of the CAN port.
        /// </summary>
        public override string Summary
        {
            get
            {
                // Gives the port type, the baud rate text, the update rate followed by the
                // lower-cased output word, and then the termination text.
                return PortType.LocalisedString() + " : " +
                    this.BaudRateAsString + ", " +
                    UpdateRateHz.LocalisedString() + " " +
                    Setup.Properties.BaseModulesResources.Output.ToLower() + ", " +
                    IsTerminatedString;
            }
        }

        private bool CanExecuteSetCustomBaudRate(object param)
        {
            return this.BaudRate == DefaultBaudRate.Custom;
        }

        private void CustomBaudRateViewModel_OnClose(object sender, OnCloseEventArgs e)
        {
            // A null timing means there is nothing to apply, so the BTR bytes stay as they were,
            // but the view model is still cleared below.
            if (e.BitTimingSetting != null)
            {
                this.BitTimingSetting = e.BitTimingSetting;
                RaisePropertyChanged("Summary");
            }

            CustomBaudRateViewModel = null;
        }

        private void ExecuteSetCustomBaudRate(object param)
        {
            // The 50.0 and 1000.0 arguments go to the editor together with the current timing. The
            // close handler is this port's own method, so the editor's close calls back into this
            // instance.
            this.CustomBaudRateViewModel = new SetCanBaudRateViewModel(this.BitTimingSetting, CanChip, ClockRateMHz, this.CustomBaudRateViewModel_OnClose, 50.0, 1000.0);
        }
    }
}
