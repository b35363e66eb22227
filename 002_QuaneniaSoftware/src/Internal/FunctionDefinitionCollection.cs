using QuaneniaSoftware.Text.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace QuaneniaSoftware.Internal
{
    /// <summary>
    /// Provides a collection of function definitions.
    /// </summary>
    internal class FunctionDefinitionCollection :
        SimpleSynchronizedCollection<IFunctionDefinition>,
 IFunctionDefinitionCollection
    {
        /// <summary>
        /// Built lazily on the first name lookup and kept afterwards; unlike the module collection,
        /// nothing here clears it when items are added, so it only reflects items present at that
        /// first lookup.
        /// </summary>
        private IDictionary<string, IFunctionDefinition> dictionary;
        private bool isReadOnly;

        /// <summary>
        /// An empty, read-only collection of functions.
        /// </summary>
        public static readonly IFunctionDefinitionCollection Empty;

        /// <summary>
        /// Created once per type so every empty result shares a single read-only instance instead
        /// of allocating a new one.
        /// </summary>
        static FunctionDefinitionCollection() {
            var collection = new FunctionDefinitionCollection();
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
        /// Builds a functions collection for the specified functions.
        /// </summary>
        /// <param name="functions">The functions to use to create the collection.</param>
        /// <returns>A collection of functions.</returns>
        internal static IFunctionDefinitionCollection FromItems(IEnumerable<IFunctionDefinition> functions) {
            // Null and empty input both return the shared Empty instance, so callers never receive
            // a null collection.
            if (functions != null &&
              functions.Any()) {
                var collection = new FunctionDefinitionCollection();
                foreach (var item in functions)
                    collection.Add(item);
                // Marked read-only only after all items are added, since the flag would otherwise
                // stop the additions.
                collection.SetReadOnly(true);
                return collection;
            }
            return FunctionDefinitionCollection.Empty;
        }

        /// <summary>
        /// Creates the set of dictionaries to provide fast lookups to known enclosing items.
        /// </summary>
        /// <returns>The dictionary of child definitions indexed by name.</returns>
        private IDictionary<string, IFunctionDefinition> CreateDictionary() {
            var dictionary = this.dictionary;
            if (dictionary is null) {
                dictionary = new Dictionary<string, IFunctionDefinition>();

                // Items with a null name are skipped because a dictionary cannot hold a null key;
                // when names repeat, the last item wins.
                foreach (var item in this) {
                    var name = item.Name;
                    if (name is object)
                        dictionary[name] = item;
                }

                this.dictionary = dictionary;
            }
            return dictionary;
        }

        /// <summary>
        /// Gets an item keyed by name from the collection.
        /// </summary>
        /// <value>The item keyed by name.</value>
        public IFunctionDefinition this[string name] {
            get {
                // A null name throws rather than returning null, which is kept only for names that
                // are not found.
                if (name is null)
                    throw new ArgumentNullException(nameof(name));
                IFunctionDefinition item;
                if (this.CreateDictionary().TryGetValue(name, out item))
                    return item;

                return null;
            }
        }

        internal bool GetReadOnly() {
            return this.isReadOnly;
        }

        internal void SetReadOnly(bool value) {
            this.isReadOnly = value;
        }
    }
}
