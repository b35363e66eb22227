// Stand-in for the QuaneniaSoftware text framework's IParser: something that parses a request into parse data.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Parsing
{
    public interface IParser : Utility.IKeyedObject
    {
        IParseData Parse(IParseRequest request);
    }
}
