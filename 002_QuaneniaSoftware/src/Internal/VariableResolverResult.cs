namespace QuaneniaSoftware.Internal;

using System;
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Languages.Python.Resolution;

/// <summary>
/// Represents the result of a variable resolution request.
/// </summary>
internal class VariableResolverResult : ResolverResultBase, IVariableResolverResult
{
	/// <summary>
	/// Initializes a new instance of the <see cref="VariableResolverResult"/> class.
	/// </summary>
	/// <param name="variable">The variable that the result is describing.</param>
	/// <param name="name">The name of the result, or <see langword="null"/> to use the name of <paramref name="variable"/>.</param>
	/// <param name="type">The type that the result is describing.</param>
	/// <param name="typeIsInstance">Whether <paramref name="type"/> refers to the type returned as an instance.</param>
	/// <exception cref="ArgumentNullException"><paramref name="variable"/> is <see langword="null"/>.</exception>
	public VariableResolverResult(IVariableDefinition variable, string name, ITypeDefinition type, bool typeIsInstance) {
		// Only the variable is required; the type may be null and is stored as given.
		if (variable == null)
			throw new ArgumentNullException(nameof(variable));

		this.Variable = variable;
		// A null name falls back to the variable's own name, so a result always has a name when
		// the variable does.
		this.name = name ?? variable.Name;
		this.type = type;
		this.typeIsInstance = typeIsInstance;
	}

	/// <summary>
	/// Returns a new <see cref="IResolverResult"/> instance which is a clone of this instance but replaces the name.
	/// </summary>
	/// <param name="name">The name of the result.</param>
	/// <returns>A new <see cref="IResolverResult"/> instance which is a clone of this instance but replaces the name.</returns>
	public override IResolverResult Clone(string name) {
		// Passing null keeps the current name; the variable, type and instance flag are carried
		// over unchanged.
		return new VariableResolverResult(this.Variable, name ?? this.Name, this.Type, this.TypeIsInstance);
	}

	/// <summary>
	/// Gets the kind of result.
	/// </summary>
	public override ResolverResultKind Kind =>
		ResolverResultKind.Variable;

	/// <summary>
	/// Gets the name of the result.
	/// </summary>
	public override string Name =>
		this.name;

	/// <summary>
	/// Returns a <see cref="System.String"/> that represents this instance.
	/// </summary>
	/// <returns>A <see cref="System.String"/> that represents this instance.</returns>
	public override string ToString() =>
		$"{{Variable: Name={this.Name}}}";

	/// <summary>
	/// Gets type that the result is describing.
	/// </summary>
	public override ITypeDefinition Type =>
		this.type;

	/// <summary>
	/// Gets a value indicating whether <see cref="Type"/> refers to the type returned as an instance.
	/// </summary>
	public override bool TypeIsInstance =>
		this.typeIsInstance;

	/// <summary>
	/// Gets variable that the result is describing.
	/// </summary>
	public IVariableDefinition Variable {
		get => this.variable;
		private set => this.variable = value;
	}

	/// <summary>
	/// All fields are assigned only during construction, so a result never changes after it is
	/// built.
	/// </summary>
	private string name;
	private ITypeDefinition type;
	private bool typeIsInstance;
	private IVariableDefinition variable;
}
