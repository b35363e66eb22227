using System;
using System.Runtime.InteropServices;

namespace Melmevo.SetupApi
{
    /// <summary>
    /// Interface definition for the VBox setup interface.
    /// </summary>
    [ComVisible(true)]
    public interface IVBoxSetupApi
    {
        /// <summary>
        /// Connect to the tester device.
        /// </summary>
        bool Connect(string portName, out Int32 serialNumber);

        /// <summary>
        /// Disconnect from the tester device.
        /// </summary>
        bool Disconnect();

        /// <summary>
        /// Get a list of connected modules.
        /// </summary>
        bool GetConnectedModules(out Int32[] moduleSerialNumbers);

        /// <summary>
        /// Enable the sampling event and return the onNewSample method.
        /// </summary>
        bool BeginParse(Action<object, ISampleEventArgs> onNewSample, out string[] channels, out Int32[] serialnumbers);

        /// <summary>
        /// COM version of the BeginParse method.
        /// </summary>
        bool BeginParseCOM([MarshalAs(UnmanagedType.FunctionPtr)] SampleEventHandler onNewSample, out string[] channels, out Int32[] serialnumbers);

        /// <summary>
        /// Disable the BeginParse method.
        /// </summary>
        void EndParse();

        /// <summary>
        /// If the ECU supports this get the external battery voltage.
        /// </summary>
        bool GetExternalBatteryVoltage(out float voltage);

        /// <summary>
        /// Get the currently loaded firmware version.
        /// </summary>
        bool GetFirmwareVersion(out string version);

        /// <summary>
        /// If the ECU supports this check the internal battery voltage.
        /// </summary>
        bool GetInternalBatteryVoltage(out float voltage);

        /// <summary>
        /// Get a list of serial ports available.
        /// </summary>
        string[] GetPortNames();

        /// <summary>
        /// Load and send a configuration file to a module.
        /// </summary>
        bool LoadConfigurationFile(string fileName, out string error);

        /// <summary>
        /// Sampling event interface for COM purposes.
        /// </summary>
        event SampleEventHandler SampleEvent;
    }

}
