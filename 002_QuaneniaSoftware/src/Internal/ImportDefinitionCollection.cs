using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Utility;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace QuaneniaSoftware.Internal
{
    /// <summary>
    /// Provides a collection of imported module definitions.
    /// </summary>
    internal class ImportDefinitionCollection :
        SimpleSynchronizedCollection<IImportDefinition>,
 IImportDefinitionCollection
    {
/// <summary>
/// Read-only flag: false while the collection is being filled, then set to true by FromItems and
/// for the shared empty instance.
/// </summary>
private bool kmF = false;

        /// <summary>
        /// An empty, read-only collection of import definitions.
        /// </summary>
        public static readonly IImportDefinitionCollection Empty;

        /// <summary>
        /// Built once so that every empty import result points to one shared read-only instance.
        /// </summary>
        static ImportDefinitionCollection() {
            var definitions = new ImportDefinitionCollection();
            definitions.SetReadOnly(true);
            Empty = definitions;
        }

        /// <summary>
        /// Returns a value indicating whether the collection is read-only.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if the collection is read-only; otherwise, <see langword="false"/>.
        /// </value>
        public override bool IsReadOnly => this.GetReadOnly();

        /// <summary>
        /// Builds an import definition collection for the specified name definitions.
        /// </summary>
        /// <param name="names">The enumeration of import definitions with which to initialize the collection.</param>
        /// <returns>An import definition collection.</returns>
        internal static IImportDefinitionCollection FromItems(IEnumerable<IImportDefinition> names) {
            // A null or empty sequence yields the shared Empty instance rather than a new empty
            // collection.
            if ((names != null) &&
              names.Any()) {
                var definitions = new ImportDefinitionCollection();
                foreach (var name in names)
                    definitions.Add(name);
                // The flag is set after filling, because additions have to happen while the
                // collection is still writable.
                definitions.SetReadOnly(true);
                return definitions;
            }
            return ImportDefinitionCollection.Empty;
        }

        internal bool GetReadOnly() {
            return this.kmF;
        }

        internal void SetReadOnly(bool value) {
            this.kmF = value;
        }
    }
}
