namespace QuaneniaSoftware.Internal {
    using QuaneniaSoftware.Text.Languages.Python.Reflection;
    using System.Linq;
    using System.Text;

    /// <summary>Provides a module reference for a built-in module.</summary>
    internal class BuiltinModuleReference : IModuleReference, IReflectionDefinition {
        /// <summary>
        /// This is the backing field for Name. It is set only in the constructor, so the reference
        /// is immutable afterwards.
        /// </summary>
        private string mix;
        #region Constructor

        /// <summary>Initializes a new instance of the <see cref="BuiltinModuleReference"/> class.</summary>
        /// <param name="name">The name of the built-in module.</param>
        public BuiltinModuleReference(string name) : base() {
            // This runs before Name is assigned, so later StringTable lookups in Path and ToString
            // find the shared setup in place.
            InternalUtilities.Initialize();
            this.Name = name;
        }
        #endregion

        #region Public Properties

        /// <summary>Gets a value indicating whether this module is a built-in module.</summary>
        /// <value><see langword="true"/> if this module is a built-in module; otherwise, <see langword="false"/>.</value>
        public bool IsBuiltin {
            // This is always true, because the type is used only for modules bundled with the
            // add-on.
            get { return true; }
        }

        /// <summary>Gets the name of the module reference.</summary>
        /// <value>The name of the module reference.</value>
        public string Name {
            get { return this.mix; }
            private set { this.mix = value; }
        }

        /// <summary>Gets the package path of the module.</summary>
        /// <value>The package path of the module.</value>
        public string PackagePath {
            // Built-in modules have no package path, so callers must handle null here.
            get { return null; }
        }

        /// <summary>Gets the path of the module.</summary>
        /// <value>The path of the module.</value>
        public string Path {
            // The module named by key 11160, the builtin module itself, gets only the base prefix.
            // Any other module gets the prefix, then a separator, then its name. The base path
            // therefore never gains an empty suffix.
            get { return StringTable.Get(11136) + (this.Name != StringTable.Get(11160) ? StringTable.Get(840) + this.Name : null); }
        }
        #endregion

        #region Public Methods

        /// <summary>Returns a <see cref="string"/> that represents the current <see cref="object"/>.</summary>
        /// <returns>A <see cref="string"/> that represents the current <see cref="object"/>.</returns>
        public override string ToString() {
            // The display text is the module name placed between two fixed strings from the table.
            StringBuilder builder = new StringBuilder();
            builder.Append(StringTable.Get(11180));
            builder.Append(this.Name);
            builder.Append(StringTable.Get(234));
            return builder.ToString();
        }
        #endregion
    }
}
