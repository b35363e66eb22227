using System;
using System.Runtime.InteropServices;

namespace Melmevo.LabSat
{
    /// <summary>
    /// interface for the LabSat com facade.
    /// Provides access to the LabSat device Factory for dealing with LabSat devices.
    /// </summary>
    [Guid("62344F09-AB2C-479A-B65B-E1E2B41C30BC")]
    [ComVisible(true)]
    public class LabSatFactoryComFacade : ILabSatFactory
    {
        /// <summary>
        /// Gets the currently connected LabSat's.
        /// </summary>
        /// <value>The connected LabSat's.</value>
        [DispId(2)]
        public ILabSat[] GetConnectedLabSats()
        {
            // These methods just delegate the calls to the relevant methods of the LabSatFactory singleton instance
            return LabSatFactory.Instance.GetConnectedLabSats();
        }

        /// <summary>
        /// Gets the first labsat connected.
        /// </summary>
        /// <returns>A <see cref="ILabSat"/> object.</returns>
        [DispId(1)]
        public ILabSat GetFirstLabSat()
        {
            // These methods just delegate the calls to the relevant methods of the LabSatFactory singleton instance
            return LabSatFactory.Instance.GetFirstLabSat();
        }

        /// <summary>
        /// Returns the LabSat2 interface for the specified LabSat.
        /// </summary>
        /// <param name="labSat">The LabSat.</param>
        /// <returns>The LabSat.</returns>
        [DispId(3)]
        public ILabSat2 GetLabSat2(object labSat)
        {
            // The parameter is typed as object so COM clients can pass any LabSat. Null is
            // returned when the object does not implement ILabSat2, including when a null is
            // passed.
            return labSat as ILabSat2;
        }
    }
}
