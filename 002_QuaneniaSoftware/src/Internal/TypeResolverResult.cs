namespace QuaneniaSoftware.Internal;

using System;
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Languages.Python.Resolution;

/// <summary>
/// Represents the result of a type resolution request.
/// </summary>
internal class TypeResolverResult : ResolverResultBase, ITypeResolverResult
{
	/// <summary>
	/// Initializes a new instance of the <see cref="TypeResolverResult"/> class.
	/// </summary>
	/// <param name="type">The type that the result is describing.</param>
	/// <param name="name">The name of the result, or <see langword="null"/> to use the name of <paramref name="type"/>.</param>
	/// <param name="typeIsInstance">Whether <paramref name="type"/> refers to the type returned as an instance.</param>
	/// <exception cref="ArgumentNullException"><paramref name="type"/> is <see langword="null"/>.</exception>
	public TypeResolverResult(ITypeDefinition type, string name, bool typeIsInstance) {
		// A result must always carry a type, because the name fallback and the Type property both
		// read it.
		if (type == null)
			throw new ArgumentNullException(nameof(type));

		this.type = type;
		// A null name falls back to the type's own name, so Name is never null unless the type's
		// name is.
		this.name = name ?? type.Name;
		this.typeIsInstance = typeIsInstance;
	}

	/// <summary>
	/// Returns a new <see cref="IResolverResult"/> instance which is a clone of this instance but replaces the name.
	/// </summary>
	/// <param name="name">The name of the result.</param>
	/// <returns>A new <see cref="IResolverResult"/> instance which is a clone of this instance but replaces the name.</returns>
	public override IResolverResult Clone(string name) {
		// Passing null keeps the current name, so a clone is never left nameless because of a null
		// argument.
		return new TypeResolverResult(this.Type, name ?? this.Name, this.TypeIsInstance);
	}

	/// <summary>
	/// Gets the kind of result.
	/// </summary>
	public override ResolverResultKind Kind =>
		ResolverResultKind.Type;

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
		$"{{Type: Name={this.Name}}}";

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
	/// These are set only in the constructor, so an instance never changes after creation and
	/// clones are independent copies.
	/// </summary>
	private string name;
	private ITypeDefinition type;
	private bool typeIsInstance;
}
