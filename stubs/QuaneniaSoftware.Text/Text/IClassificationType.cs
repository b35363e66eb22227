// Stand-in for the QuaneniaSoftware text framework's IClassificationType: a kind of text that the editor colours alike (keyword, comment, ...).
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text
{
    public interface IClassificationType
    {
        string Key { get; }
        string Description { get; }
    }
}
