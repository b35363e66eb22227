using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Utility;

namespace QuaneniaSoftware.Internal {

	/// <summary>Represents an ordered collection of <see cref="IFieldDefinition"/> objects.</summary>
	/// <remarks>This type supports the UI infrastructure and is not intended to be used directly from your code.</remarks>
	internal class FieldDefinitionCollection : SimpleSynchronizedCollection<IFieldDefinition>, IFieldDefinitionCollection {

		private IDictionary<string, IFieldDefinition> itemsByName;
		public static readonly IFieldDefinitionCollection Empty;
		private bool readOnlyFlag;

		/// <summary>
		/// An empty or null input returns the shared Empty instance rather than a new collection,
		/// so callers must not mutate the result or compare it by identity expecting a fresh
		/// object.
		/// </summary>
		internal static IFieldDefinitionCollection Create(IEnumerable<IFieldDefinition> nestedCollections) {
			if ((nestedCollections != null) && nestedCollections.Any()) {
				FieldDefinitionCollection result = new FieldDefinitionCollection();
				foreach (IFieldDefinition collection in nestedCollections) {
					result.Add(collection);
				}
				// A collection built here is marked read-only once it is filled, after the last
				// Add, since Add comes before the flag is set.
				result.SetReadOnlyFlag(true);
				return result;
			}
			else
				return Empty;
		}

		/// <summary>
		/// The name map is built lazily on first lookup and is then cached; it is never rebuilt, so
		/// items added after the first lookup are not found by name.
		/// </summary>
		private IDictionary<string, IFieldDefinition> GetItemsByName() {
			var result = this.itemsByName;
			if (result == null) {
				result = new Dictionary<string, IFieldDefinition>();
				using (var enumerator = this.GetEnumerator()) {
					while (enumerator.MoveNext()) {
						var item = enumerator.Current;
						var key = item.Name;
						// Items with a null name cannot be looked up by name, and a duplicate name
						// keeps the last item in enumeration order.
						if (key != null)
							result[key] = item;
					}
				}
				this.itemsByName = result;
			}
			return result;
		}

		internal bool GetReadOnlyFlag() {
			return this.readOnlyFlag;
		}

		internal void SetReadOnlyFlag(bool value) {
			this.readOnlyFlag = value;
		}

		/// <summary>Gets a value indicating whether the <see cref="T:System.Collections.Generic.ICollection`1"/> is read-only.</summary>
		/// <value><see langword="true"/> if the interface is read-only; otherwise, <see langword="false"/>.</value>
		public override bool IsReadOnly {
			get {
				return this.GetReadOnlyFlag();
			}
		}

		/// <summary>Gets the definition with the specified name.</summary>
		/// <param name="name">The name of the definition to retrieve.</param>
		/// <value>The definition associated with the specified name; <see langword="null"/> (<b>Nothing</b> in Visual Basic) if the definition is not found.</value>
		/// <exception cref="System.ArgumentNullException">
		/// <paramref name="name"/> is <see langword="null"/> (<b>Nothing</b> in Visual Basic).</exception>
		public IFieldDefinition this[string name] {
			get {
				if (name == null)
					throw new ArgumentNullException("name");

				var mapByName = this.GetItemsByName();
				if (mapByName != null) {
					IFieldDefinition result;
					if (mapByName.TryGetValue(name, out result))
						return result;
				}
				return null;
			}
		}

		/// <summary>
		/// Empty is created once in the static constructor and is read-only from the start, so
		/// every caller shares the same instance.
		/// </summary>
		static FieldDefinitionCollection() {
			var result = new FieldDefinitionCollection();
			result.SetReadOnlyFlag(true);
			Empty = result;
		}
	}
}
