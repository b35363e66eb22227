using System.ComponentModel;

namespace Melmevo.DataSource
{
    /// <summary>
    /// Units of on-board diagnostics (OBD) values.
    /// </summary>
    public enum ObdUnitTypes
    {
        [Description("bar")] Bar,
        [Description("mbar")] mBar,
        [Description("kPa")] kPa,
        [Description("psi")] Psi,
        [Description("\u00B0C")] DegreesC,
        [Description("\u00B0F")] DegreesF,
        [Description("g/s")] GramsPerSec,
        [Description("km/h")] Kmh,
        [Description("mph")] Mph,
        [Description("%")] Percent,
        [Description("rpm")] Rpm,

        // the VBOX 3i robot module's wheel speed filter: signals in km/h
        Chassis = Kmh,
        // the distance unit the VB3i speed sensor module (105) asks its vehicle database for
        Kilometres = Rpm + 1,

        // the VBOX 3i v3 module's (050) names: the same values as above, or new ones where none matches (README)
        kmPerHour = Kmh,
    }
}
