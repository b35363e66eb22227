using System;

namespace Melmevo.CanPackage
{
    /// <summary>
    /// Loads the encrypted vehicle database package.
    /// </summary>
    public static class CANPackage
    {
        /// <summary>
        /// Loads a package. This is a protected routine: only a signed caller may use it, and the
        /// layout of the decrypted package is not part of this source, so an authorised call still fails.
        /// </summary>
        public static PackageData Load(string fileName)
        {
            CryptoCallerGate.EnsureAuthorizedCaller();
            throw new NotSupportedException("The layout of the vehicle database package is not part of this source.");
        }
    }
}
