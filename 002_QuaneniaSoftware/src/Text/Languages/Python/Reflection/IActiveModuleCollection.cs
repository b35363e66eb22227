using System.Collections.Generic;
using QuaneniaSoftware.Text.Utility;
using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Ast;

namespace QuaneniaSoftware.Text.Languages.Python.Reflection {
	/// <summary>
	/// Represents a collection of IModuleDefinition items.
	/// </summary>
	public interface IActiveModuleCollection : IKeyedObservableCollection<IModuleDefinition> {
		/// <summary>
		/// Adds an object to the end of the <see cref="T:System.Collections.Generic.ICollection`1"/>.
		/// </summary>
		/// <param name="compilationUnit">The compilation unit to use as the item to add to the collection.</param>
		/// <param name="sourceFileKey">The source file key.</param>
		IModuleDefinition Add(string sourceFileKey, CompilationUnit compilationUnit);
	}
}
