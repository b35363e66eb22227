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
        Custom
    };

    public enum LabelOrientationMode
    {
        AlongAxis,
        AlongAxisInverted,
        AlwaysHorizontal
    }
}
