using System;

namespace QuaneniaSoftware.Text.Languages.Python.Reflection {
	/// <summary>
	/// Represents a parameter definition.
	/// </summary>
	public interface IParameterDefinition : IReflectionDefinition {
		/// <summary>
		/// Gets a value indicating if the parameter accepts extra keyword arguments.
		/// </summary>
		bool IsDictionary { get; }
		/// <summary>
		/// Gets a value indicating if the parameter is optional.
		/// </summary>
		bool IsOptional { get; }
		/// <summary>
		/// Gets a value indicating if the parameter accepts extra positional arguments.
		/// </summary>
		bool IsTuple { get; }
		/// <summary>
		/// Gets the type of the parameter.
		/// </summary>
		ITypeDefinition Type { get; }
		/// <summary>
		/// Gets the text range containing the type expression for the parameter's type.
		/// </summary>
		TextRange TypeExpressionTextRange { get; }
	}
}
