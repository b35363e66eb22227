using System;
using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Reflection;

namespace QuaneniaSoftware.Text.Languages.Python.Resolution {
	/// <summary>
	/// Represents a Python resolver.
	/// </summary>
	public interface IResolver {
		/// <summary>
		/// Loads and resolves a module so type information can be resolved.
		/// </summary>
		/// <param name="path">The name of the path to load.</param>
		/// <param name="compUnit">The compilation unit AST of the module.</param>
		/// <param name="allowExternalModuleLookup">A value that determines whether to load an <see cref="IModuleDefinition"/> representing a source file on disk should it not be found in the project.</param>
		/// <returns>The <see cref="IModuleDefinition"/> that was queued for loading.</returns>
		IModuleDefinition LoadAndResolveModule(String path, CompilationUnit compUnit, Boolean allowExternalModuleLookup);
		/// <summary>
		/// Gets or sets the maximum recursion level that will processed for import statements.
		/// </summary>
		/// <value>The maximum recursion level.</value>
		Int32 MaximumImportRecursionLevel { get; set; }
		/// <summary>
		/// Gets the project.
		/// </summary>
		IProject Project { get; }
		/// <summary>
		/// Resolves an identifier using the specified request.
		/// </summary>
		/// <param name="request">The request.</param>
		IResolverResultSet Resolve(IResolverRequest request);
		/// <summary>
		/// Receives a reflection definition and returns a type reference for it. Because this is a
		/// settable delegate on a public interface, it can be null or be replaced at any time.
		/// Callers should copy it into a local, test that copy for null, and invoke the copy.
		/// </summary>
		Func<IReflectionDefinition, ITypeReference> UnknownReturnTypeReferenceCallback { get; set; }
	}
}
