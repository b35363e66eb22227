using System.Diagnostics.CodeAnalysis;

namespace QuaneniaSoftware.Text.Languages.Python.Resolution {
	/// <summary>
	/// Represents the kind of reference to a function.
	/// </summary>
	public enum FunctionReferenceKind {
		/// <summary>
		/// The result references a function as a result of a simple function access expression or override.
		/// </summary>
		FunctionReference,
		/// <summary>
		/// The result was created as a result of a function invocation.
		/// </summary>
		FunctionInvocation,
		/// <summary>
		/// The result references a function as a result of a simple method access expression or override.
		/// </summary>
		MethodReference,
		/// <summary>
		/// The result was created as a result of a method invocation.
		/// </summary>
		MethodInvocation,
	}
}
