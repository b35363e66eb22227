// Stand-in for the QuaneniaSoftware text framework's ITextChange: one change made to a document, and what made it.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text
{
    public interface ITextChange
    {
        object Source { get; }
    }
}
