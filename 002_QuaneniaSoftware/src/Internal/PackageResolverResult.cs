/*
 * Records that a name resolved to a package reference, the name it is bound under, and whether it
 * came from an import statement and should expose only public names. The values are set once in
 * the constructor behind private setters and do not change afterwards. Clone gives a copy with a
 * different name.
 */
namespace QuaneniaSoftware.Internal
{
	using QuaneniaSoftware.Text.Languages.Python.Reflection;
	using QuaneniaSoftware.Text.Languages.Python.Resolution;
	using System;

	/// <summary>
	/// An implementation of a <see cref="IPackageResolverResult"/>.
	/// </summary>
	internal class PackageResolverResult : ResolverResultBase, IPackageResolverResult, IResolverResult
	{
		private string name; // = null
		private bool filterByPublicNames; // = false
		private bool isWithinImportStatement; // = false
		private IPackageReference package; // = null

		/// <summary>
		/// A null name falls back to the package's own name. The package reference must not be null
		/// and throws otherwise.
		/// </summary>
		public PackageResolverResult(IPackageReference packageReference, string name, bool isWithinImportStatement, bool filterByPublicNames)
		{
			if (packageReference == null)
			{
				throw new ArgumentNullException(StringTable.GetString(516));
			}
			Package = packageReference;
			this.name = (name ?? packageReference.Name);
			IsWithinImportStatement = isWithinImportStatement;
			FilterByPublicNames = filterByPublicNames;
		}

		/// <summary>
		/// A null name keeps the current Name; the package reference and both flags carry over
		/// unchanged.
		/// </summary>
		public override IResolverResult Clone(string name)
		{
			return new PackageResolverResult(Package, name ?? Name, IsWithinImportStatement, FilterByPublicNames);
		}

		public bool FilterByPublicNames
		{
			get
			{
				return filterByPublicNames;
			}
			private set
			{
				if (filterByPublicNames != value)
				{
					filterByPublicNames = value;
				}
			}
		}

		public bool IsWithinImportStatement
		{
			get
			{
				return isWithinImportStatement;
			}
			private set
			{
				if (isWithinImportStatement != value)
				{
					isWithinImportStatement = value;
				}
			}
		}

		public override ResolverResultKind Kind
		{
			get
			{
				return ResolverResultKind.Package;
			}
		}

		public override string Name
		{
			get
			{
				return name;
			}
		}

		public IPackageReference Package
		{
			get
			{
				return package;
			}
			private set
			{
				package = value;
			}
		}

		public override string ToString()
		{
			return StringTable.GetString(534) + Name + StringTable.GetString(234);
		}

		/// <summary>
		/// A package result carries no type definition, so Type is always null.
		/// </summary>
		public override ITypeDefinition Type
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Always true for any package, as for module results.
		/// </summary>
		public override bool TypeIsInstance
		{
			get
			{
				return true;
			}
		}
	}
}
