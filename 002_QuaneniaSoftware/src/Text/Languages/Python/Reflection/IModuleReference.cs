/*
 * Declares a reflection contract that adds a builtin flag and two path strings to the inherited
 * name of a module.
 */
namespace QuaneniaSoftware.Text.Languages.Python.Reflection {
	/// <summary>
	/// Represents a module reference.
	/// </summary>
	public interface IModuleReference : IReflectionDefinition {
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Builtin")]
		bool IsBuiltin { get; }
		string PackagePath { get; }
		string Path { get; }
	}
}
