using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace QuaneniaSoftware.Internal
{
    /// <summary>
    /// Provides a list collection of reflection module items.
    /// </summary>
    internal class ModuleDefinitionCollection :
        SimpleSynchronizedCollection<IModuleDefinition>,
 IModuleDefinitionCollection
    {
        /// <summary>
        /// Name index built lazily on the first lookup; cleared on each add so the next lookup
        /// rebuilds it with the new item.
        /// </summary>
        private IDictionary<string, IModuleDefinition> itemDictionary;
        private bool isReadOnly;

        /// <summary>
        /// An empty, read-only collection of modules.
        /// </summary>
        public static readonly IModuleDefinitionCollection Empty;

        /// <summary>
        /// The shared empty instance is made read-only so no caller can add modules to a collection
        /// others are also using.
        /// </summary>
        static ModuleDefinitionCollection() {
            var collection = new ModuleDefinitionCollection();
            collection.SetReadOnly(true);
            Empty = collection;
        }

        /// <summary>
        /// Returns a value indicating whether the collection is read-only.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if the collection is read-only; otherwise, <see langword="false"/>.
        /// </value>
        public override bool IsReadOnly => this.GetReadOnly();

        /// <summary>
        /// Builds a module definition collection for the specified modules.
        /// </summary>
        /// <param name="modules">The modules to use to create the collection.</param>
        /// <returns>A collection of modules.</returns>
        internal static IModuleDefinitionCollection FromItems(IEnumerable<IModuleDefinition> modules) {
            // Null and empty input both map to Empty, so the result is never null.
            if (modules != null &&
              modules.Any()) {
                var collection = new ModuleDefinitionCollection();
                foreach (var item in modules)
                    collection.Add(item);
                // Read-only is switched on only after all modules are in place.
                collection.SetReadOnly(true);
                return collection;
            }
            return ModuleDefinitionCollection.Empty;
        }

        /// <summary>
        /// Creates a dictionary of items.
        /// </summary>
        /// <returns>The dictionary of items.</returns>
        private IDictionary<string, IModuleDefinition> CreateDictionary() {
            var dictionary = this.itemDictionary;
            if (dictionary is null) {
                dictionary = new Dictionary<string, IModuleDefinition>();

                foreach (var item in this) {
                    // The name is read through IReflectionDefinition; modules with a null name are
                    // left out of the index, and with duplicate names the later module replaces
                    // the earlier one.
                    var name = ((IReflectionDefinition)item).Name;
                    if (name is object)
                        dictionary[name] = item;
                }

                this.itemDictionary = dictionary;
            }
            return dictionary;
        }

        internal bool GetReadOnly() {
            return this.isReadOnly;
        }

        internal void SetReadOnly(bool value) {
            this.isReadOnly = value;
        }

        /// <summary>
        /// Invoked after an item is added to the collection.
        /// </summary>
        /// <param name="index">The zero-based index of the item that was added.</param>
        /// <param name="item">The item that was added.</param>
        protected override void OnItemAdded(int index, IModuleDefinition item) {
            base.OnItemAdded(index, item);
            // Dropping the cached index here keeps name lookups in step with the items; removals
            // are not handled in this class.
            this.itemDictionary = null;
        }

        /// <summary>
        /// Gets an item keyed by name from the module definition collection.
        /// </summary>
        /// <value>The item keyed by name.</value>
        public IModuleDefinition this[string name] {
            get {
                // A null name throws, while an unknown name returns null.
                if (name is null)
                    throw new ArgumentNullException(nameof(name));
                IModuleDefinition item;
                if (this.CreateDictionary().TryGetValue(name, out item))
                    return item;

                return null;
            }
        }
    }
}
