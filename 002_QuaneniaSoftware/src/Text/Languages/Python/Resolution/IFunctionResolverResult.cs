using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;

namespace QuaneniaSoftware.Text.Languages.Python.Resolution {
	/// <summary>
	/// Represents a result when resolving a Python function.
	/// </summary>
	public interface IFunctionResolverResult : IResolverResult {
		/// <summary>
		/// Gets the function.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Function")]
		Reflection.IFunctionDefinition Function { get; }
		/// <summary>
		/// Gets the list of arguments provided to the invocation resulting the function type, or <c>null</c> if the result was not obtained from an invocation.
		/// </summary>
		IList<Argument> InvocationArguments { get; }
		/// <summary>
		/// Gets the kind of reference to the function.
		/// </summary>
		FunctionReferenceKind ReferenceKind { get; }
	}
}
