using System;
using System.Collections.Generic;
using Melmevo.DataSource;

namespace Melmevo.VBox.Setup
{
    public partial class VciChannel
    {
        /// <summary>
        /// The units the channel's value may be shown in, each with its scale and offset from the
        /// signal's own units (copied from a vehicle database signal; null when it has none).
        /// </summary>
        public List<Tuple<ObdUnitTypes, double, double>> AvailableScaledUnits { get; set; }
    }
}
