using System;

namespace QuaneniaSoftware.Text.Languages.Python.Resolution {
	/// <summary>
	/// Represents a kind of resolution result.
	/// </summary>
	public enum ResolverResultKind {
		/// <summary>
		/// The result is a package.
		/// </summary>
		Package,
		/// <summary>
		/// The result is a module.
		/// </summary>
		Module,
		/// <summary>
		/// The result is a type.
		/// </summary>
		Type,
		/// <summary>
		/// The result is a field.
		/// </summary>
		Field,
		/// <summary>
		/// The result is a function.
		/// </summary>
		Function,
		/// <summary>
		/// The result is a parameter.
		/// </summary>
		Parameter,
		/// <summary>
		/// The result is a variable.
		/// </summary>
		Variable
	}
}
