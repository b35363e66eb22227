using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows;

using Melmevo.Core;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.VBox.Setup
{
    public class CanFdPort : CanPortBase
    {
        #region Private Variables
        private string busName;
        private DefaultBaudRate baudRate;
        private DefaultBaudRate dataRate;
        /// <summary>
        /// isEnabled here means CAN FD mode, not whether the port is enabled; IsCanFdEnabled
        /// exposes it.
        /// </summary>
        private bool isBusLoggingEnabled;
        private bool isEnabled;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="CanFdPort"/> class.
        /// </summary>
        /// <param name="portType">Type of the port.</param>
        /// <param name="name">The name.</param>
        /// <param name="enabled">if set to <c>true</c> [enabled].</param>
        /// <param name="isLogging">if set to <c>true</c> [is logging].</param>
        /// <param name="isTerminated">if set to <c>true</c> [is terminated].</param>
        /// <param name="baudrate">The baudrate.</param>
        /// <param name="datarate">The datarate.</param>
        public CanFdPort(CanPortType portType, string name, bool enabled, bool isLogging, bool isTerminated, DefaultBaudRate baudrate, DefaultBaudRate datarate)
            : base(portType, isTerminated)
        {
            busName = name;
            isEnabled = enabled;
            isBusLoggingEnabled = isLogging;
            baudRate = baudrate;
            dataRate = datarate;
        }

        /// <summary>
        /// Gets the available data rates.
        /// </summary>
        public virtual ReadOnlyCollection<DefaultBaudRate> AvailableDataRates
        {
            get
            {
                // When FD is off, the data rate choices fall back to the nominal baud rates,
                // because DataRate then mirrors BaudRate.
                return isEnabled ? new ReadOnlyCollection<DefaultBaudRate>(new List<DefaultBaudRate>
                {
                    DefaultBaudRate.Kbps2M,
                    DefaultBaudRate.Kbps4M,
                    DefaultBaudRate.Kbps5M
                })
                : AvailableBaudRates;
            }
        }

        /// <summary>
        /// Gets or sets the name of the bus.
        /// </summary>
        /// <value>
        /// The name of the bus.
        /// </value>
        public string BusName
        {
            get
            {
                return busName;
            }

            set
            {
                if (value != busName)
                {
                    busName = value;
                    RaisePropertyChanged("BusName");
                    RaisePropertyChanged("Summary");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the baud rate.
        /// </summary>
        /// <value>
        /// The baud rate.
        /// </value>
        public override DefaultBaudRate BaudRate
        {
            get
            {
                return baudRate;
            }

            set
            {
                baudRate = value;
                RaisePropertyChanged("BaudRate");
                // DataRate only mirrors BaudRate while FD is off, so a change to BaudRate alters
                // DataRate only in that case.
                if (!IsCanFdEnabled)
                {
                    RaisePropertyChanged("DataRate");
                }
                RaisePropertyChanged("Summary");
            }
        }

        /// <summary>
        /// Gets or sets the data rate.
        /// </summary>
        /// <value>
        /// The data rate.
        /// </value>
        public DefaultBaudRate DataRate
        {
            get
            {
                // With FD off, the stored dataRate is hidden but kept, and it is returned again
                // once FD is turned on.
                return isEnabled ? dataRate : BaudRate;
            }

            set
            {
                // The comparison is against the stored field, not the getter, so while FD is off a
                // write can change the hidden value.
                if (value != dataRate)
                {
                    dataRate = value;
                    RaisePropertyChanged("DataRate");
                    RaisePropertyChanged("Summary");
                }
            }
        }

        /// <summary>
        /// If true then bus logging is enabled.
        /// </summary>
        public bool IsBusLoggingEnabled
        {
            get
            {
                return isBusLoggingEnabled;
            }

            set
            {
                if (value != isBusLoggingEnabled)
                {
                    isBusLoggingEnabled = value;
                    RaisePropertyChanged("IsBusLoggingEnabled");
                    RaisePropertyChanged("Summary");
                }
            }
        }

        /// <summary>
        /// Gets or sets if the CAN FD mode is enabled or not.
        /// </summary>
        public bool IsCanFdEnabled
        {
            get
            {
                return isEnabled;
            }

            set
            {
                if (value != isEnabled)
                {
                    // isEnabled must be set before AvailableDataRates is read below, so that the
                    // FD list (2M, 4M, 5M) is returned.
                    isEnabled = value;
                    RaisePropertyChanged("IsCanFdEnabled");
                    RaisePropertyChanged("AvailableDataRates");

                    // Example: enabling FD with a stored data rate of 500 kbps replaces it with
                    // 2M, the first entry in the list.
                    if (isEnabled && !AvailableDataRates.Contains(dataRate))
                    {
                        DataRate = AvailableDataRates[0];
                    }

                    // Raised even when the value is not coerced, because the getter switches from
                    // BaudRate to dataRate.
                    RaisePropertyChanged("DataRate");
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
                // Example: "CAN 1 : 500 kbit/s, CAN FD enabled, 2 Mbit/s data, terminated". The
                // bus name is inserted only when it differs from the port type text.
                return string.Concat(
                    PortType.LocalisedString(),
                    " : ",
                    BusNameSummary,
                    BaudRateAsString,
                    ", ",
                    IsCanFdEnabledSummary,
                    ", ",
                    DataRateSummary,
                    ", ",
                    IsTerminatedString);
            }
        }

        private string BusNameSummary
        {
            get
            {
                // The trailing comma and space are included here, so an empty result leaves no
                // extra separator.
                return (!string.Equals(BusName, PortType.LocalisedString()) ? string.Concat(BusName, ", ") : "");
            }
        }
        
        private string DataRateSummary
        {
            get
            {                
                return string.Concat(DataRate.LocalisedString(), " ", BaseModulesResources.Data);
            }
        }

        private string IsCanFdEnabledSummary
        {
            get
            {
                return string.Concat("CAN FD ", (IsCanFdEnabled ? BaseModulesResources.Enabled : BaseModulesResources.Disabled).ToLowerInvariant());
            }
        }

        /// <summary>
        /// Updates from RSF settings.
        /// </summary>
        public override void UpdateFromRsfSettings()
        {
            base.UpdateFromRsfSettings();
            MessageBox.Show("TO DO - Update CANFD settings from RSF file");
        }
    }
}
