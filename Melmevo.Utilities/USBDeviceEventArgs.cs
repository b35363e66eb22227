using System;
using System.Collections.Generic;

namespace Melmevo.Utilities
{
    /// <summary>
    /// A USB device that was plugged in or removed, with the device's properties by key name
    /// (e.g. "DEVPKEY_Device_Parent").
    /// </summary>
    public class USBDeviceEventArgs : EventArgs
    {
        public USBDeviceEventArgs(IDictionary<string, string> deviceProperties)
        {
            DeviceProperties = deviceProperties;
        }

        public IDictionary<string, string> DeviceProperties { get; }
    }
}
