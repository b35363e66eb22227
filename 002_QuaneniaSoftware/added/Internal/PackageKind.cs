// The kind of a directory on an import path.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Internal
{
    internal enum PackageKind
    {
        /// <summary>Not a package.</summary>
        None,
        /// <summary>A package with an <c>__init__</c> file.</summary>
        Regular,
        /// <summary>A namespace package (a directory without an <c>__init__</c> file).</summary>
        Namespace,
    }
}
