// The Python keywords that the completion list offers, as written in Python 3.3.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Internal
{
    internal static class KeywordLists
    {
        internal static class Python33
        {
            public const string False = "False";
            public const string None = "None";
            public const string True = "True";
            public const string And = "and";
            public const string As = "as";
            public const string Assert = "assert";
            public const string Break = "break";
            public const string Class = "class";
            public const string Continue = "continue";
            public const string Def = "def";
            public const string Del = "del";
            public const string Elif = "elif";
            public const string Else = "else";
            public const string Except = "except";
            public const string Finally = "finally";
            public const string For = "for";
            public const string From = "from";
            public const string Global = "global";
            public const string If = "if";
            public const string Import = "import";
            public const string In = "in";
            public const string Is = "is";
            public const string Lambda = "lambda";
            public const string Nonlocal = "nonlocal";
            public const string Not = "not";
            public const string Or = "or";
            public const string Pass = "pass";
            public const string Raise = "raise";
            public const string Return = "return";
            public const string Try = "try";
            public const string While = "while";
            public const string Yield = "yield";
        }
    }
}
