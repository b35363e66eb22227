// Stands in for ZetaIpc (not served): one incoming request; a handler sets Response and Handled.
using System;

namespace ZetaIpc.Runtime.Server
{
    public class ReceivedRequestEventArgs : EventArgs
    {
        public ReceivedRequestEventArgs(string request)
        {
            Request = request;
        }

        public string Request { get; }

        public string Response { get; set; }

        public bool Handled { get; set; }
    }
}
