/*
 * Static helpers for serial output and help. The port helpers take port names from
 * SerialPort.GetPortNames, match each against device IDs from a WMI Win32_SerialPort query, and
 * wrap each port in a PortViewModel. Both WMI lookups absorb every exception, returning an empty
 * list or null instead of throwing.
 */
using Melmevo.SatGen;
using Melmevo.SatGen.Core;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Management;

static class SerialPortFinder
{
    public static bool IsLiveOutputActive(OutputViewModel liveInterface) => liveInterface.ActiveOutput?.IsLiveOutput ?? false;
    /// <summary>
    /// A new ascending list from 110 to 19200 is built on each call, so callers may change it
    /// freely.
    /// </summary>
    public static List<int> GetBaudRateOptions() => new List<int>
    {
        110,
        300,
        600,
        1200,
        2400,
        4800,
        9600,
        19200
    };
    public static List<PortViewModel> GetPortViewModels()
    {
        try
        {
            using var manager = new ManagementObjectSearcher("SELECT * FROM Win32_SerialPort");
            var portsFromManagementObjects = manager.Get().Cast<ManagementBaseObject>().ToList().Select(p => p["DeviceID"].ToString());

            string[] portsFromDotNet = SerialPort.GetPortNames();

            // Yields one view model per system port name, in the order GetPortNames returns them.
            return portsFromDotNet.Select(portName => FindPortViewModel(portName, portsFromManagementObjects)).ToList();
        }
        catch
        {
            return new List<PortViewModel>();
        }
    }

    public static PortViewModel FindPortViewModel(string portName)
    {
        try
        {
            using var manager = new ManagementObjectSearcher("SELECT * FROM Win32_SerialPort");
            // The name check ignores case, so "com3" matches "COM3". An unknown port returns null
            // without any matching.
            if (SerialPort.GetPortNames().Any(name => string.Equals(name, portName, StringComparison.OrdinalIgnoreCase)))
            {
                // Convert COM ports to COM device names
                var nativePortNames = manager.Get().Cast<ManagementBaseObject>().ToList().Select(p => p["DeviceID"].ToString());
                return FindPortViewModel(portName, nativePortNames);
            }
            else
            {
                return null;
            }
        }
        catch
        {
            return null;
        }
    }

    static PortViewModel FindPortViewModel(string portName, IEnumerable<string> nativePortNames)
    {
        // Looks for a native name containing the port name in parentheses. For "COM3" and "USB
        // Serial (COM3)", the label is "COM3 - USB Serial (COM3)". With no match, or null names,
        // the label is just "COM3".
        var matchingName = nativePortNames?.FirstOrDefault(nativeName => nativeName?.Contains($"({portName})") ?? false);

        return new PortViewModel(portName, portName + (string.IsNullOrEmpty(matchingName) ? string.Empty : @" - ") + matchingName);
    }

    public static void OpenHelpLink(Help helpTopic)
    {
        // The help topic's enum name is appended to a fixed help address and opened by the shell.
        var info = new ProcessStartInfo("https://help.vendor.example/Content/SatGen/Content/" + helpTopic.ToString()) { UseShellExecute = true };
        Process.Start(info);
    }
}
