using System;
using System.Collections.Generic;
using Melmevo.DataSource;
using Melmevo.DataSource.Can;
using Melmevo.DataSource.CanFd;

namespace Melmevo.CanPackage
{
    /// <summary>
    /// A signal of a vehicle model in the vehicle database package: its frame, its layout and its
    /// standard channel type.
    /// </summary>
    public class Signal
    {
        public string Name { get; set; }

        /// <summary>Gets or sets the standard channel type, shown in place of the name.</summary>
        public string Type { get; set; }

        public IDataFrame DataFrame { get; set; }

        public IDataSignal DataSignal { get; set; }

        public string EncryptedData { get; set; }

        public IdFormatType IdFormat { get; set; }

        public MultiplexorType MultiplexorType => DataSignal?.MultiplexorType ?? MultiplexorType.None;

        /// <summary>Gets or sets the units the signal may be scaled to, with their scale and offset.</summary>
        public List<Tuple<ObdUnitTypes, double, double>> AvailableUnits { get; set; }

        /// <summary>
        /// Makes sure the signal has a list of available units, so the caller can copy it.
        /// </summary>
        public static void GetAvailableUnits(Signal signal) => signal.AvailableUnits ??= new List<Tuple<ObdUnitTypes, double, double>>();
    }
}
