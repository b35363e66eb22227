using System;

namespace QuaneniaSoftware.Text.Languages.Python.Reflection {
	/// <summary>
	/// Represents a variable definition.
	/// </summary>
	public interface IVariableDefinition : IReflectionDefinition {
		/// <summary>
		/// Gets the declaring module.
		/// </summary>
		IModuleReference DeclaringModule { get; }
		/// <summary>
		/// Gets a value indicating if the variable is a constant.
		/// </summary>
		bool IsConstant { get; }
		/// <summary>
		/// Gets a value indicating if the variable is public.
		/// </summary>
		bool IsPublic { get; }
		/// <summary>
		/// Gets the type of the variable.
		/// </summary>
		ITypeDefinition Type { get; }
		/// <summary>
		/// Gets the text range containing the type expression for the variable's type.
		/// </summary>
		TextRange TypeExpressionTextRange { get; }
	}
}
