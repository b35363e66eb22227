// Stand-in for the QuaneniaSoftware text framework's IParseRequestDispatcher: runs parse requests in the background.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Parsing
{
    public interface IParseRequestDispatcher
    {
        void QueueRequest(IParseRequest request);
    }
}
