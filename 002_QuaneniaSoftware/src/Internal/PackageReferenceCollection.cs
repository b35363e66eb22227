/*
 * Holds package references in a synchronized list that can also be looked up by name. CreateFrom
 * copies a sequence into a new collection and marks it read-only. For null or empty input, it
 * returns the shared empty instance instead.
 */
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
namespace QuaneniaSoftware.Internal
{
	internal class PackageReferenceCollection : SimpleSynchronizedCollection<IPackageReference>, IPackageReferenceCollection, IObservableCollection<IPackageReference>, IList<IPackageReference>, ICollection<IPackageReference>, IEnumerable<IPackageReference>, System.Collections.IEnumerable
	{
		private IDictionary<string, IPackageReference> packagesByName;

		public static readonly IPackageReferenceCollection EmptyPackageReferences;

		private bool isReadOnly;

		/// <summary>
		/// Runs once per type. The instance is marked read-only before it is published, and it is
		/// shared by CreateFrom and PackageDefinition.ChildPackages.
		/// </summary>
		static PackageReferenceCollection()
		{
			PackageReferenceCollection collection = new PackageReferenceCollection();
			collection.SetReadOnly(true);
			EmptyPackageReferences = collection;
		}

		internal static IPackageReferenceCollection CreateFrom(IEnumerable<IPackageReference> packageReferences)
		{
			IPackageReferenceCollection result;
			if (packageReferences != null && packageReferences.Any<IPackageReference>())
			{
				PackageReferenceCollection collection = new PackageReferenceCollection();
				foreach (IPackageReference packageReference in packageReferences)
				{
					collection.Add(packageReference);
				}
				// The flag is set after the loop, so every Add runs before the collection reports
				// IsReadOnly.
				collection.SetReadOnly(true);
				result = collection;
			}
			else
			{
				result = PackageReferenceCollection.EmptyPackageReferences;
			}
			return result;
		}

		private IDictionary<string, IPackageReference> GetPackagesByName()
		{
			IDictionary<string, IPackageReference> result;
			// The index is built on the first lookup and cached. Nothing in this class clears the
			// cache, so the index reflects only the items present at that moment. References with
			// a null Name are skipped. For duplicate names the later item wins: two "json" entries
			// map to the second one.
			if ((result = this.packagesByName) == null)
			{
				Dictionary<string, IPackageReference> dictionary = new Dictionary<string, IPackageReference>();
				foreach (IPackageReference packageReference in this)
				{
					if (packageReference.Name != null)
					{
						dictionary[packageReference.Name] = packageReference;
					}
				}
				result = (this.packagesByName = dictionary);
			}
			return result;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool GetReadOnly()
		{
			return this.isReadOnly;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal void SetReadOnly(bool value)
		{
			this.isReadOnly = value;
		}

		/// <summary>
		/// A collection from the public constructor starts writable. The collections built by this
		/// class set the flag to true.
		/// </summary>
		public override bool IsReadOnly
		{
			get
			{
				return this.GetReadOnly();
			}
		}

		public IPackageReference this[string name]
		{
			get
			{
				// A null name throws ArgumentNullException, while an unknown name returns null.
				if (name == null)
				{
					throw new ArgumentNullException(StringTable.v5O(3494));
				}
				IPackageReference result;
				if (this.GetPackagesByName().TryGetValue(name, out result))
				{
					return result;
				}
				return null;
			}
		}

		public PackageReferenceCollection()
		{
		}
	}
}
