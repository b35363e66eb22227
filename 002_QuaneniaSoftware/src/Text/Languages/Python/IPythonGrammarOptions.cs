using QuaneniaSoftware.Text.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.LLParser;
using System.Xml.Serialization;

namespace QuaneniaSoftware.Text.Languages.Python {
	/// <summary>
	/// Represents options to configure a Python grammar.
	/// </summary>
	public interface IPythonGrammarOptions {
		#region Properties
		/// <summary>
		/// Gets the type of non-terminal that should be initially parsed as the root.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "NonTerminal")]
		PythonGrammarRootNonTerminal RootNonTerminal { get; }
		#endregion
	}
}
