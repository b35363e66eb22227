namespace QuaneniaSoftware.Text.Languages.Python {
	/// <summary>
	/// Represents the types of non-terminals that should be initially parsed as the root.
	/// </summary>
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "NonTerminal")]
	public enum PythonGrammarRootNonTerminal {
		/// <summary>
		/// The root non-terminal is a CompilationUnit.
		/// </summary>
		CompilationUnit,
		/// <summary>
		/// The root non-terminal is an Expression.
		/// </summary>
		Expression
	}
}
