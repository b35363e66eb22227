// A resolver result that is a type, or an instance of it.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Languages.Python.Resolution
{
    public interface ITypeResolverResult : IResolverResult
    {
        QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition Type { get; }
        bool TypeIsInstance { get; }
    }
}
