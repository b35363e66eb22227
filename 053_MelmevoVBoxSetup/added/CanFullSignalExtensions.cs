using System.Collections.Generic;
using Melmevo.CanPackage;
using Melmevo.DataSource;

namespace Melmevo.VBox.Setup
{
    internal static class CanFullSignalExtensions
    {
        /// <summary>
        /// Takes a vehicle database signal's frame (identifier, kind, data length, the frame's name
        /// as the group) and its decoding (bits, byte order, format, scale, offset, limits,
        /// multiplexing), its name, encrypted data and the units it may be shown in.
        /// </summary>
        internal static void Copy(this CanFullSignal target, Signal source)
        {
            target.Name = source.Name;
            target.EncryptedData = source.EncryptedData;
            target.IsEncrypted = !string.IsNullOrEmpty(source.EncryptedData);
            target.AvailableScaledUnits = source.AvailableUnits == null ? null : new List<System.Tuple<ObdUnitTypes, double, double>>(source.AvailableUnits);
            if (source.DataFrame != null)
            {
                target.Group = source.DataFrame.Name;
                target.Identifier = (int)source.DataFrame.Identifier;
                target.IsExtended = source.DataFrame.IsExtended;
                target.DataLengthCode = (byte)source.DataFrame.DataLengthCode;
            }
            if (source.DataSignal != null)
            {
                target.Units = source.DataSignal.Units;
                target.StartBit = (byte)source.DataSignal.StartBit;
                target.OriginalStartBit = (byte)source.DataSignal.StartBit;
                target.Length = (byte)source.DataSignal.Length;
                target.ByteOrder = source.DataSignal.ByteOrder;
                target.DataFormat = source.DataSignal.DataFormat;
                target.Scale = source.DataSignal.Scale;
                target.Offset = source.DataSignal.Offset;
                target.Minimum = source.DataSignal.Minimum;
                target.Maximum = source.DataSignal.Maximum;
                target.MultiplexorType = source.DataSignal.MultiplexorType;
                target.Multiplexor = source.DataSignal.Multiplexor;
            }
        }
    }
}
