using System.Diagnostics.CodeAnalysis;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.LLParser;
using QuaneniaSoftware.Text.Utility;

namespace QuaneniaSoftware.Text.Languages.Python.Ast
{
	/// <summary>
	/// Represents a kind of literal expression.
	/// </summary>
	public enum LiteralExpressionKind
	{
		/// <summary>
		/// The literal expression is an empty reference.
		/// </summary>
		None,
		/// <summary>
		/// The literal expression is a binary integer literal.
		/// </summary>
		BinaryInteger,
		/// <summary>
		/// The literal expression is a Bytes string.
		/// </summary>
		Bytes,
		/// <summary>
		/// The literal expression is a concatenated string combining double-quote, single-quote, long, and non-long strings.
		/// </summary>
		ConcatenatedString,
		/// <summary>
		/// The literal expression is a decimal integer literal.
		/// </summary>
		DecimalInteger,
		/// <summary>
		/// The literal expression is a string starting and ending with a double-quote (<c>"""</c>) and is allowed to span multiple lines.
		/// </summary>
		DoubleQuoteLongString,
		/// <summary>
		/// The literal expression is a string starting and ending with a double-quote (<c>"</c>) and is not allowed to span multiple lines.
		/// </summary>
		DoubleQuoteString,
		/// <summary>
		/// The literal expression is a hexadecimal integer literal.
		/// </summary>
		HexadecimalInteger,
		/// <summary>
		/// The literal expression is an imaginary literal.
		/// </summary>
		Imaginary,
		/// <summary>
		/// The literal expression is an octal integer literal.
		/// </summary>
		OctalInteger,
		/// <summary>
		/// The literal expression is a real literal.
		/// </summary>
		Real,
		/// <summary>
		/// The literal expression is a string starting and ending with a single-quote (<c>'''</c>) and is allowed to span multiple lines.
		/// </summary>
		SingleQuoteLongString,
		/// <summary>
		/// The literal expression is a string starting and ending with a single-quote (<c>'</c>) and is not allowed to span multiple lines.
		/// </summary>
		SingleQuoteString
	}
}
