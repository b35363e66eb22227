using QuaneniaSoftware.Text.Utility;

namespace QuaneniaSoftware.Text.Languages.Python.Reflection {
	/// <summary>
	/// Represents a reflection item.
	/// </summary>
	public interface IReflectionDefinition {
		/// <summary>
		/// Shared by the packages, modules, types and members in this namespace.
		/// </summary>
		string Name { get; }
	}
}
