using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.LLParser;
using QuaneniaSoftware.Text.Utility;

namespace QuaneniaSoftware.Text.Languages.Python.Ast
{
	/// <summary>
	/// Represents a kind of parameter.
	/// </summary>
	public enum ParameterKind
	{
		/// <summary>
		/// A mandatory parameter.
		/// </summary>
		Normal = 0,
		/// <summary>
		/// Accepts any number of extra positional arguments.
		/// </summary>
		Tuple = 1,
		/// <summary>
		/// Accepts any number of extra keyword arguments.
		/// </summary>
		Dictionary = 2,
		/// <summary>
		/// Forces keyword-only arguments, and separates parameter kinds.
		/// </summary>
		Star = 3,
		/// <summary>
		/// Forces positional-only arguments.
		/// </summary>
		Slash = 4,
		ListParameter = Tuple,
		KeywordParameter = Dictionary
	}
}
