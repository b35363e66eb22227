using System.Collections.Generic;

namespace Melmevo.CanPackage
{
    /// <summary>
    /// The content of a vehicle database package.
    /// </summary>
    public class PackageData
    {
        /// <summary>Gets or sets the package (catalogue) version, the first byte of the decrypted file.</summary>
        public ushort FileFormatVersion { get; set; }

        /// <summary>Gets or sets the file version of the package.</summary>
        public ushort Version { get; set; }

        public List<Manufacturer> Manufacturers { get; set; } = new List<Manufacturer>();
    }
}
