using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Languages.Python.Reflection;

namespace QuaneniaSoftware.Internal {

	/// <summary>Provides reflection information for a module field.</summary>
	/// <remarks>This type supports the UI infrastructure and is not intended to be used directly from your code.</remarks>
	internal class FieldDefinition : IFieldDefinition {

		/// <summary>
		/// These fields are filled in directly by code in the same assembly; the properties below
		/// only expose them and never validate them.
		/// </summary>
		internal IModuleReference moduleReference;
		internal ITypeDefinition declaringType;
		internal bool isStatic;
		internal string name;
		internal ITypeDefinition type;
		/// <summary>
		/// TextRange.Deleted stands for an unknown type expression range until a value is assigned;
		/// callers see it, not a default range, when no annotation was recorded.
		/// </summary>
		internal TextRange typeExpressionRange = TextRange.Deleted;

		/// <summary>Gets the referenced module in which the definition is declared.</summary>
		/// <value>An <see cref="IModuleReference"/> instance.</value>
		public IModuleReference DeclaringModule {
			get {
				return moduleReference;
			}
		}

		/// <summary>Gets the <see cref="ITypeDefinition"/> in which the definition is declared, if any.</summary>
		/// <value>The <see cref="ITypeDefinition"/> in which the definition is declared, if any; otherwise, <see langword="null"/> (<b>Nothing</b> in Visual Basic).</value>
		public ITypeDefinition DeclaringType {
			get {
				return declaringType;
			}
		}

		/// <summary>Gets the docstring.</summary>
		/// <value>A <see cref="string"/> containing the docstring if there is one; otherwise, <see langword="null"/> (<b>Nothing</b> in Visual Basic).</value>
		public virtual string Docstring {
			get {
				// This base type never holds a docstring, so this always returns null unless a
				// derived type overrides it.
				return null;
			}
		}

		/// <summary>Gets whether the definition exposes public visibility.</summary>
		/// <value><see langword="true"/> if the definition exposes public visibility; otherwise, <see langword="false"/>.</value>
		public bool IsPublic {
			get {
				// Visibility comes from the name alone, so renaming a field changes IsPublic with
				// no other state involved.
				return ValidationHelpers.IsNotPrefixed(name);
			}
		}

		/// <summary>Gets a value indicating whether the field is associated with the type rather than an instance of the type.</summary>
		/// <value><see langword="true"/> if the field is associated with the type rather than an instance of the type; <see langword="false"/> if the field is associated with an instance of the type.</value>
		public bool IsStatic {
			get {
				return isStatic;
			}
		}

		/// <summary>Gets the definition's name.</summary>
		/// <value>The definition's name.</value>
		public string Name {
			get {
				return name;
			}
		}

		/// <summary>Returns a string that represents the current object.</summary>
		/// <returns>A string that represents the current object.</returns>
		public override string ToString() {
			// The name is wrapped in parentheses, so a field named x shows as "(x)" and a null
			// name shows as "()".
			StringBuilder sb = new StringBuilder();
			sb.Append('(');
			sb.Append(this.Name);
			sb.Append(')');
			return sb.ToString();
		}

		/// <summary>Gets the definition of the field's type.</summary>
		/// <value>A definition of the field's type; this is <see langword="null"/> (<b>Nothing</b> in Visual Basic) if the type is not known.</value>
		public ITypeDefinition Type { 
			get {
				return type;
			}
		}

		/// <summary>Gets the text range of the field's type expression, described as a range of absolute offsets in the source text.</summary>
		/// <value>The text range of the field's type expression, described as a range of absolute offsets in the source text.</value>
		public TextRange TypeExpressionTextRange {
			get {
				return typeExpressionRange;
			}
		}
	}
}
