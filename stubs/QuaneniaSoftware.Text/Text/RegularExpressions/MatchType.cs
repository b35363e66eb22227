// Stand-in for the QuaneniaSoftware text framework's MatchType: how a lexer's match was made.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.RegularExpressions
{
    public enum MatchType
    {
        NoMatch,
        ExactMatch,
    }
}
