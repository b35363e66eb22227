/*
 * Extension helpers for CAN signals: finding the bit at the far end of a Motorola signal from its
 * start bit, turning a package Signal into a CanFdFullSignal, comparing signal paths, and reading
 * or writing named entries in a WrappedSignalBase's property store through GetProperty and
 * SetProperty. The methods hold no state of their own. SetSignalPath and GetSignalPath share the
 * "SignalPath" key, so a path written by one is read back by the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.CanPackage;
using Melmevo.DataSource;
using Melmevo.DataSource.CanFd;
using Melmevo.WPF.Controls.CAN.Controls.SignalSelection;
using Melmevo.WPF.Controls.CAN.Enums;
using Melmevo.WPF.Controls.CAN.Messages;

namespace Melmevo.WPF.Controls.CAN.Extensions;
using Signal = Melmevo.CanPackage.Signal;

public static class ConvenienceExtensions
{
    /// <summary>
    /// For Motorola signals, walks Length-1 bits from StartBit. Bits rise within a byte, and
    /// stepping past a byte's top bit (current reaching a multiple of 8) subtracts 16, landing on
    /// bit 0 of the preceding byte. Example: StartBit 12 with Length 8 goes 13, 14, 15, then 16
    /// becomes 0, then 1, 2, 3, and returns 3. Intel signals, and lengths of 0 or 1, return
    /// StartBit unchanged.
    /// </summary>
    public static uint MotorolaLsbToMsb(this CanFdFullSignal signal)
    {
        if (signal.ByteOrder == ByteOrder.Intel)
            return signal.StartBit;
        int current = (int)signal.StartBit;
        int count = (int)signal.Length;
        while (--count > 0)
        {
            current++;
            if (current % 8 == 0)
                current -= 16;
        }
        return (uint)current;
    }

    /// <summary>
    /// GetAvailableUnits is called before AvailableUnits is read into the new object. The result is
    /// always flagged IsEncrypted and takes the Signal's Type as its Name.
    /// </summary>
    public static CanFdFullSignal ToFdFullSignal(this Signal signal)
    {
        Signal.GetAvailableUnits(signal);
        return new CanFdFullSignal(signal.DataFrame, signal.DataSignal) { Name = signal.Type, EncryptedData = signal.EncryptedData, IsEncrypted = true, AvailableScaledUnits = signal.AvailableUnits, IdFormat = signal.IdFormat };
    }

    /// <summary>
    /// Compares element by element with ordinal, case-sensitive equality; paths of different length
    /// never match.
    /// </summary>
    public static bool SignalPathMatches(this PathedCanSignalWrapper currentItem, PathedCanSignalWrapper compareItem)
    {
        if (compareItem.SignalPath.Length != currentItem.SignalPath.Length)
            return false;
        for (int i = 0; i < currentItem.SignalPath.Length; i++)
            if (!string.Equals(currentItem.SignalPath[i], compareItem.SignalPath[i]))
                return false;
        return true;
    }

    /// <summary>
    /// Unlike the wrapper-to-wrapper overload, this one ignores case using the invariant culture,
    /// so ["Body","Speed"] matches ["body","SPEED"].
    /// </summary>
    public static bool SignalPathMatches(this PathedCanSignalWrapper pathedCanSignalWrapper, string[] signalPath)
    {
        if (signalPath.Length != pathedCanSignalWrapper.SignalPath.Length)
            return false;
        for (int i = 0; i < pathedCanSignalWrapper.SignalPath.Length; i++)
            if (!string.Equals(pathedCanSignalWrapper.SignalPath[i], signalPath[i], StringComparison.InvariantCultureIgnoreCase))
                return false;
        return true;
    }

    public static void SetSignalPath(this WrappedSignalBase wrappedSignalBase, string[] signalPathToAdd) => wrappedSignalBase.SetProperty("SignalPath", signalPathToAdd);

    /// <summary>
    /// When the SignalPath property is not found, an empty array replaces the value from
    /// GetProperty, so callers can iterate the path without checking the flag first.
    /// </summary>
    public static (bool foundProperty, string[] signalPath) GetSignalPath(this WrappedSignalBase wrappedSignalBase)
    {
        var (foundProperty, value) = wrappedSignalBase.GetProperty<string[]>("SignalPath");
        return ((bool foundProperty, string[] signalPath))(foundProperty, foundProperty ? value : Array.Empty<string>());
    }

    public static (bool foundProperty, string origin) GetOrigin(this WrappedSignalBase wrappedSignalBase) => wrappedSignalBase.GetProperty<string>("Origin");

    public static (bool foundProperty, WheelLocation wheel) GetWheel(this WrappedSignalBase wrappedSignalBase) => wrappedSignalBase.GetProperty<WheelLocation>("Wheel");

    public static (bool foundProperty, bool IsCustomSignal) GetCustomSignal(this WrappedSignalBase wrappedSignalBase) => wrappedSignalBase.GetProperty<bool>("CustomSignalSelected");

    /// <summary>
    /// Builds the list eagerly, with one wrapper per selected view model, from its SourceSignal,
    /// SourceType and SignalPath.
    /// </summary>
    public static List<PathedCanSignalWrapper> ToPathed(this IEnumerable<SelectedSignalViewModel> selectedSignalViewModels) => selectedSignalViewModels.Select(s => PathedCanSignalWrapper.Create(s.SourceSignal, s.SourceType, s.SignalPath)).ToList();
}
