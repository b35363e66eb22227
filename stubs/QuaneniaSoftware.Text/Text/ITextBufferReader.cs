// Stand-in for the QuaneniaSoftware text framework's ITextBufferReader: a character reader over a text that moves both ways.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text
{
    public interface ITextBufferReader
    {
        int Offset { get; set; }
        int Length { get; }
        bool IsAtEnd { get; }
        bool IsAtStart { get; }
        char Peek();
        char PeekReverse();
        char Read();
        char ReadReverse();
        string GetSubstring(int offset, int length);
    }
}
