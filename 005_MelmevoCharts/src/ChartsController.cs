using System.Xml.Serialization;

namespace Melmevo.Charts
{
    /// <summary>
    /// Mouse and keyboard modes list their values in a different order, so they are not
    /// interchangeable by number.
    /// </summary>
    public enum MouseNavigationMode
    {
        None,
        Standard,
        Melmevo,
        Custom,

        /// <summary>
        /// Dragging pans the view.
        /// </summary>
        Pan,

        /// <summary>
        /// Dragging draws a rectangle to zoom into.
        /// </summary>
        Rectangle
    };

    public enum LabelOrientationMode
    {
        AlongAxis,
        AlongAxisInverted,
        AlwaysHorizontal
    }
}
