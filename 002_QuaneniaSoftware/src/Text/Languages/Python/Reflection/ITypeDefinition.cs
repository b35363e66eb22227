using System.Diagnostics.CodeAnalysis;
using QuaneniaSoftware.Text.Languages.Python.Ast;

namespace QuaneniaSoftware.Text.Languages.Python.Reflection {
	/// <summary>
	/// Represents a type definition.
	/// </summary>
	public interface ITypeDefinition : ITypeReference {
		/// <summary>
		/// Holds ITypeReference values, which give only a name and declaring module; reading
		/// members needs an ITypeDefinition.
		/// </summary>
		ITypeReferenceCollection BaseTypes { get; }
		/// <summary>
		/// Docstring is Python terminology, so CA1704 is suppressed.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Docstring")]
		string Docstring { get; }
		IFieldDefinitionCollection Fields { get; }
		/// <summary>
		/// Gets a value indicating if the type is public.
		/// </summary>
		bool IsPublic { get; }
		IFunctionDefinitionCollection Methods { get; }
		ITypeDefinitionCollection NestedTypes { get; }
		/// <summary>
		/// Gets the range in the text where the type is defined.
		/// </summary>
		/// <remarks>The text range that represents the entire type definition, including the body.</remarks>
		TextRange TextRange { get; }
	}
}
