using QuaneniaSoftware.Text.Languages.Python.Reflection;

namespace QuaneniaSoftware.Text.Languages.Python.Resolution {
	/// <summary>
	/// Represents a result when resolving a Python variable.
	/// </summary>
	public interface IVariableResolverResult : IResolverResult {
		/// <summary>
		/// Gets the variable.
		/// </summary>
		IVariableDefinition Variable { get; }
	}
}
