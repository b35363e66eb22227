using QuaneniaSoftware.Text.Languages.Python.Reflection;
using System.Text;

namespace QuaneniaSoftware.Internal
{
    /// <summary>
    /// Represents an imported module.
    /// </summary>
    internal class ImportDefinition : IImportDefinition
    {
        /// <summary>
        /// When no names are merged, this stays null and the property hands out the shared empty
        /// collection instead.
        /// </summary>
        internal IAliasedTextCollection mergedNames;
        internal IAliasedText source;

        /// <summary>
        /// Gets the collection of merged names.
        /// </summary>
        /// <value>The collection of merged names.</value>
        public IAliasedTextCollection MergedNames {
            get {
                if (this.mergedNames is null)
                    return AliasedTextCollection.Empty;
                return this.mergedNames;
            }
        }

        /// <summary>
        /// Gets the source being imported.
        /// </summary>
        /// <value>A <see cref="IAliasedText"/> that indicates the source being imported.</value>
        public IAliasedText Source => this.source;

        /// <summary>
        /// Gets a text representation of the definition.
        /// </summary>
        /// <value>A text representation of the definition.</value>
        public override string ToString() {
            var builder = new StringBuilder();
            // With merged names the text reads like "from a import b, c"; with none it reads
            // "import a".
            if ((this.mergedNames != null) &&
              (this.mergedNames.Count > 0)) {
                builder.Append("from ");
                builder.Append(this.Source);
                builder.Append(" import ");
                // A separator goes before every name except the first, so two names give "b, c"
                // with no trailing comma.
                for (var i = 0; i < this.mergedNames.Count; i++) {
                    if (i > 0)
                        builder.Append(", ");
                    builder.Append(this.mergedNames[i]);
                }
            } else {
                builder.Append("import ");
                builder.Append(this.Source);
            }
            return builder.ToString();
        }
    }
}
