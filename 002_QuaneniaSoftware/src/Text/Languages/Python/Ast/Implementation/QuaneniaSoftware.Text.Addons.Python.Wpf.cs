#define CODE_ANALYSIS
namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Text;
	using System.Diagnostics.CodeAnalysis;
	using QuaneniaSoftware.Text;
	using QuaneniaSoftware.Text.Parsing;
	using QuaneniaSoftware.Text.Parsing.Implementation;
	
	/// <summary>
	/// Represents a unary operator expression.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("LanguageDesigner", "14.2.610.0")]
	public class UnaryOperatorExpression : Expression {
		private Expression childExpression;
		private OperatorKind @operator;
		
		/// <summary>
		/// Gets a unique ID for the specific <see cref="IAstNode"/> type.
		/// </summary>
		/// <value>A unique ID for the specific <see cref="IAstNode"/> type.</value>
		public override int Id { get { return 14057; } }
		
		/// <summary>
		/// Gets or sets the expression.
		/// </summary>
		/// <value>The expression.</value>
		public Expression ChildExpression {
			get { return this.childExpression; }
			set {
				// This is a reference comparison. Assigning the same node again changes nothing,
				// and null is accepted to clear the child.
				if (this.childExpression != value) {
					this.childExpression = value;
				}
			}
		}
		
		/// <summary>
		/// Gets or sets the operator kind.
		/// </summary>
		/// <value>The operator kind.</value>
		public OperatorKind Operator {
			get { return this.@operator; }
			set {
				// This is a plain value store. The operator is not a child node, so it does not
				// affect enumeration.
				this.@operator = value;
			}
		}

		#region Methods

		/// <summary>
		/// Provides an <see cref="IEnumerator{T}"/> to enumerate child <see cref="IAstNode"/> objects. Overrides can optimize this since this default implementation will perform iterator allocation.
		/// </summary>
		/// <returns>An <see cref="IEnumerator{T}"/> to enumerate child <see cref="IAstNode"/> objects.</returns>
		protected override IEnumerator<IAstNode> GetChildrenEnumerator() {
			// Base-class children are yielded before this node's own, so a walker sees inherited
			// children first. A null base enumerator is allowed and simply adds nothing.
			IEnumerator<IAstNode> baseEnumerator = base.GetChildrenEnumerator();
			if (baseEnumerator != null)
				while (baseEnumerator.MoveNext())
					yield return baseEnumerator.Current;

			// A unary expression with no operand yet adds no child. Null is never yielded, so
			// walkers need no null checks.
			if (this.childExpression != null) yield return this.childExpression;
		}
		
		#endregion
	}
}

namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Text;
	using System.Diagnostics.CodeAnalysis;
	using QuaneniaSoftware.Text;
	using QuaneniaSoftware.Text.Parsing;
	using QuaneniaSoftware.Text.Parsing.Implementation;
	
	/// <summary>
	/// Represents a while statement.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("LanguageDesigner", "21.1.2.0")]
	public class WhileStatement : Statement {
		private Expression conditionExpression;
		private Statement elseStatement;
		private Statement loopStatement;
		
		/// <summary>
		/// Gets a unique ID for the specific <see cref="IAstNode"/> type.
		/// </summary>
		/// <value>A unique ID for the specific <see cref="IAstNode"/> type.</value>
		public override int Id { get { return 14058; } }
		
		/// <summary>
		/// Gets or sets the condition expression.
		/// </summary>
		/// <value>The condition expression.</value>
		public Expression ConditionExpression {
			get { return this.conditionExpression; }
			set {
				// This is a reference comparison. Null is accepted and removes the condition from
				// the child list.
				if (this.conditionExpression != value) {
					this.conditionExpression = value;
				}
			}
		}
		
		/// <summary>
		/// Gets or sets the optional else statement.
		/// </summary>
		/// <value>The optional else statement.</value>
		public Statement ElseStatement {
			get { return this.elseStatement; }
			set {
				// Null means the loop has no else block. The node is then omitted from the
				// children.
				if (this.elseStatement != value) {
					this.elseStatement = value;
				}
			}
		}
		
		/// <summary>
		/// Gets or sets the loop statement.
		/// </summary>
		/// <value>The loop statement.</value>
		public Statement LoopStatement {
			get { return this.loopStatement; }
			set {
				// This is a reference comparison. Null removes the body from the child list.
				if (this.loopStatement != value) {
					this.loopStatement = value;
				}
			}
		}

		#region Methods

		/// <summary>
		/// Provides an <see cref="IEnumerator{T}"/> to enumerate child <see cref="IAstNode"/> objects. Overrides can optimize this since this default implementation will perform iterator allocation.
		/// </summary>
		/// <returns>An <see cref="IEnumerator{T}"/> to enumerate child <see cref="IAstNode"/> objects.</returns>
		protected override IEnumerator<IAstNode> GetChildrenEnumerator() {
			// Base-class children come first. A null base enumerator is allowed and adds nothing.
			IEnumerator<IAstNode> baseEnumerator = base.GetChildrenEnumerator();
			if (baseEnumerator != null)
				while (baseEnumerator.MoveNext())
					yield return baseEnumerator.Current;

			// The order here is the source order of a while loop: condition, then body, then the
			// optional else block. Reordering these lines would change the order in which walkers
			// visit the parts.
			if (this.conditionExpression != null) yield return this.conditionExpression;
			// The loop body comes after the condition and before the else block, as it does in the
			// source text.
			if (this.loopStatement != null) yield return this.loopStatement;
			// The else block is optional. When it is absent, only the condition and body are
			// listed.
			if (this.elseStatement != null) yield return this.elseStatement;
		}
		
		#endregion
	}
}

namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Text;
	using System.Diagnostics.CodeAnalysis;
	using QuaneniaSoftware.Text;
	using QuaneniaSoftware.Text.Parsing;
	using QuaneniaSoftware.Text.Parsing.Implementation;
	
	/// <summary>
	/// Represents a with statement.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("LanguageDesigner", "21.1.2.0")]
	public class WithStatement : Statement {
		private Statement childStatement;
		private Expression contextExpression;
		private bool isAsync;
		private Expression targetExpression;
		
		/// <summary>
		/// Gets a unique ID for the specific <see cref="IAstNode"/> type.
		/// </summary>
		/// <value>A unique ID for the specific <see cref="IAstNode"/> type.</value>
		public override int Id { get { return 14059; } }
		
		/// <summary>
		/// Gets or sets the child statement.
		/// </summary>
		/// <value>The child statement.</value>
		public Statement ChildStatement {
			get { return this.childStatement; }
			set {
				// Null removes the body from the child list.
				if (this.childStatement != value) {
					this.childStatement = value;
				}
			}
		}
		
		/// <summary>
		/// Gets or sets the context expression.
		/// </summary>
		/// <value>The context expression.</value>
		public Expression ContextExpression {
			get { return this.contextExpression; }
			set {
				// This is a reference comparison. Null removes the context from the child list.
				if (this.contextExpression != value) {
					this.contextExpression = value;
				}
			}
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether this is an async statement.
		/// </summary>
		/// <value><c>true</c> if this is an async statement; otherwise, <c>false</c>.</value>
		public bool IsAsync {
			get { return this.isAsync; }
			set {
				// This is a flag only. It does not change which children are listed.
				this.isAsync = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the target expression.
		/// </summary>
		/// <value>The target expression.</value>
		public Expression TargetExpression {
			get { return this.targetExpression; }
			set {
				// Null means there is no "as" target, and the node is omitted from the children.
				if (this.targetExpression != value) {
					this.targetExpression = value;
				}
			}
		}

		#region Methods

		/// <summary>
		/// Provides an <see cref="IEnumerator{T}"/> to enumerate child <see cref="IAstNode"/> objects. Overrides can optimize this since this default implementation will perform iterator allocation.
		/// </summary>
		/// <returns>An <see cref="IEnumerator{T}"/> to enumerate child <see cref="IAstNode"/> objects.</returns>
		protected override IEnumerator<IAstNode> GetChildrenEnumerator() {
			// Base-class children come first. A null base enumerator is allowed and adds nothing.
			IEnumerator<IAstNode> baseEnumerator = base.GetChildrenEnumerator();
			if (baseEnumerator != null)
				while (baseEnumerator.MoveNext())
					yield return baseEnumerator.Current;

			// The children follow the source order of a with statement: the context expression,
			// then the optional target after "as", then the body. Any missing part is skipped
			// rather than yielded as null.
			if (this.contextExpression != null) yield return this.contextExpression;
			// When the with statement has no "as" clause, the target is null and the body directly
			// follows the context.
			if (this.targetExpression != null) yield return this.targetExpression;
			// The body is listed last, after the header parts.
			if (this.childStatement != null) yield return this.childStatement;
		}
		
		#endregion
	}
}

namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Text;
	using System.Diagnostics.CodeAnalysis;
	using QuaneniaSoftware.Text;
	using QuaneniaSoftware.Text.Parsing;
	using QuaneniaSoftware.Text.Parsing.Implementation;
	
	/// <summary>
	/// Represents a yield expression.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("LanguageDesigner", "14.2.610.0")]
	public class YieldExpression : Expression {
		private Expression childExpression;
		private bool useSubiterator;
		
		/// <summary>
		/// Gets a unique ID for the specific <see cref="IAstNode"/> type.
		/// </summary>
		/// <value>A unique ID for the specific <see cref="IAstNode"/> type.</value>
		public override int Id { get { return 14060; } }
		
		/// <summary>
		/// Gets or sets the expression.
		/// </summary>
		/// <value>The expression.</value>
		public Expression ChildExpression {
			get { return this.childExpression; }
			set {
				// Null represents a bare yield with no value.
				if (this.childExpression != value) {
					this.childExpression = value;
				}
			}
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether to use a subiterator.
		/// </summary>
		/// <value><c>true</c> if to use a subiterator; otherwise, <c>false</c>.</value>
		public bool UseSubiterator {
			get { return this.useSubiterator; }
			set {
				// This is a flag only. It does not change which children are listed.
				this.useSubiterator = value;
			}
		}

		#region Methods

		/// <summary>
		/// Provides an <see cref="IEnumerator{T}"/> to enumerate child <see cref="IAstNode"/> objects. Overrides can optimize this since this default implementation will perform iterator allocation.
		/// </summary>
		/// <returns>An <see cref="IEnumerator{T}"/> to enumerate child <see cref="IAstNode"/> objects.</returns>
		protected override IEnumerator<IAstNode> GetChildrenEnumerator() {
			// Base-class children come first. A null base enumerator is allowed and adds nothing.
			IEnumerator<IAstNode> baseEnumerator = base.GetChildrenEnumerator();
			if (baseEnumerator != null)
				while (baseEnumerator.MoveNext())
					yield return baseEnumerator.Current;

			// A bare yield has no child expression, so it lists no child of its own.
			// UseSubiterator is a flag and never appears as a child.
			if (this.childExpression != null) yield return this.childExpression;
		}
		
		#endregion
	}
}

namespace QuaneniaSoftware.Products.Text.Addons.Python {
	/// <summary>
	///   A strongly-typed resource class, for looking up localized strings, etc.
	/// </summary>
	// This class was auto-generated by the StronglyTypedResourceBuilder
	// class via a tool like ResGen or Visual Studio.
	// To add or remove a member, edit your .ResX file then rerun ResGen
	// with the /str option, or rebuild your VS project.
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	public class Resources {
		
		private static global::System.Resources.ResourceManager resourceman;
		
		private static global::System.Globalization.CultureInfo resourceCulture;
		
		[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal Resources() {
		}
		
		/// <summary>
		///   Returns the cached ResourceManager instance used by this class.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public static global::System.Resources.ResourceManager ResourceManager {
			get {
				// The manager is created on first access and then reused for all later lookups.
				if (object.ReferenceEquals(resourceman, null)) {
					// The base name must match the embedded resource name in this assembly. If it
					// does not match, every lookup below fails when it runs, not at build time.
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("QuaneniaSoftware.Products.Text.Addons.Python.Resources", typeof(Resources).Assembly);
					resourceman = temp;
				}
				return resourceman;
			}
		}
		
		/// <summary>
		///   Overrides the current thread's CurrentUICulture property for all
		///   resource lookups using this strongly typed resource class.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public static global::System.Globalization.CultureInfo Culture {
			get {
				// While this stays null, lookups use the current thread's UI culture.
				return resourceCulture;
			}
			set {
				// Setting a culture here affects every property of this class in every thread,
				// because the field is static.
				resourceCulture = value;
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Missing closing quote..
		/// </summary>
		public static string ParseErrorMissingClosingQuote {
			get {
				// GetString returns null when the key is not found for the culture or its
				// fallbacks. Each key string must match its resource name exactly.
				return ResourceManager.GetString("ParseErrorMissingClosingQuote", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Missing method parameter..
		/// </summary>
		public static string ParseErrorMissingMethodParameter {
			get {
				return ResourceManager.GetString("ParseErrorMissingMethodParameter", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to dedent error.
		/// </summary>
		public static string PythonDedentErrorAlias {
			get {
				return ResourceManager.GetString("PythonDedentErrorAlias", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to document end error.
		/// </summary>
		public static string PythonDocumentEndErrorAlias {
			get {
				return ResourceManager.GetString("PythonDocumentEndErrorAlias", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to expression error.
		/// </summary>
		public static string PythonExpressionErrorAlias {
			get {
				return ResourceManager.GetString("PythonExpressionErrorAlias", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to identifier error.
		/// </summary>
		public static string PythonIdentifierErrorAlias {
			get {
				return ResourceManager.GetString("PythonIdentifierErrorAlias", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to indent error.
		/// </summary>
		public static string PythonIndentErrorAlias {
			get {
				return ResourceManager.GetString("PythonIndentErrorAlias", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to keyword error.
		/// </summary>
		public static string PythonKeywordErrorAlias {
			get {
				return ResourceManager.GetString("PythonKeywordErrorAlias", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to binary integer error.
		/// </summary>
		public static string PythonLiteralBinaryIntegerErrorAlias {
			get {
				return ResourceManager.GetString("PythonLiteralBinaryIntegerErrorAlias", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to bytes error.
		/// </summary>
		public static string PythonLiteralBytesErrorAlias {
			get {
				return ResourceManager.GetString("PythonLiteralBytesErrorAlias", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to decimal integer error.
		/// </summary>
		public static string PythonLiteralDecimalIntegerErrorAlias {
			get {
				return ResourceManager.GetString("PythonLiteralDecimalIntegerErrorAlias", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to double-quoted string error.
		/// </summary>
		public static string PythonLiteralDoubleQuoteStringErrorAlias {
			get {
				return ResourceManager.GetString("PythonLiteralDoubleQuoteStringErrorAlias", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to hexadecimal integer error.
		/// </summary>
		public static string PythonLiteralHexadecimalIntegerErrorAlias {
			get {
				return ResourceManager.GetString("PythonLiteralHexadecimalIntegerErrorAlias", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to imaginary error.
		/// </summary>
		public static string PythonLiteralImaginaryErrorAlias {
			get {
				return ResourceManager.GetString("PythonLiteralImaginaryErrorAlias", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to octal integer error.
		/// </summary>
		public static string PythonLiteralOctalIntegerErrorAlias {
			get {
				return ResourceManager.GetString("PythonLiteralOctalIntegerErrorAlias", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to real error.
		/// </summary>
		public static string PythonLiteralRealErrorAlias {
			get {
				return ResourceManager.GetString("PythonLiteralRealErrorAlias", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to single-quoted string error.
		/// </summary>
		public static string PythonLiteralSingleQuoteStringErrorAlias {
			get {
				return ResourceManager.GetString("PythonLiteralSingleQuoteStringErrorAlias", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to new-line error.
		/// </summary>
		public static string PythonNewlineErrorAlias {
			get {
				return ResourceManager.GetString("PythonNewlineErrorAlias", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to operator error.
		/// </summary>
		public static string PythonOperatorErrorAlias {
			get {
				return ResourceManager.GetString("PythonOperatorErrorAlias", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to punctuation error.
		/// </summary>
		public static string PythonPunctuationErrorAlias {
			get {
				return ResourceManager.GetString("PythonPunctuationErrorAlias", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to statement error.
		/// </summary>
		public static string PythonStatementErrorAlias {
			get {
				return ResourceManager.GetString("PythonStatementErrorAlias", resourceCulture);
			}
		}

		/// <summary>
		///   Looks up a localized string similar to try statement end error.
		/// </summary>
		public static string PythonTryStatementEndErrorAlias {
			get {
				return ResourceManager.GetString("PythonTryStatementEndErrorAlias", resourceCulture);
			}
		}
	}
}

namespace QuaneniaSoftware.Products.Text.Addons.Python {
	
	/// <summary>
	/// Provides an API to lookup resource.
	/// </summary>
	public sealed class SR : SRTextBase {

		//
		// define the singleton object
		//
		private static volatile SR sr;
		
		/// <summary>
		/// Instantiates the singleton object.
		/// </summary>
		private SR() {}
		
		#region Singleton

		/// <summary>
		/// Returns the singleton object.
		/// </summary>
		static private SR lookup {
			// Every static member forwards to this one instance, so custom strings set through any
			// of them are shared across the process.
			get {
				// The single instance is created on the first call to any static member.
				if (sr == null) {
					sr = new SR();
				}
				return sr;
			}
		}
		
		#endregion

		/// <summary>
		/// Clears the custom strings.
		/// </summary>
		static public void ClearCustomStrings() { lookup.ClearCustomStringsCore(); }
		
		/// <summary>
		/// Gets whether the custom string with the specified name exists.
		/// </summary>
		/// <param name="name">The name to search for.</param>
		/// <returns>True if the custom string exits; otherwise, false.</returns>
		static public bool ContainsCustomString(string name) { return lookup.ContainsCustomStringCore(name); }

		/// <summary>
		/// Returns the custom string for the specified name.
		/// </summary>
		/// <param name="name">The name to search for.</param>
		/// <returns>The custom string if found; otherwise null.</returns>
		static public string GetCustomString(string name) { return lookup.GetCustomStringCore(name); }
		
		/// <summary>
		/// Returns the string for the specified name.
		/// </summary>
		/// <param name="name">The name to search for.</param>
		/// <returns>The string if found; otherwise null.</returns>
		static public string GetString(string name) { return lookup.GetStringCore(name, null); }
		
		/// <summary>
		/// Returns the string for the specified name.
		/// </summary>
		/// <param name="name">The name to search for.</param>
		/// <returns>The string if found; otherwise null.</returns>
		static public string GetString(SRName name) { return SR.GetString(name.ToString()); }
		
		/// <summary>
		/// Returns a string and formats it with the specified parameters.
		/// </summary>
		/// <param name="name">The string to search for.</param>
		/// <param name="args">The formatting parameters.</param>
		/// <returns>The string if found; otherwise null.</returns>
		static public string GetString(string name, params object[] args) { return lookup.GetStringCore(name, args); }
		
		/// <summary>
		/// Returns a string and formats it with the specified parameters.
		/// </summary>
		/// <param name="name">The string to search for.</param>
		/// <param name="args">The formatting parameters.</param>
		/// <returns>The string if found; otherwise null.</returns>
		static public string GetString(SRName name, params object[] args) { return SR.GetString(name.ToString(), args); }
		
		/// <summary>
		/// Removes the specified custom string.
		/// </summary>
		/// <param name="name">The custom string name to remove.</param>
		static public void RemoveCustomString(string name) {
			// Removing a custom string makes later lookups of that name fall back to the resource
			// text.
			lookup.RemoveCustomStringCore(name);
		}
		
		/// <summary>
		/// Returns the ResourceManager to use in GetString operations if a Custom string or Fallback implementation is not found.
		/// </summary>
		/// <returns>The ResourceManager to use in GetString operations if a Custom string or Fallback implementation is not found.</returns>
		public override global::System.Resources.ResourceManager ResourceManager { get { return Resources.ResourceManager; } }
		
		/// <summary>
		/// Sets a custom string value.
		/// </summary>
		/// <param name="name">The custom string name to set.</param>
		/// <param name="value">The value of the custom string.</param>
		static public void SetCustomString(string name, string value) { lookup.SetCustomStringCore(name, value); }
		
	}
}
