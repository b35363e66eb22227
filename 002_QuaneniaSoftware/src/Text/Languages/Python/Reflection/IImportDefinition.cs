using QuaneniaSoftware.Text.Languages.Python.Ast;

namespace QuaneniaSoftware.Text.Languages.Python.Reflection {
	/// <summary>
	/// Represents an import definition.
	/// </summary>
	public interface IImportDefinition {
		/// <summary>
		/// Gets a collection of <see cref="IAliasedText"/> names representing merged top-level imports.
		/// </summary>
		IAliasedTextCollection MergedNames { get; }
		/// <summary>
		/// Gets the <see cref="IAliasedText"/> source object.
		/// </summary>
		IAliasedText Source { get; }
	}
}
