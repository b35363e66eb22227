// Stand-in for the QuaneniaSoftware text framework's ISyntaxLanguage: a language, whose lexer, parser and other parts are services.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text
{
    public interface ISyntaxLanguage
    {
        string Key { get; }
        T GetService<T>() where T : class;
        void RegisterService<T>(T service) where T : class;
    }
}
