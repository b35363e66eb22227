using System;

namespace Melmevo.Comms.Serial
{
    /// <summary>How the VBOX Test Suite's online connection (015) lists a port.</summary>
    public partial class AvailablePort
    {
        /// <summary>The port's name, with its device's description when the system gives one ("COM3 (USB Serial Port)").</summary>
        public string NameAndDescription => string.IsNullOrEmpty(Description) ? Name : Name + " (" + Description + ")";

        /// <summary>True when the port's device says it is a USB device.</summary>
        public bool IsUsb => Description != null && Description.IndexOf("USB", StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>True when the port is listed but could not be opened (another program holds it).</summary>
        public bool IsBusy => !IsAvailable;
    }
}
