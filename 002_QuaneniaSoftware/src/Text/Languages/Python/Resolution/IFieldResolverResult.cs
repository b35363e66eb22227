using System.Diagnostics.CodeAnalysis;
using QuaneniaSoftware.Text.Languages.Python.Reflection;

namespace QuaneniaSoftware.Text.Languages.Python.Resolution {
	/// <summary>
	/// Represents a result when resolving a Python field.
	/// </summary>
	public interface IFieldResolverResult : IResolverResult {
		/// <summary>
		/// Gets the field.
		/// </summary>
		IFieldDefinition Field { get; }
	}
}
