/*
 * Holds the editable state of one CAN hub port: its mode, baud rate and termination, plus the mode
 * and baud-rate choices offered for it. Changing Mode cascades into the other two settings and
 * raises notifications for the choice lists and for Summary, a localised text built from all three
 * values. UpdateFromRsfSettings applies stored settings in an order that lets the stored values
 * win over that cascade.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Melmevo.Core;
using Melmevo.Utilities;
using Melmevo.VBox.Setup.Eeprom;

namespace Melmevo.VBox.Setup
{
    public class CanHubPort : BasePropertyChanged
    {
        //Membervariables
        private CanBusSettings_t.CanHubPortSettings_t.CanHubPortMode mode;
        private DefaultBaudRate baudRate;
        private bool isTerminationEnabled;

        /// <summary>
        /// Reads false only while the Mode setter is rewriting the dependent settings, and true at
        /// all other times.
        /// </summary>
        public bool CheckRobotSettings { get; private set; } = true;

        //Constructors
        internal CanHubPort(CanPortType portType, CanBusSettings_t.CanHubPortSettings_t.CanHubPortMode mode,
            bool isTerminated, DefaultBaudRate baudRate)
        {
            //Assign variables
            PortType = portType;
            // Ports Can1 and Can2 offer InOnly and Disabled; every other port type offers Bypassed
            // and Disabled.
            AvailableModes = new ReadOnlyCollection<CanBusSettings_t.CanHubPortSettings_t.CanHubPortMode>(
                new List<CanBusSettings_t.CanHubPortSettings_t.CanHubPortMode>
                {
                    portType == CanPortType.Can1 || portType == CanPortType.Can2 ? CanBusSettings_t.CanHubPortSettings_t.CanHubPortMode.InOnly : CanBusSettings_t.CanHubPortSettings_t.CanHubPortMode.Bypassed,
                    CanBusSettings_t.CanHubPortSettings_t.CanHubPortMode.Disabled
                });
            // Fields are assigned directly, so construction raises no notifications and skips the
            // Mode setter's resets of termination and baud rate.
            isTerminationEnabled = isTerminated;
            this.baudRate = baudRate;
            this.mode = mode;
        }

        /// <summary>
        /// A new list is built on each read; InOnly allows only 500, and every other mode allows
        /// 1000, 500, 250 and 125.
        /// </summary>
        public ReadOnlyCollection<DefaultBaudRate> AvailableBaudRates => Mode == CanBusSettings_t.CanHubPortSettings_t.CanHubPortMode.InOnly ? new ReadOnlyCollection<DefaultBaudRate>(new List<DefaultBaudRate> { DefaultBaudRate.Baud500 }) : new ReadOnlyCollection<DefaultBaudRate>(new List<DefaultBaudRate> { DefaultBaudRate.Baud1000, DefaultBaudRate.Baud500, DefaultBaudRate.Baud250, DefaultBaudRate.Baud125 });
        public ReadOnlyCollection<CanBusSettings_t.CanHubPortSettings_t.CanHubPortMode> AvailableModes { get; protected internal set; }
        public DefaultBaudRate BaudRate
        {
            get => baudRate;
            set
            {
                // Assigning the current value raises nothing; a real change also refreshes Summary
                // because Summary includes the baud rate.
                if (value != BaudRate)
                {
                    baudRate = value;
                    RaisePropertyChanged(nameof(BaudRate));
                    RaisePropertyChanged(nameof(Summary));
                }
            }
        }
        public bool IsTerminationEnabled
        {
            get => isTerminationEnabled;
            set
            {
                if (value != IsTerminationEnabled)
                {
                    isTerminationEnabled = value;
                    RaisePropertyChanged(nameof(IsTerminationEnabled));
                    RaisePropertyChanged(nameof(Summary));
                }
            }
        }
        public CanBusSettings_t.CanHubPortSettings_t.CanHubPortMode Mode
        {
            get => mode;
            set
            {
                if (value != mode)
                {
                    //Set mode
                    mode = value;
                    //Raise propertychanged change
                    RaisePropertyChanged(nameof(Mode));
                    CheckRobotSettings = false;
                    //Update drop down lists
                    RaisePropertyChanged(nameof(AvailableBaudRates));
                    // Termination is switched on for InOnly and off for any other mode, and the
                    // rate goes back to 500, which both lists contain; e.g. changing Disabled to
                    // InOnly leaves termination on at 500.
                    IsTerminationEnabled = mode == CanBusSettings_t.CanHubPortSettings_t.CanHubPortMode.InOnly;
                    BaudRate = DefaultBaudRate.Baud500;
                    RaisePropertyChanged(nameof(Summary));
                    CheckRobotSettings = true;
                }
            }
        }

        internal void UpdateFromRsfSettings(CanBusSettings_t.CanHubPortSettings_t settings, DefaultBaudRate baudRate)
        {
            // Mode must come first because its setter overwrites termination and baud rate, which
            // the next two lines then restore from the stored values; if the stored mode equals
            // the current one, no cascade happens.
            Mode = settings.Mode;
            IsTerminationEnabled = settings.TerminationEnabled;
            BaudRate = baudRate;
        }

        public CanPortType PortType { get; private set; }
        /// <summary>
        /// A null Enabled or Disabled resource string is shown as empty text.
        /// </summary>
        public virtual string Summary => $"{Properties.BaseModulesResources.Mode} : {Mode.LocalisedString()}{Environment.NewLine}{Properties.BaseModulesResources.BaudRate} : {BaudRate.LocalisedString()}{Environment.NewLine}{Properties.BaseModulesResources.Termination} : {(!IsTerminationEnabled ? Properties.BaseModulesResources.Disabled ?? "" : Properties.BaseModulesResources.Enabled ?? "")}";
    }
}
