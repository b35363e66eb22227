using QuaneniaSoftware.Text.Languages.Python.Ast;
using System.Diagnostics.CodeAnalysis;

namespace QuaneniaSoftware.Text.Languages.Python.Reflection {
	/// <summary>
	/// Represents a function definition.
	/// </summary>
	public interface IFunctionDefinition : IReflectionDefinition {
		/// <summary>
		/// Gets the declaring module.
		/// </summary>
		IModuleReference DeclaringModule { get; }
		/// <summary>
		/// Gets the declaring type.
		/// </summary>
		ITypeDefinition DeclaringType { get; }
		/// <summary>
		/// CA1704 is suppressed because Docstring is Python's term for a function's documentation
		/// text. TextRange below spans the whole definition including the body, while
		/// ReturnTypeExpressionTextRange covers only the return type expression, so use the latter
		/// when pointing at a return type.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Docstring")]
		string Docstring { get; }
		/// <summary>
		/// Gets a value indicating if the method is a class method.
		/// </summary>
		bool IsClassMethod { get; }
		/// <summary>
		/// Gets a value indicating if the function is a method.
		/// </summary>
		bool IsMethod { get; }
		/// <summary>
		/// Gets a value indicating if the method is public.
		/// </summary>
		bool IsPublic { get; }
		/// <summary>
		/// Gets a value indicating if the method is a static method.
		/// </summary>
		bool IsStaticMethod { get; }
		/// <summary>
		/// Gets the parameters.
		/// </summary>
		IParameterDefinitionCollection Parameters { get; }
		/// <summary>
		/// Gets the return type of the function.
		/// </summary>
		ITypeDefinition ReturnType { get; }
		/// <summary>
		/// Gets the range in the text where the return type expression is defined.
		/// </summary>
		TextRange ReturnTypeExpressionTextRange { get; }
		/// <summary>
		/// Gets the range in the text where the function is defined.
		/// </summary>
		/// <remarks>The text range that represents the entire function definition, including the body.</remarks>
		TextRange TextRange { get; }
	}
}
