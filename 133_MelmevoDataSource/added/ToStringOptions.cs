using System;

namespace Melmevo.DataSource
{
    /// <summary>
    /// Options for turning a value into text.
    /// </summary>
    [Flags]
    public enum ToStringOptions
    {
        None = 0,
        AsIs = 0,

        /// <summary>Zero and positive values get a leading "+".</summary>
        AlwaysSigned = 1,
        AlwaysShowSign = AlwaysSigned,

        /// <summary>Negative values are written without their sign.</summary>
        ReturnAbsolute = 2
    }
}
