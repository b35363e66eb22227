using QuaneniaSoftware.Text.Languages.Python.Reflection;

namespace QuaneniaSoftware.Text.Languages.Python.Resolution {
	/// <summary>
	/// Represents a result when resolving a Python parameter.
	/// </summary>
	public interface IParameterResolverResult : IResolverResult {
		/// <summary>
		/// Gets the parameter.
		/// </summary>
		IParameterDefinition Parameter { get; }
	}
}
