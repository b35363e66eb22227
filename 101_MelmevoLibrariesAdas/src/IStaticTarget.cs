using Melmevo.DataSource;
using System.ComponentModel;

namespace Melmevo.Libraries.Adas
{
    /// <summary>
    /// Represents a <see cref="IVehicle"/>'s target
    /// </summary>
    public interface IStaticTarget : ISignPost, INotifyPropertyChanged
    {
        /// <summary>
        /// Heading of the static target. Null when not set.
        /// </summary>
        AngleDegrees? Heading { get; set; }
    }
}
