namespace QuaneniaSoftware.Text.Languages.Python {
	/// <summary>
	/// Represents a kind of Python context.
	/// </summary>
	public enum PythonContextKind {
		/// <summary>
		/// Represents only the current expression or identifier at the context offset.
		/// </summary>
		Self,
		/// <summary>
		/// Represents the current expression or identifier and those leading it in something such as an indexer.
		/// </summary>
		SelfAndSiblings,
		/// <summary>
		/// Represents an invocation expression, where the context offset may be in an argument list.
		/// </summary>
		ContainingInvocation,
	}
}
