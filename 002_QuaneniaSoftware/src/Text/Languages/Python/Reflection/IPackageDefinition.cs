using QuaneniaSoftware.Text.Utility;

namespace QuaneniaSoftware.Text.Languages.Python.Reflection {
	/// <summary>
	/// Represents a package definition.
	/// </summary>
	public interface IPackageDefinition : IKeyedObject, IPackageReference {
		/// <summary>
		/// Gets the child packages.
		/// </summary>
		IPackageReferenceCollection ChildPackages { get; }
		/// <summary>
		/// Gets the modules.
		/// </summary>
		IModuleDefinitionCollection Modules { get; }
	}
}
