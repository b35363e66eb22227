namespace QuaneniaSoftware.Internal;

using QuaneniaSoftware.Text.Languages.Python.Reflection;

/// <summary>
/// A pre-defined constant variable definition suitable for reflection.
/// </summary>
internal class ConstantVariableDefinition : ReflectedVariable, IReflectionDefinition
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ConstantVariableDefinition"/> class.
	/// </summary>
	/// <param name="name">The variable name.</param>
	/// <param name="typeDefinition">The type of the variable.</param>
	public ConstantVariableDefinition(string name, ITypeDefinition typeDefinition) {
		// Constants are always attributed to the built-in module, whatever the caller.
		this.name = name;
		this.type = typeDefinition;
		// Requires the module loader to provide the built-in module at construction time.
		this.declaringModule = ModuleLoader.GetBuiltinModule();
	}

	/// <summary>
	/// Gets a value indicating whether the reflection member is constant.
	/// </summary>
	/// <returns><see langword="true"/> if the member is constant; otherwise, <see langword="false"/>.</returns>
	public override bool IsConstant =>
		true;
}
