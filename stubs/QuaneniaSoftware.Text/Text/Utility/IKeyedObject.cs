// Stand-in for the QuaneniaSoftware text framework's IKeyedObject: an object known by a key.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Utility
{
    public interface IKeyedObject
    {
        string Key { get; }
    }
}
