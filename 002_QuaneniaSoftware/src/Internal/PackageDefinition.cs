/*
 * Extends a package reference with its child packages and modules, and uses the path as its key
 * for keyed collections. Both collections are internal fields assigned from outside this class.
 * When a field is unset, its getter returns a shared empty collection, so callers never get null.
 */
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Utility;
using System;
using System.IO;
using System.Linq;
using System.Text;
namespace QuaneniaSoftware.Internal
{
	internal class PackageDefinition : PackageReference, IPackageDefinition, IKeyedObject, IPackageReference, IReflectionDefinition
	{
		internal IPackageReferenceCollection packageReferences;

		internal IModuleDefinitionCollection moduleDefinitions;

		/// <summary>
		/// The full path is used as the key because Name holds only the last path segment.
		/// </summary>
		string IKeyedObject.Key
		{
			get
			{
				return base.Path;
			}
		}

		public IPackageReferenceCollection ChildPackages
		{
			get
			{
				if (this.packageReferences == null)
				{
					return PackageReferenceCollection.EmptyPackageReferences;
				}
				return this.packageReferences;
			}
		}

		public IModuleDefinitionCollection Modules
		{
			get
			{
				if (this.moduleDefinitions == null)
				{
					return ModuleDefinitionCollection.Empty;
				}
				return this.moduleDefinitions;
			}
		}

		public PackageDefinition(string path) : base(path)
		{
		}

		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(StringTable.v5O(64634));
			stringBuilder.Append(this.Name);
			// Each count is appended only when nonzero, after a separator string. The
			// child-package count also gets a suffix string.
			if (this.ChildPackages.Count > 0)
			{
				stringBuilder.Append(StringTable.v5O(64112));
				stringBuilder.Append(this.ChildPackages.Count);
				stringBuilder.Append(StringTable.v5O(64684));
			}
			if (this.Modules.Count > 0)
			{
				stringBuilder.Append(StringTable.v5O(64112));
				stringBuilder.Append(this.Modules.Count);
			}
			stringBuilder.Append(StringTable.v5O(64716));
			stringBuilder.Append(StringTable.v5O(234));
			return stringBuilder.ToString();
		}
	}
}
