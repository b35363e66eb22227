// Stand-in for the QuaneniaSoftware text framework's IExampleTextProvider: a language's sample text.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Languages
{
    public interface IExampleTextProvider
    {
        string ExampleText { get; }
    }
}
