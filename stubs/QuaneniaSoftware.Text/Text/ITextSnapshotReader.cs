// Stand-in for the QuaneniaSoftware text framework's ITextSnapshotReader: reads a snapshot by characters and by tokens.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text
{
    public interface ITextSnapshotReader
    {
        ITextSnapshot Snapshot { get; }
        ITextBufferReader BufferReader { get; }
        int Offset { get; set; }
        int Length { get; }
        bool IsAtSnapshotStart { get; }
        bool IsAtSnapshotEnd { get; }
        bool IsAtTokenStart { get; }
        bool IsAtSnapshotLineStart { get; }
        bool IsAtSnapshotLineEnd { get; }
        void GoToCurrentTokenStart();
        void GoToCurrentSnapshotLineEnd();
        ITextSnapshotLine SnapshotLine { get; }
        Lexing.IToken Token { get; }
        string TokenText { get; }

        char ReadCharacterReverse();
        Lexing.IToken ReadToken();
        Lexing.IToken ReadTokenReverse();
        Lexing.IToken PeekTokenReverse();
        bool GoToNextToken();
        bool GoToNextToken(Func<Lexing.IToken, bool> stop);
        bool GoToPreviousToken();
        bool GoToPreviousToken(Func<Lexing.IToken, bool> stop);
        bool GoToPreviousTokenWithId(params int[] ids);
        bool GoToPreviousMatchingTokenById(int closeId, int openId);
    }
}
