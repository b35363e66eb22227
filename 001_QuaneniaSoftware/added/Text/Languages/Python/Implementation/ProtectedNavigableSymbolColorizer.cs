// The style keys of the symbols in the navigable symbol list: classes and methods, with a key of their own for the special (double-underscore) ones.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Languages.Python.Implementation
{
    public static class ProtectedNavigableSymbolColorizer
    {
        public const string ElementKey = "PythonClass";
        public const string ElementKeySpecial = "PythonClassSpecial";
        public const string ElementKeyMethod = "PythonMethod";
        public const string ElementKeySpecialMethod = "PythonMethodSpecial";
    }
}
