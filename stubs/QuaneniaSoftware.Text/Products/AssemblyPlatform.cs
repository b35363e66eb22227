// Stand-in for the QuaneniaSoftware text framework's the product assembly's platform.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Products
{
    public enum AssemblyPlatform
    {
        WinForms,
        WPF,
    }
}
