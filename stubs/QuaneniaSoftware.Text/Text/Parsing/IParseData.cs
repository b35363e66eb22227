// Stand-in for the QuaneniaSoftware text framework's IParseData: the result of a parse.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Parsing
{
    public interface IParseData
    {
    }
}
