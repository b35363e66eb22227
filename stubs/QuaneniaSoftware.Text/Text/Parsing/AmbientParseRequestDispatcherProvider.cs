// Stand-in for the QuaneniaSoftware text framework's ambient parse request dispatcher: none is set here, so requests run at once.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Parsing
{
    public static class AmbientParseRequestDispatcherProvider
    {
        public static IParseRequestDispatcher Dispatcher { get; set; }
    }
}
