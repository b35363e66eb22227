using System.Diagnostics.CodeAnalysis;
using QuaneniaSoftware.Text.Languages.Python.Reflection;

namespace QuaneniaSoftware.Text.Languages.Python.Resolution {
	/// <summary>
	/// Represents a result when resolving a Python module.
	/// </summary>
	public interface IModuleResolverResult : IResolverResult {
		/// <summary>
		/// Gets a value indicating if the results should be filtered by public names.
		/// </summary>
		bool FilterByPublicNames { get; }
		/// <summary>
		/// Gets a value indicating if the results are all within an import statement.
		/// </summary>
		bool IsWithinImportStatement { get; }
		/// <summary>
		/// Gets the module.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Module")]
		IModuleReference Module { get; }
	}
}
