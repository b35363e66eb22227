// The imports of a module definition.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Languages.Python.Reflection
{
    public interface IImportDefinitionCollection : QuaneniaSoftware.Text.Utility.IObservableCollection<IImportDefinition>
    {
    }
}
