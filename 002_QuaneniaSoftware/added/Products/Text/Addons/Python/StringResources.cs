// The add-on's string lookup as the grammar calls it: the strings are SR's.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Products.Text.Addons.Python
{
    public static class StringResources
    {
        public static string GetString(SRName name, params object[] args) { return SR.GetString(name, args); }
    }
}
