using QuaneniaSoftware.Text.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Resolution;
using QuaneniaSoftware.Text.Parsing;
using System;

namespace QuaneniaSoftware.Text.Languages.Python {
	/// <summary>
	/// Provides Python contextual information based on a snapshot offset and initialization scope.
	/// </summary>
	public interface IPythonContext {
		/// <summary>
		/// Gets the argument index within <see cref="ArgumentListSnapshotOffset"/> the context refers to or <c>null</c> when the context engine has not yet been initialized.
		/// </summary>
		Int32? ArgumentIndex { get; }
		/// <summary>
		/// Gets the snapshot offset of the argument list being referenced by the context or <c>null</c> when the context engine has not yet been initialized.
		/// </summary>
		TextSnapshotOffset? ArgumentListSnapshotOffset { get; }
		/// <summary>
		/// Gets the snapshot offset of the argument being referenced by the context or <c>null</c> when the context engine has not yet been initialized.
		/// </summary>
		TextSnapshotOffset? ArgumentSnapshotOffset { get; }

		/// <summary>
		/// CA1704 would flag the abbreviation Ast in this member's name, so it is suppressed here;
		/// renaming the property to quiet the warning would change this public interface for every
		/// caller. Unlike the argument members above, this node is not described as null before the
		/// context engine is initialized. Callers should therefore test ArgumentIndex or
		/// ArgumentListSnapshotOffset for null to learn whether initialization has run, rather than
		/// relying on this value.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Ast")]
		/// <summary>
		/// Gets the AST node containing the context target.
		/// </summary>
		IAstNode ContainingAstNode { get; }
		/// <summary>
		/// Gets the range in the text where calculations were performed to determine the full context information.
		/// </summary>
		TextSnapshotRange? InitializationSnapshotRange { get; }
		/// <summary>
		/// Gets the kind of context to use in the computation of <see cref="TargetExpression"/> and <see cref="Resolve"/>.
		/// </summary>
		PythonContextKind Kind { get; }
		/// <summary>
		/// Gets the location in an import statement the context refers to.
		/// </summary>
		IPythonContextLocation Location { get; }
		/// <summary>
		/// Gets the project associated with the current source being edited.
		/// </summary>
		Reflection.IProject Project { get; }
		/// <summary>
		/// Resolves the definition object to which the <see cref="TargetExpression"/> points.
		/// </summary>
		/// <returns>The resolved definition object or <c>null</c> is the definition could not be resolved.</returns>
		IResolverResultSet Resolve();
		/// <summary>
		/// Gets the text snapshot offset to be used in context help operations.
		/// </summary>
		TextSnapshotOffset SnapshotOffset { get; }
		/// <summary>
		/// Gets the target expression or <c>null</c> if the context operation target is not an expression.
		/// </summary>
		Ast.Implementation.Expression TargetExpression { get; }
		/// <summary>
		/// Gets the snapshot offset of the assignment operator or <c>null</c> if not within an assignment.
		/// </summary>
		TextSnapshotOffset? TargetSnapshotOffset { get; }
	}
}
