using System;
using System.Diagnostics.CodeAnalysis;
using QuaneniaSoftware.Text.Languages.Python.Reflection;

namespace QuaneniaSoftware.Text.Languages.Python.Resolution {
	/// <summary>
	/// Represents a Python resolver result.
	/// </summary>
	public interface IResolverResult {
		/// <summary>
		/// Clones the result.
		/// </summary>
		/// <param name="alias">The new alias for the result, or <c>null</c> to maintain it.</param>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Alias")]
		IResolverResult Clone(string alias);
		/// <summary>
		/// Gets the kind of result.
		/// </summary>
		ResolverResultKind Kind { get; }
		/// <summary>
		/// Gets the name displayed for the result.
		/// </summary>
		string Name { get; }
		/// <summary>
		/// Gets the type of the result.
		/// </summary>
		ITypeDefinition Type { get; }
		/// <summary>
		/// Gets a value indicating whether the type is an instance of an object.
		/// </summary>
		Boolean TypeIsInstance { get; }
	}
}
