namespace QuaneniaSoftware.Internal;

using QuaneniaSoftware.Text.Languages.Python.Ast;
using QuaneniaSoftware.Text.Languages.Python.Reflection;

/// <summary>
/// A set of built-in variable definitions.
/// </summary>
internal class BuiltinConstants
{
	/// <summary>
	/// Initializes a new instance of the <see cref="BuiltinConstants"/> class.
	/// </summary>
	public BuiltinConstants() {
		// All constants are built at construction, so every getter is non-null once the instance
		// exists.
		this.Initialize();
	}

	/// <summary>
	/// Returns a collection of built-in variables.
	/// </summary>
	/// <returns>Returns a collection of built-in variables.</returns>
	public IVariableDefinitionCollection GetVariables() => this.builtInVariablesList;

	private void SetVariables(IVariableDefinitionCollection value) => this.builtInVariablesList = value;

	private void Initialize() {
		// False and True share the same built-in type, looked up separately for each.
		this.False = new ConstantVariableDefinition("False", ModuleLoader.GetBuiltinTypes().GetBoolType());
		this.True = new ConstantVariableDefinition("True", ModuleLoader.GetBuiltinTypes().GetBoolType());
		// None, NotImplemented and Ellipsis are given no type.
		this.None = new ConstantVariableDefinition("None", null);
		this.NotImplemented = new ConstantVariableDefinition("NotImplemented", null);
		this.Ellipsis = new ConstantVariableDefinition("Ellipsis", null);
		// The list holds the same instances exposed by the properties, in this order: False, True,
		// None, NotImplemented, Ellipsis.
		this.SetVariables(VariableDefinitionCollection.FromEnumerable(new IVariableDefinition[] { this.False, this.True, this.None, this.NotImplemented, this.Ellipsis }));
	}

	/// <summary>
	/// Gets or sets the Python Ellipsis variable definition.
	/// </summary>
	/// <value>The ellipsis.</value>
	public IVariableDefinition Ellipsis {
		get => this.ellipsis;
		private set => this.ellipsis = value;
	}

	/// <summary>
	/// Gets or sets the Python False variable definition.
	/// </summary>
	/// <value>The false.</value>
	public IVariableDefinition False {
		get => this.@false;
		private set => this.@false = value;
	}

	/// <summary>
	/// Gets or sets the Python None variable definition.
	/// </summary>
	/// <value>The none.</value>
	public IVariableDefinition None {
		get => this.none;
		private set => this.none = value;
	}

	/// <summary>
	/// Gets or sets the Python NotImplemented variable definition.
	/// </summary>
	/// <value>The not implemented.</value>
	public IVariableDefinition NotImplemented {
		get => this.notImplemented;
		private set => this.notImplemented = value;
	}

	/// <summary>
	/// Gets or sets the Python True variable definition.
	/// </summary>
	/// <value>The true.</value>
	public IVariableDefinition True {
		get => this.@true;
		private set => this.@true = value;
	}

	private IVariableDefinition ellipsis;
	private IVariableDefinition @false;
	private IVariableDefinition none;
	private IVariableDefinition notImplemented;
	private IVariableDefinition @true;
	private IVariableDefinitionCollection builtInVariablesList;
}
