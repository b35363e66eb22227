namespace Melmevo.VBox.Setup
{
    using System.Collections.ObjectModel;
    using System.ComponentModel;

    /// <summary>
    /// This is used as a common interface for all Vehicle different tabs to communicate with the base interface on the Can Bus 1 and Can Bus 2 tabs.
    /// </summary>
    public interface ICanPortSettings
    {
        /// <summary>
        /// Gets the available baud rates for the specified port.
        /// </summary>
        ReadOnlyCollection<DefaultBaudRate> AvailableBaudRates { get; }

        /// <summary>
        /// Gets or sets the current baud rate for this Can Port.
        /// </summary>
        DefaultBaudRate BaudRate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether is termination enabled.
        /// </summary>
        bool IsTerminationEnabled { get; set; }

        /// <summary>
        /// Gets the port type of this bus, i.e. Can 1, Can 2, Can 3 etc.
        /// </summary>
        CanPortType PortType { get; }

        /// <summary>
        /// Gets the status register for this port.
        /// This can be used to send the current value back to the module if another setting is changed i.e. terminating the bus.
        /// </summary>
        byte Btr0 { get; }

        /// <summary>
        /// Gets the status register for this port.
        /// This can be used to send the current value back to the module if another setting is changed i.e. terminating the bus.
        /// </summary>
        byte Btr1 { get; }

        /// <summary>
        /// Gets a value indicating whether gets a value to check whether the baud rate has been changed by the user.
        /// </summary>
        bool BaudRateChanged { get; }

        /// <summary>
        /// Gets the current baud rate as a string.
        /// </summary>
        string BaudRateAsString { get; }

        /// <summary>
        /// Gets a summary of this can port, i.e. current baud rate, module type, termination etc.
        /// </summary>
        string Summary { get; }

        /// <summary>
        /// Clear the Baud Rate Changed flag.
        /// </summary>
        void ClearBaudRateChanged();

        /// <summary>
        /// Updates the Can Port settings (which are available as properties) from the settings elements.
        /// </summary>
        void UpdateFromRsfSettings();

        /// <summary>
        /// Subscribes to propert changed method in another module.
        /// </summary>
        /// <param name="eventHandler">Which event to subscribe to.</param>
        void SubscribeToPropertyChangedEvent(PropertyChangedEventHandler eventHandler);
    }
}
