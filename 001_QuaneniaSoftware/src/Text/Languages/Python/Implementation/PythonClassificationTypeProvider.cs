using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Windows.Media;
using QuaneniaSoftware;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Implementation;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Lexing;
using QuaneniaSoftware.Text.Languages.Python;
using QuaneniaSoftware.Text.Languages.Python.Implementation;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.Highlighting;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.Highlighting.Implementation;
using QuaneniaSoftware.Windows.Media;

namespace QuaneniaSoftware.Text.Languages.Python.Implementation {

	/// <summary>
	/// Provides the Python language's classification types.
	/// </summary>
	[GeneratedCode("LanguageDesigner", "14.1.602.0")]
	public class PythonClassificationTypeProvider : IPythonClassificationTypeProvider {
		
		private BuiltInClassificationTypeProvider builtInClassificationTypeProvider;
		private IClassificationType pythonSystemIdentifier;
		private readonly IHighlightingStyleRegistry registry;
		
		/// <summary>
		/// Initializes a new instance of the PythonClassificationTypeProvider class.
		/// </summary>
		public PythonClassificationTypeProvider(): this(null) {}
		
		/// <summary>
		/// Initializes a new instance of the PythonClassificationTypeProvider class.
		/// </summary>
		/// <param name="targetRegistry">The target highlighting style registry where classification types will be registered.</param>
		public PythonClassificationTypeProvider(IHighlightingStyleRegistry targetRegistry) {
			this.registry = (targetRegistry != null) ? targetRegistry : AmbientHighlightingStyleRegistry.Instance;
			this.builtInClassificationTypeProvider = new BuiltInClassificationTypeProvider(this.registry);
		}
		
		/// <summary>
		/// Initializes the specified classification type.
		/// </summary>
		/// <param name="key">The string key that identifies the classification type.</param>
		/// <param name="name">The display name of the classification type.</param>
		/// <param name="lightForeground">The foreground in the light color palette.</param>
		/// <param name="darkForeground">The foreground in the dark color palette.</param>
		/// <returns>The <see cref="IClassificationType"/> that was created and initialized.</returns>
		private IClassificationType InitializeClassificationType(string key, string name, Color? lightForeground, Color? darkForeground) {
			if (lightForeground != null) (this.registry.LightColorPalette ?? this.registry.CurrentColorPalette)?.SetForeground(key, lightForeground);
			if (darkForeground != null) this.registry.DarkColorPalette?.SetForeground(key, darkForeground);
			var classificationType = new ClassificationType(key, name);
			var defaultStyle = new HighlightingStyle();
			this.registry.Register(classificationType, defaultStyle);
			return classificationType;
		}
		
		/// <summary>
		/// Gets a classification type that represents a comment.
		/// </summary>
		public IClassificationType Comment {
			get {
				return this.builtInClassificationTypeProvider.Comment;
			}
		}
		
		/// <summary>
		/// Gets a classification type that represents an identifier.
		/// </summary>
		public IClassificationType Identifier {
			get {
				return this.builtInClassificationTypeProvider.Identifier;
			}
		}
		
		/// <summary>
		/// Gets a classification type that represents a keyword.
		/// </summary>
		public IClassificationType Keyword {
			get {
				return this.builtInClassificationTypeProvider.Keyword;
			}
		}
		
		/// <summary>
		/// Gets a classification type that represents a number.
		/// </summary>
		public IClassificationType Number {
			get {
				return this.builtInClassificationTypeProvider.Number;
			}
		}
		
		/// <summary>
		/// Gets a classification type that represents an operator.
		/// </summary>
		public IClassificationType Operator {
			get {
				return this.builtInClassificationTypeProvider.Operator;
			}
		}
		
		/// <summary>
		/// Gets a classification type that represents punctuation.
		/// </summary>
		public IClassificationType Punctuation {
			get {
				return this.builtInClassificationTypeProvider.Punctuation;
			}
		}
		
		/// <summary>
		/// Gets a classification type for the PythonSystemIdentifier lexical element.
		/// </summary>
		public IClassificationType PythonSystemIdentifier {
			get {
				const string key = "PythonSystemIdentifier";
				return (this.pythonSystemIdentifier ?? (this.pythonSystemIdentifier = (this.registry.GetClassificationType(key) ?? 
					InitializeClassificationType(
						key, 
						"System identifier", 
						UIColor.FromWebColor("#6464FF"), 
						UIColor.FromWebColor("#7676FF"))
					)));
			}
		}
		
		/// <summary>
		/// Gets a classification type that represents a string.
		/// </summary>
		public IClassificationType String {
			get {
				return this.builtInClassificationTypeProvider.String;
			}
		}
		
		/// <summary>
		/// Gets the highlighting style registry where classification types are registered.
		/// </summary>
		public IHighlightingStyleRegistry Registry {
			get {
				return this.registry;
			}
		}
		
		/// <summary>
		/// Registers and gets all classification types.
		/// </summary>
		/// <returns>An IList containing all classification types.</returns>
		public IEnumerable<IClassificationType> RegisterAll() {
			return new IClassificationType[] {
				this.Comment,
				this.Identifier,
				this.Keyword,
				this.Number,
				this.Operator,
				this.Punctuation,
				this.PythonSystemIdentifier,
				this.String
				};
		}
		
	}

}
