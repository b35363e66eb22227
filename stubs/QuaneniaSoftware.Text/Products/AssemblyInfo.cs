// Stand-in for the QuaneniaSoftware text framework's the product assembly description (platform, product code and id, licence kind); it holds no licence check.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Products
{
    public abstract class AssemblyInfo
    {
        public abstract AssemblyPlatform Platform { get; }
        public abstract string ProductCode { get; }
        public abstract int ProductId { get; }
        public abstract AssemblyLicenseType LicenseType { get; }
    }
}
