/*
 * Names a package by the last segment of its path, for example "lib/json" gives Name "json". The
 * path is stored before the name is derived. If GetFileName throws ArgumentException, a fixed
 * table string replaces the name.
 */
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using System;
using System.Linq;
using System.Text;
namespace QuaneniaSoftware.Internal
{
	internal class PackageReference : IPackageReference, IReflectionDefinition
	{
		private string name;

		private string path;

		public string Name
		{
			get
			{
				return this.name;
			}
			private set
			{
				this.name = value;
			}
		}

		public string Path
		{
			get
			{
				return this.path;
			}
			private set
			{
				this.path = value;
			}
		}

		public PackageReference(string path)
		{
			this.Path = path;
			try
			{
				this.Name = System.IO.Path.GetFileName(path);
			}
			catch (System.ArgumentException)
			{
				this.Name = StringTable.v5O(64582);
			}
		}

		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(StringTable.v5O(64736));
			stringBuilder.Append(this.Name);
			stringBuilder.Append(StringTable.v5O(234));
			return stringBuilder.ToString();
		}
	}
}
