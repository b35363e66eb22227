// Stand-in for the QuaneniaSoftware text framework's the product assembly's licence kind.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Products
{
    public enum AssemblyLicenseType
    {
        Full,
        Subscription,
    }
}
