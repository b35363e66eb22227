namespace QuaneniaSoftware.Internal;

using QuaneniaSoftware.Text.Languages.Python.Reflection;

/// <summary>
/// A pre-defined, documented field definition suitable for reflection.
/// </summary>
internal class DocumentedReflectionDefinition : FieldDefinition, IReflectionDefinition
{
	/// <summary>
	/// Initializes a new instance of the <see cref="DocumentedReflectionDefinition"/> class.
	/// </summary>
	/// <param name="name">The name.</param>
	/// <param name="docstring">The docstring.</param>
	/// <param name="returnTypeDefinition">The type of the definition.</param>
	public DocumentedReflectionDefinition(string name, string docstring, ITypeDefinition returnTypeDefinition) {
		// Fields built here are always attributed to the built-in module.
		this.name = name;
		// The docstring is stored as given, and Docstring returns it unchanged, including null.
		this.docstring = docstring;
		this.type = returnTypeDefinition;
		this.moduleReference = ModuleLoader.GetBuiltinModule();
	}

	/// <summary>
	/// Gets the documentation string for the definition.
	/// </summary>
	/// <returns>The documentation string.</returns>
	public override string Docstring =>
		this.docstring;

	internal string docstring;
}
