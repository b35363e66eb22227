// The names (with their aliases) that an import brings in.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Languages.Python.Reflection
{
    public interface IAliasedTextCollection : QuaneniaSoftware.Text.Utility.IObservableCollection<IAliasedText>
    {
    }
}
