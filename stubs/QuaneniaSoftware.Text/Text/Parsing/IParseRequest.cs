// Stand-in for the QuaneniaSoftware text framework's IParseRequest: a request to parse a text.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Parsing
{
    public interface IParseRequest : Utility.IKeyedObject
    {
        IParser Parser { get; }
        ITextBufferReader TextBufferReader { get; }
        ITextSnapshot Snapshot { get; }
        ITextDocument Document { get; }
        int Priority { get; set; }
        int RepeatedRequestPause { get; set; }
    }
}
