using System.Runtime.InteropServices;

namespace Melmevo.LabSat
{
    /// <summary>
    /// Factory to get new <see cref="ILabSat"/> instances.
    /// </summary>
    [ComVisible(true)]
    [Guid("C53414B1-1E8B-44A4-A5B4-AC0E73B098D1")]
    public interface ILabSatFactory
    {
        /// <summary>
        /// Gets a snapshot of the current connected LabSats.
        /// </summary>
        /// <returns>The LabSats.</returns>
        ILabSat[] GetConnectedLabSats();

        /// <summary>
        /// Gets the first connected LabSat.
        /// </summary>
        /// <returns>The <see cref="ILabSat"/>.</returns>
        ILabSat GetFirstLabSat();

        /// <summary>
        /// Gets the lab sat2.
        /// </summary>
        /// <param name="labSat">The lab sat.</param>
        /// <returns>The <see cref="ILabSat2"/>.</returns>
        ILabSat2 GetLabSat2(object labSat);
    }
}
