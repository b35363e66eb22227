using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Languages.Python.Reflection;

namespace QuaneniaSoftware.Internal {
	/// <summary>Provides reflection information for a module or type function.</summary>
	/// <remarks>This type supports the UI infrastructure and is not intended to be used directly from your code.</remarks>
	internal class FunctionDefinition : IFunctionDefinition {

		internal IModuleReference moduleReference;
		internal ITypeDefinition declaringType;
		internal string docstring;
		internal bool isClassMethod;
		internal bool isStaticMethod;
		internal string name;
		internal IParameterDefinitionCollection parameters;
		internal ITypeDefinition returnType;
		/// <summary>
		/// Both ranges start as TextRange.Deleted, meaning no source location is known until one is
		/// assigned.
		/// </summary>
		internal TextRange returnTypeExpressionRange = TextRange.Deleted;
		internal TextRange textRange = TextRange.Deleted;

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
		public string Docstring {
			get {
				return docstring;
			}
		}

		/// <summary>Gets whether the method is a class method.</summary>
		/// <value><see langword="true"/> if the method is a class method; otherwise, <see langword="false"/>.</value>
		public bool IsClassMethod {
			get {
				return isClassMethod;
			}
		}

		/// <summary>Gets whether the function is declared as a module or type method.</summary>
		/// <value><see langword="true"/> if the function is declared as a module or type method; otherwise, <see langword="false"/> if the function is declared at the module level.</value>
		public bool IsMethod {
			get {
				// A function is a method exactly when it has a declaring type, with no separate
				// flag to keep in sync.
				return declaringType != null;
			}
		}

		/// <summary>Gets whether the definition exposes public visibility.</summary>
		/// <value><see langword="true"/> if the definition exposes public visibility; otherwise, <see langword="false"/>.</value>
		public bool IsPublic {
			get {
				// Visibility is taken from the name alone, so renaming a function changes
				// IsPublic.
				return ValidationHelpers.IsNotPrefixed(name);
			}
		}

		/// <summary>Gets whether the function is a static method.</summary>
		/// <value><see langword="true"/> if the function is a static method; otherwise, <see langword="false"/>.</value>
		public bool IsStaticMethod {
			get {
				return isStaticMethod;
			}
		}

		/// <summary>Gets the definition's name.</summary>
		/// <value>The definition's name.</value>
		public string Name {
			get {
				return name;
			}
		}

		/// <summary>Gets the parameters for the function.</summary>
		/// <value>An <see cref="IParameterDefinitionCollection"/> instance.</value>
		public IParameterDefinitionCollection Parameters {
			get {
				// A missing parameter list reads as the shared empty collection, never null, so
				// Count is always safe to read.
				return parameters ?? ParameterDefinitionCollection.Empty;
			}
		}

		/// <summary>Gets the <see cref="ITypeDefinition"/> returned by the function.</summary>
		/// <value>A <see cref="ITypeDefinition"/> describing the return type; this value may not be inferred from code logic and will be <see langword="null"/> (<b>Nothing</b> in Visual Basic) if the type cannot be determined.</value>
		public ITypeDefinition ReturnType {
			get {
				return returnType;
			}
		}

		/// <summary>Gets the text range of the return type expression, described as a range of absolute offsets in the source text.</summary>
		/// <value>The text range of the return type expression, described as a range of absolute offsets in the source text.</value>
		public TextRange ReturnTypeExpressionTextRange {
			get {
				return returnTypeExpressionRange;
			}
		}

		/// <summary>Gets the text range of the definition.</summary>
		/// <value>The text range of the definition.</value>
		public TextRange TextRange {
			get {
				return textRange;
			}
		}

		/// <summary>Returns a string that represents the current object.</summary>
		/// <returns>A string that represents the current object.</returns>
		public override string ToString() {
			// For a function f with two parameters this yields "def f(...2)()", and with none it
			// yields "def f()".
			StringBuilder buf = new StringBuilder();
			buf.Append("def ");
			buf.Append(this.Name);
			if (this.Parameters.Count > 0) {
				buf.Append("(...");
				buf.Append(this.Parameters.Count);
				buf.Append(')');
			}
			buf.Append("()");
			return buf.ToString();
		}
	}
}
