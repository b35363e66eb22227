using System.ComponentModel;

namespace Melmevo.Libraries.Adas
{
    /// <summary>
    /// Represents a 2D metre based point
    /// </summary>
    public interface IDimensionPoint : INotifyPropertyChanged
    {
        /// <summary>
        /// The x co-ordinate
        /// </summary>
        double X { get; set; }

        /// <summary>
        /// The y co-ordinate
        /// </summary>
        double Y { get; set; }
    }
}
