namespace Melmevo.Charts
{
    /// <summary>
    /// <para>
    /// Specifies how axis' name is displayed.
    /// </para>
    /// <para>
    /// For WinForms related members of this enum, please see the Charts WinForms Only section
    /// </para>
    /// </summary>
    public enum AxisNameLocations
    {
        /// <summary>
        /// The name is hidden from the end user. 
        /// <para>
        /// [WinForms only] This can be set by enabling the DEBUG AxisNameVisible property to false
        /// </para>
        /// </summary>
        None,

        /// <summary>
        /// The name is located at the start of the axis line.
        /// </summary>
        Axis,

        /// <summary>
        /// The name is overlaid onto the chart. 
        /// <para>
        /// [WinForms only] This is the default behaviour of an axis name in WinForms. Default location: (left, bottom)
        /// </para>
        /// </summary>
        GraphOverlay,
    }
}
