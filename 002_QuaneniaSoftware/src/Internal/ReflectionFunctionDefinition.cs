namespace QuaneniaSoftware.Internal;

using QuaneniaSoftware.Text.Languages.Python.Reflection;

/// <summary>
/// A pre-defined function definition suitable for reflection.
/// </summary>
internal class ReflectionFunctionDefinition : FunctionDefinition, IReflectionDefinition
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ReflectionFunctionDefinition"/> class.
	/// </summary>
	/// <param name="name">The name.</param>
	/// <param name="docstring">The docstring.</param>
	/// <param name="returnTypeDefinition">The <see cref="ITypeDefinition"/> to return.</param>
	/// <param name="parameterDefs">A <see cref="IParameterDefinition"/> array representing the function parameters.</param>
	public ReflectionFunctionDefinition(string name, string docstring, ITypeDefinition returnTypeDefinition, params IParameterDefinition[] parameterDefs) {
		this.name = name;
		this.docstring = docstring;
		this.returnType = returnTypeDefinition;
		// A null or empty parameter array leaves the parameters unset instead of creating an empty
		// collection.
		if ((parameterDefs != null) && (parameterDefs.Length > 0))
			this.parameters = ParameterDefinitionCollection.Create(parameterDefs);
		// Functions built here are always attributed to the built-in module.
		this.moduleReference = ModuleLoader.GetBuiltinModule();
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="ReflectionFunctionDefinition"/> class.
	/// </summary>
	/// <param name="name">The name.</param>
	/// <param name="docstring">The docstring.</param>
	/// <param name="isClassMethod">Indicates whether the function is a class method.</param>
	/// <param name="isStaticMethod">Indicates whether the function is a static method.</param>
	/// <param name="returnTypeDefinition">The <see cref="ITypeDefinition"/> to return.</param>
	/// <param name="parameterDefs">A <see cref="IParameterDefinition"/> array representing the function parameters.</param>
	public ReflectionFunctionDefinition(string name, string docstring, bool isClassMethod, bool isStaticMethod, ITypeDefinition returnTypeDefinition, params IParameterDefinition[] parameterDefs)
		: this(name, docstring, returnTypeDefinition, parameterDefs) {
		// The chained constructor runs first, so these flags are applied after the name, return
		// type and parameters are set.
		this.isClassMethod = isClassMethod;
		this.isStaticMethod = isStaticMethod;
	}
}
