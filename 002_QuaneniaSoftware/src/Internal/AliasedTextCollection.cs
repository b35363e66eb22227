namespace QuaneniaSoftware.Internal;

using System.Collections.Generic;
using System.Linq;
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Utility;

/// <summary>
/// Provides a collection of <see cref="IAliasedText"/> instances.
/// </summary>
internal class AliasedTextCollection : SimpleSynchronizedCollection<IAliasedText>, IAliasedTextCollection
{
	/// <summary>
	/// The empty aliased text collection instance.
	/// </summary>
	public static readonly IAliasedTextCollection Empty;

	/// <summary>
	/// Initializes the <see cref="AliasedTextCollection"/> class.
	/// </summary>
	static AliasedTextCollection() {
		// A single shared empty instance is marked read-only so that callers cannot add to it.
		var emptyCollection = new AliasedTextCollection();
		emptyCollection.SetReadOnly(true);
		Empty = emptyCollection;
	}

	/// <summary>
	/// Creates a read-only collection holding the specified aliased texts.
	/// </summary>
	/// <param name="collection">The aliased texts to hold.</param>
	/// <returns>A read-only collection, or <see cref="Empty"/> if <paramref name="collection"/> is <see langword="null"/> or empty.</returns>
	internal static IAliasedTextCollection Create(IEnumerable<IAliasedText> collection) {
		// Null or empty input returns the shared Empty instance rather than allocating a new
		// collection.
		if ((collection != null) && collection.Any()) {
			var readOnlyCollection = new AliasedTextCollection();
			foreach (var aliasedText in collection)
				readOnlyCollection.Add(aliasedText);

			// Read-only is set only after filling, because adding is done while the collection is
			// still writable.
			readOnlyCollection.SetReadOnly(true);
			return readOnlyCollection;
		}

		return Empty;
	}

	/// <summary>
	/// Gets a value indicating whether the collection is read-only.
	/// </summary>
	/// <returns><see langword="true"/> if the collection is read-only; otherwise, <see langword="false"/>.</returns>
	internal bool GetReadOnly() {
		return this.isReadOnly;
	}

	/// <summary>
	/// Sets a value indicating whether the collection is read-only.
	/// </summary>
	/// <param name="value">Whether the collection is read-only.</param>
	internal void SetReadOnly(bool value) {
		// This flag alone drives IsReadOnly; nothing here switches it back after Create or the
		// static constructor.
		this.isReadOnly = value;
	}

	/// <summary>
	/// Gets a value indicating whether the collection is read-only.
	/// </summary>
	/// <returns><see langword="true"/> if the collection is read-only; otherwise, <see langword="false"/>.</returns>
	public override bool IsReadOnly =>
		this.GetReadOnly();

	private bool isReadOnly;
}
