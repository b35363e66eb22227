/*
 * Describes a module backed by a file path, taking its name from the file name without extension
 * and its package path from the containing directory. For example, "lib/os.py" gives Name "os" and
 * PackagePath "lib".
 */
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using System;
using System.Linq;
using System.Text;
namespace QuaneniaSoftware.Internal
{
	internal class FileModuleReference : IModuleReference, IReflectionDefinition
	{
		private string name;

		private string packagePath;

		private string path;

		public bool IsBuiltin
		{
			get
			{
				return false;
			}
		}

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

		public string PackagePath
		{
			get
			{
				return this.packagePath;
			}
			private set
			{
				this.packagePath = value;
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

		public FileModuleReference(string path)
		{
			this.Path = path;
			// Path is stored first, so it survives a failure in either lookup. If only the
			// directory lookup throws, the full path becomes the package path. If the name lookup
			// throws, a fixed table string becomes the name.
			try
			{
				this.Name = System.IO.Path.GetFileNameWithoutExtension(path);
				try
				{
					this.PackagePath = System.IO.Path.GetDirectoryName(path);
				}
				catch (System.ArgumentException)
				{
					this.PackagePath = path;
				}
			}
			catch (System.ArgumentException)
			{
				this.Name = StringTable.v5O(64582);
				this.PackagePath = path;
			}
		}

		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			// The name is wrapped between two fixed table strings.
			stringBuilder.Append(StringTable.v5O(64588));
			stringBuilder.Append(this.Name);
			stringBuilder.Append(StringTable.v5O(234));
			return stringBuilder.ToString();
		}
	}
}
