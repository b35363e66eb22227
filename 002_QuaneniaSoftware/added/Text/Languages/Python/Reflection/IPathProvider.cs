// The header of a cached package: the directory path it was made from and the hash of the directory's listing.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Languages.Python.Reflection
{
    public interface IPathProvider
    {
        string Path { get; }
        int GetLength();
    }
}
