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
	/// Represents a kind of argument.
	/// </summary>
	public enum ArgumentKind
	{
		/// <summary>
		/// Generates a simple value.
		/// </summary>
		Normal = 0,
		/// <summary>
		/// Yields a series of values that will be injected into the enclosing positional arguments.
		/// </summary>
		Tuple = 1,
		/// <summary>
		/// Yields, in turn, a series of key-value pairs that will be injected into the enclosing keyword arguments.
		/// </summary>
		Dictionary = 2,
	}
}
