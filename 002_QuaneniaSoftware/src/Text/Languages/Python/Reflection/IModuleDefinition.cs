using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using QuaneniaSoftware.Text.Utility;

namespace QuaneniaSoftware.Text.Languages.Python.Reflection {
	/// <summary>
	/// Represents a module definition.
	/// </summary>
	public interface IModuleDefinition : IKeyedObject, IModuleReference {
		/// <summary>
		/// Gets a list of external names that are thought to be referenced.
		/// </summary>
		IEnumerable<string> ExternalPublicNameReferences { get; }
		/// <summary>
		/// Gets or sets a <see cref="System.DateTime"/> representing when the source file was last modified.
		/// </summary>
		DateTime? FileLastModifiedDateTime { get; set; }
		/// <summary>
		/// Gets or sets the size of the file, in bytes.
		/// </summary>
		Int64? FileSize { get; set; }
		/// <summary>
		/// Gets the functions.
		/// </summary>
		IFunctionDefinitionCollection Functions { get; }
		/// <summary>
		/// Gets the imports.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Imports")]
		IImportDefinitionCollection Imports { get; }
		/// <summary>
		/// Gets a list of public names.
		/// </summary>
		IEnumerable<string> PublicNames { get; }
		/// <summary>
		/// Gets the types.
		/// </summary>
		ITypeDefinitionCollection Types { get; }
		/// <summary>
		/// Gets the variables.
		/// </summary>
		IVariableDefinitionCollection Variables { get; }
	}
}
