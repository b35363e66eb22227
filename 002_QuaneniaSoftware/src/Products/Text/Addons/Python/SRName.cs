using System;
using System.Diagnostics.CodeAnalysis;

namespace QuaneniaSoftware.Products.Text.Addons.Python
{
	/// <summary>Represents an enumeration of dynamically string resources.</summary>
	/// <remarks>Any <c>CA1720:IdentifiersShouldNotContainTypeNames</c> message can be safely suppressed.</remarks>
	public enum SRName
	{
		/// <summary>Looks up a localized string similar to Missing closing quote.</summary>
		ParseErrorMissingClosingQuote,
		/// <summary>Looks up a localized string similar to Missing method parameter.</summary>
		ParseErrorMissingMethodParameter,
		/// <summary>Looks up a localized string similar to Invalid dedent.</summary>
		[SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Dedent")]
		PythonDedentErrorAlias,
		/// <summary>Looks up a localized string similar to End of document expected.</summary>
		PythonDocumentEndErrorAlias,
		/// <summary>Looks up a localized string similar to Expression expected.</summary>
		PythonExpressionErrorAlias,
		/// <summary>Looks up a localized string similar to Identifier expected.</summary>
		PythonIdentifierErrorAlias,
		/// <summary>Looks up a localized string similar to Binary integer literal expected.</summary>
		PythonLiteralBinaryIntegerErrorAlias,
		/// <summary>Looks up a localized string similar to Bytes literal expected.</summary>
		PythonLiteralBytesErrorAlias,
		/// <summary>Looks up a localized string similar to Decimal integer literal expected.</summary>
		PythonLiteralDecimalIntegerErrorAlias,
		/// <summary>Looks up a localized string similar to Double-quoted string literal expected.</summary>
		PythonLiteralDoubleQuoteStringErrorAlias,
		/// <summary>Looks up a localized string similar to Hexadecimal integer literal expected.</summary>
		PythonLiteralHexadecimalIntegerErrorAlias,
		/// <summary>Looks up a localized string similar to Imaginary real literal expected.</summary>
		PythonLiteralImaginaryErrorAlias,
		/// <summary>Looks up a localized string similar to Invalid indent.</summary>
		PythonIndentErrorAlias,
		/// <summary>Looks up a localized string similar to Octal integer literal expected.</summary>
		PythonLiteralOctalIntegerErrorAlias,
		/// <summary>Looks up a localized string similar to Real literal expected.</summary>
		PythonLiteralRealErrorAlias,
		/// <summary>Looks up a localized string similar to Single-quoted string literal expected.</summary>
		PythonLiteralSingleQuoteStringErrorAlias,
		/// <summary>Looks up a localized string similar to Keyword expected: &apos;{0}&apos;.</summary>
		PythonKeywordErrorAlias,
		/// <summary>Looks up a localized string similar to End of line expected.</summary>
		[SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "Newline")]
		PythonNewlineErrorAlias,
		/// <summary>Looks up a localized string similar to Operator expected: &apos;{0}&apos;.</summary>
		PythonOperatorErrorAlias,
		/// <summary>Looks up a localized string similar to Punctuation expected: &apos;{0}&apos;.</summary>
		PythonPunctuationErrorAlias,
		/// <summary>Looks up a localized string similar to Statement expected.</summary>
		PythonStatementErrorAlias,
		/// <summary>Looks up a localized string similar to End of try statement expected.</summary>
		PythonTryStatementEndErrorAlias,
	}
}
