/*
 * Records that a name resolved to a module reference, together with the name it is bound under and
 * the import-statement and public-name flags it was added with. Only the constructor assigns the
 * fields and every setter is private, so an instance is fixed once built. Clone produces a copy
 * under another name rather than changing this one.
 */
namespace QuaneniaSoftware.Internal
{
	using QuaneniaSoftware.Text.Languages.Python.Reflection;
	using QuaneniaSoftware.Text.Languages.Python.Resolution;
	using System;

	/// <summary>
	/// An implementation of a <see cref="IModuleResolverResult"/>.
	/// </summary>
	internal class ModuleResolverResult : ResolverResultBase, IModuleResolverResult, IResolverResult
	{
		private string name; // = null
		private bool filterByPublicNames; // = false
		private bool isWithinImportStatement; // = false
		private IModuleReference module; // = null

		/// <summary>
		/// A null name falls back to the module's own name. The reference must not be null and
		/// throws otherwise.
		/// </summary>
		public ModuleResolverResult(IModuleReference moduleReference, string name, bool isWithinImportStatement, bool filterByPublicNames)
		{
			if (moduleReference == null)
			{
				throw new ArgumentNullException(StringTable.GetString(444));
			}
			Module = moduleReference;
			this.name = (name ?? moduleReference.Name);
			IsWithinImportStatement = isWithinImportStatement;
			FilterByPublicNames = filterByPublicNames;
		}

		/// <summary>
		/// A null name keeps the current Name; the same module reference and both flags carry over.
		/// </summary>
		public override IResolverResult Clone(string name)
		{
			return new ModuleResolverResult(Module, name ?? Name, IsWithinImportStatement, FilterByPublicNames);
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
				return ResolverResultKind.Module;
			}
		}

		public override string Name
		{
			get
			{
				return name;
			}
		}

		public IModuleReference Module
		{
			get
			{
				return module;
			}
			private set
			{
				if (module != value)
				{
					module = value;
				}
			}
		}

		public override string ToString()
		{
			return StringTable.GetString(460) + Name + StringTable.GetString(234);
		}

		/// <summary>
		/// A module result carries no type definition, so Type is always null.
		/// </summary>
		public override ITypeDefinition Type
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Always true, whatever the module, matching how packages report it.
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
