using System;
using System.Collections.Generic;
using System.Management;

namespace Melmevo.Utilities
{
    /// <summary>
    /// Reports plug-and-play devices being inserted and removed, through the system's management
    /// events. Where those events are not available (no WMI), no event is raised.
    /// </summary>
    public sealed class USBDeviceWatcher : IDisposable
    {
        private const string InsertQuery = "SELECT * FROM __InstanceCreationEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_PnPEntity'";
        private const string RemoveQuery = "SELECT * FROM __InstanceDeletionEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_PnPEntity'";

        private readonly ManagementEventWatcher insertWatcher;
        private readonly ManagementEventWatcher removeWatcher;

        public USBDeviceWatcher()
        {
            try
            {
                insertWatcher = new ManagementEventWatcher(new WqlEventQuery(InsertQuery));
                insertWatcher.EventArrived += (s, e) => DeviceInserted?.Invoke(this, new USBDeviceEventArgs(ReadProperties(e)));
                insertWatcher.Start();
                removeWatcher = new ManagementEventWatcher(new WqlEventQuery(RemoveQuery));
                removeWatcher.EventArrived += (s, e) => DeviceRemoved?.Invoke(this, new USBDeviceEventArgs(ReadProperties(e)));
                removeWatcher.Start();
            }
            catch (Exception ex) when (ex is ManagementException || ex is PlatformNotSupportedException || ex is NotImplementedException || ex is TypeInitializationException || ex is System.Runtime.InteropServices.COMException)
            {
                // No management events on this system: the watcher stays silent.
            }
        }

        public event EventHandler<USBDeviceEventArgs> DeviceInserted;

        public event EventHandler<USBDeviceEventArgs> DeviceRemoved;

        public void Dispose()
        {
            insertWatcher?.Stop();
            insertWatcher?.Dispose();
            removeWatcher?.Stop();
            removeWatcher?.Dispose();
        }

        /// <summary>
        /// The device's WMI properties, then its device properties by key name (DEVPKEY_...).
        /// </summary>
        private static IDictionary<string, string> ReadProperties(EventArrivedEventArgs e)
        {
            var properties = new Dictionary<string, string>();
            if (e.NewEvent["TargetInstance"] is not ManagementBaseObject device)
            {
                return properties;
            }

            foreach (PropertyData property in device.Properties)
            {
                if (property.Value != null)
                {
                    properties[property.Name] = property.Value.ToString();
                }
            }

            try
            {
                using var entity = new ManagementObject($"Win32_PnPEntity.DeviceID='{((string)device["DeviceID"]).Replace("\\", "\\\\")}'");
                ManagementBaseObject result = entity.InvokeMethod("GetDeviceProperties", null, null);
                if (result?["deviceProperties"] is ManagementBaseObject[] deviceProperties)
                {
                    foreach (ManagementBaseObject deviceProperty in deviceProperties)
                    {
                        if (deviceProperty["KeyName"] is string key && deviceProperty["Data"] is object data)
                        {
                            properties[key] = data.ToString();
                        }
                    }
                }
            }
            catch (ManagementException)
            {
                // A device already gone on removal has no device properties left to read.
            }

            return properties;
        }
    }
}
