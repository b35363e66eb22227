using QuaneniaSoftware.Text.Languages.Python.Resolution;

namespace QuaneniaSoftware.Text.Languages.Python {
	/// <summary>
	/// Represents the location within an import statement a context operation refers to.
	/// </summary>
	public interface IPythonContextLocation {
		
		/// <summary>
		/// Returns a value indicating whether the specified result is semantically allowed as the context.
		/// </summary>
		/// <param name="result">The result to test.</param>
		bool IsAllowed(IResolverResult result);
	}
}
