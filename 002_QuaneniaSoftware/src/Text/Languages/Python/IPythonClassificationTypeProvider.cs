using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Implementation;
using System;
using System.CodeDom.Compiler;
using QuaneniaSoftware.Text.Utility;
using System.Diagnostics.CodeAnalysis;
using QuaneniaSoftware.Text.Parsing.LLParser;

namespace QuaneniaSoftware.Text.Languages.Python {
	/// <summary>
	/// A collection of classification type identifiers.
	/// </summary>
	[GeneratedCode("LanguageDesigner", "14.1.602.0")]
	public interface IPythonClassificationTypeProvider {
		/// <summary>
		/// Gets the classification type for the LangPythonLexer state Comment area.
		/// </summary>
		IClassificationType Comment { get; }

		/// <summary>
		/// Gets the classification type for the LangPythonLexer state Identifier area.
		/// </summary>
		IClassificationType Identifier { get; }

		/// <summary>
		/// Gets the classification type for the LangPythonLexer state Keyword area.
		/// </summary>
		IClassificationType Keyword { get; }

		/// <summary>
		/// Gets the classification type for the LangPythonLexer state Number area.
		/// </summary>
		IClassificationType Number { get; }

		/// <summary>
		/// Gets the classification type for the LangPythonLexer state Operator area.
		/// </summary>
		IClassificationType Operator { get; }

		/// <summary>
		/// Gets the classification type for the LangPythonLexer state Punctuation area.
		/// </summary>
		IClassificationType Punctuation { get; }

		/// <summary>
		/// Gets the classification type for the LangPythonLexer state Identifier area that represents a special Python identifier such as <c>id</c> or <c>super</c>.
		/// </summary>
		IClassificationType PythonSystemIdentifier { get; }

		/// <summary>
		/// Gets the classification type for the LangPythonLexer state String area.
		/// </summary>
		IClassificationType String { get; }

	}
}
