using QuaneniaSoftware.Text.Languages.Python.Ast;
using System;
using System.Diagnostics.CodeAnalysis;

namespace QuaneniaSoftware.Text.Languages.Python.Reflection {
	/// <summary>
	/// Represents a field definition.
	/// </summary>
	public interface IFieldDefinition : IReflectionDefinition {
		/// <summary>
		/// Gets the declaring module.
		/// </summary>
		IModuleReference DeclaringModule { get; }
		/// <summary>
		/// Gets the declaring type.
		/// </summary>
		ITypeDefinition DeclaringType { get; }
		/// <summary>
		/// CA1704 is suppressed because Docstring is the Python term for documentation text, not a
		/// misspelling. A field may carry no docstring, so code that shows help should cope with an
		/// absent value.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Docstring")]
		string Docstring { get; }
		/// <summary>
		/// Gets a value indicating if the field is public.
		/// </summary>
		bool IsPublic { get; }
		/// <summary>
		/// Gets a value indicating if the field is static.
		/// </summary>
		bool IsStatic { get; }
		/// <summary>
		/// Gets the type of the field.
		/// </summary>
		ITypeDefinition Type { get; }
		/// <summary>
		/// Gets the text range containing the type expression for the field's type.
		/// </summary>
		TextRange TypeExpressionTextRange { get; }
	}
}
