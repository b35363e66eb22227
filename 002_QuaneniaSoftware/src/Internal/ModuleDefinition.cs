using System;
using System.Text;
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Utility;
using System.Collections.Generic;

namespace QuaneniaSoftware.Internal
{
    /// <summary>
    /// Represents an item in a reflection library.
    /// </summary>
    internal class ModuleDefinition :
        FileModuleReference,
        IModuleDefinition,
        IKeyedObject
    {
        /// <summary>
        /// Unlike the collection properties, this field and publicNames are returned as they are,
        /// so those properties can return null.
        /// </summary>
        internal IEnumerable<string> externalNameReferences;
        internal IFunctionDefinitionCollection functions;
        internal IImportDefinitionCollection imports;
        internal IEnumerable<string> publicNames;
        internal ITypeDefinitionCollection types;
        internal IVariableDefinitionCollection variables;

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="path">The path of the module.</param>
        public ModuleDefinition(string path) : base(path) {
        }

        /// <summary>
        /// Keyed by path, not by name, so two modules with the same name but different paths get
        /// distinct keys.
        /// </summary>
        string IKeyedObject.Key => this.Path;

        /// <summary>
        /// Gets the collection of external public name references of the module.
        /// </summary>
        /// <value>A collection of external public name references of the module.</value>
        public IEnumerable<string> ExternalPublicNameReferences {
            get => this.externalNameReferences;
        }

        /// <summary>
        /// Gets or sets the date and time the file was last modified.
        /// </summary>
        /// <value>
        /// The date and time the file was last modified; or <see langword="null"/> if the time is unknown.
        /// </value>
        public DateTime? FileLastModifiedDateTime {
            // Null means the modification time is unknown, not that it was never set to some
            // default.
            get => this.omg;
            set => this.omg = value;
        }
private DateTime? omg = null;

        /// <summary>
        /// Gets or sets the file size in bytes.
        /// </summary>
        /// <value>The file size in bytes; or <see langword="null"/> if the size is unknown.</value>
        public long? FileSize {
            // Null stands for an unknown size; zero would mean an empty file.
            get => this.ymQ;
            set => this.ymQ = value;
        }
private System.Nullable<long> ymQ = null;

        /// <summary>
        /// Gets the functions defined at the module level.
        /// </summary>
        /// <value>A collection of functions.</value>
        public IFunctionDefinitionCollection Functions {
            get {
                // Each collection property falls back to its shared empty instance, so callers can
                // read Count without checking for null.
                if (this.functions is null)
                    return FunctionDefinitionCollection.Empty;
                return this.functions;
            }
        }

        /// <summary>
        /// Gets the using imports at the module level.
        /// </summary>
        /// <value>A collection of using imports.</value>
        public IImportDefinitionCollection Imports {
            get {
                if (this.imports is null)
                    return ImportDefinitionCollection.Empty;
                return this.imports;
            }
        }

        /// <summary>
        /// Gets the collection of public names defined in the module.
        /// </summary>
        /// <value>A collection of public names defined in the module.</value>
        public IEnumerable<string> PublicNames {
            get => this.publicNames;
        }

        /// <summary>
        /// Gets the types defined at the module level.
        /// </summary>
        /// <value>A collection of type definitions.</value>
        public ITypeDefinitionCollection Types {
            get {
                if (this.types is null)
                    return TypeDefinitionCollection.Empty;
                return this.types;
            }
        }

        /// <summary>
        /// Gets the collection of variable definitions defined at the module level.
        /// </summary>
        /// <value>The collection of variable definitions defined at the module level.</value>
        public IVariableDefinitionCollection Variables {
            get {
                if (this.variables is null)
                    return VariableDefinitionCollection.Empty;
                return this.variables;
            }
        }

        /// <summary>
        /// Writes the <see cref="object"/> to a System.String.
        /// </summary>
        /// <returns>The System.String.</returns>
        public override string ToString() {
            // Only counts above zero are written; a module with 2 types and no functions or
            // variables gives "[Module: name, 2 types]".
            var builder = new StringBuilder();
            builder.Append("[Module: ");
            builder.Append(this.Name);
            // Types, Functions and Variables are read through the properties rather than the
            // fields, so null fields count as zero instead of throwing.
            if (this.Types.Count > 0) {
                builder.Append(", ");
                builder.Append(this.Types.Count);
                builder.Append(" types");
            }
            if (this.Functions.Count > 0) {
                builder.Append(", ");
                builder.Append(this.Functions.Count);
                builder.Append(" functions");
            }
            if (this.Variables.Count > 0) {
                builder.Append(", ");
                builder.Append(this.Variables.Count);
                builder.Append(" variables");
            }
            builder.Append("]");
            return builder.ToString();
        }
    }
}
