// Stand-in for the QuaneniaSoftware text framework's ITokenIdProvider: the range of a language's token ids and their descriptions.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Lexing
{
    public interface ITokenIdProvider
    {
        int MinId { get; }
        int MaxId { get; }
        string GetDescription(int id);
    }
}
