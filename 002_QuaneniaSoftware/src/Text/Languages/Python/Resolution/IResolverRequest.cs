using System;
using QuaneniaSoftware.Text.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Reflection;

namespace QuaneniaSoftware.Text.Languages.Python.Resolution {
	/// <summary>
	/// Represents a resolver request.
	/// </summary>
	public interface IResolverRequest {
		/// <summary>
		/// Gets the context of the resolver request.
		/// </summary>
		IPythonContext Context { get; }
		/// <summary>
		/// Gets the expression to resolve.
		/// </summary>
		Expression Expression { get; }
		/// <summary>
		/// Gets or sets a string indicating the source module and location where the request should be originated when resolving.
		/// </summary>
		String SourceModulePath { get; set; }
	}
}
