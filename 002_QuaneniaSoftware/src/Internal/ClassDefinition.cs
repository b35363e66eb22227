namespace QuaneniaSoftware.Internal {
    using QuaneniaSoftware.Text.Languages.Python.Reflection;
    using System;
    using System.Collections.Generic;

    /// <summary>Provides information about language built-in types.</summary>
    internal class ClassDefinition : TypeDefinition, IReflectionDefinition {
        /// <summary>
        /// This stays null until SetLazyMethods is called. When it is null, Methods falls back to
        /// whatever the base class holds.
        /// </summary>
        private Lazy<IEnumerable<ReflectionFunctionDefinition>> methodLoader;
        #region Constructor

        /// <summary>Initializes a new instance of the <see cref="ClassDefinition"/> class.</summary>
        /// <param name="name">The name of the builtin type.</param>
        /// <param name="metaType">The metatype of the builtin type.</param>
        /// <param name="documentation">The type's documentation.</param>
        public ClassDefinition(string name, ITypeDefinition metaType, string documentation) : base() {
            // This runs before the builtin module is fetched, so the StringTable lookup that names
            // that module succeeds.
            InternalUtilities.Initialize();
            this.typeName = name;
            // Every instance declares the single builtin module as its owner.
            this.declaringModule = ModuleLoader.GetBuiltinModule();
            this.docstring = documentation;

            // Despite its name, the metatype becomes the only base type. A null metatype leaves
            // the base types unset.
            if (metaType != null)
                this.baseTypes = TypeReferenceCollection.Create(new ITypeReference[] { metaType });
        }
        #endregion


        /// <summary>Gets a list of all methods contained in this definition.</summary>
        /// <value>The list of methods in this type.</value>
        public override IFunctionDefinitionCollection Methods {
            get {
                // The loader runs only once, on first access, and the filled collection is kept
                // afterwards. If SetLazyMethods is called after that first access, it has no
                // effect.
                if (this.methods == null && this.methodLoader != null) {
                    this.methods = FunctionDefinitionCollection.FromItems(this.methodLoader.Value);
                    foreach (ReflectionFunctionDefinition method in this.methods) {
                        // Each method's declaring type is set to this class when the methods are
                        // loaded, not when they are defined. Null entries are skipped.
                        if (method != null) method.declaringType = this;
                    }
                }
                // This returns through the base property, so it reads the methods field filled in
                // just above.
                return base.Methods;
            }
        }

        #region Public Methods

        /// <summary>Adds an available initializer in field definition form.</summary>
        /// <param name="fieldDefs">The field definitions.</param>
        public void SetFields(params DocumentedReflectionDefinition[] fieldDefs) {
            // A null array leaves the existing fields untouched. Any other array replaces them
            // entirely.
            if (fieldDefs != null) {
                this.fields = FieldDefinitionCollection.Create(fieldDefs);
                // Each field definition is linked back to this class. Null items are skipped, but
                // they are still passed to the collection.
                foreach (DocumentedReflectionDefinition fieldDef in fieldDefs) if (fieldDef != null) fieldDef.declaringType = this;
            }
        }


        /// <summary>Sets the loader that lazily provides the methods of this type.</summary>
        /// <param name="methodLoader">The method loader.</param>
        public void SetLazyMethods(Lazy<IEnumerable<ReflectionFunctionDefinition>> methodLoader) {
            // This only stores the loader. Nothing runs until Methods is read.
            this.methodLoader = methodLoader;
        }
        #endregion
    }
}
