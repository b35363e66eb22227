using System;
using System.IO;

namespace Melmevo.CanPackage
{
    /// <summary>
    /// Loads the encrypted vehicle database package.
    /// </summary>
    public static class CANPackage
    {
        /// <summary>The folder of the installed packages; their images are in its Images folder.</summary>
        public static readonly string PackageLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Melmevo", "Vehicle Database");

        /// <summary>The package of catalogue version 1, and of versions without a package of their own.</summary>
        public static readonly string PackageName = Path.Combine(PackageLocation, "VehicleDatabase.pkg");

        public static readonly string V2PackageName = Path.Combine(PackageLocation, "VehicleDatabaseV2.pkg");

        public static readonly string V4PackageName = Path.Combine(PackageLocation, "VehicleDatabaseV4.pkg");

        public static readonly string V5PackageName = Path.Combine(PackageLocation, "VehicleDatabaseV5.pkg");

        /// <summary>
        /// Loads a package. This is a protected routine: only a signed caller may use it, and the
        /// layout of the decrypted package is not part of this source, so an authorised call still fails.
        /// </summary>
        public static PackageData Load(string fileName)
        {
            CryptoCallerGate.EnsureAuthorizedCaller();
            throw new NotSupportedException("The layout of the vehicle database package is not part of this source.");
        }
    
        /// <summary>
        /// Loads a package leaving out its CAN FD signals; protected and refused like <see cref="Load"/>.
        /// </summary>
        public static PackageData LoadWithoutCanFD(string fileName)
        {
            CryptoCallerGate.EnsureAuthorizedCaller();
            throw new NotSupportedException("The layout of the vehicle database package is not part of this source.");
        }
    }
}
