// Stand-in for the QuaneniaSoftware text framework's ParseErrorLevel.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Parsing
{
    public enum ParseErrorLevel
    {
        Information,
        Warning,
        Error,
    }
}
