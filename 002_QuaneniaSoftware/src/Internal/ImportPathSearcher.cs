/*
 * Finds Python packages and modules on disk and registers them with a ResolverScope through
 * AddPackage, AddModule or AddModuleReference, either by listing a whole directory or by walking a
 * dotted import name one part at a time. ImportProjectSearchPaths and ResolveDottedImport check
 * ModuleLoader's built-in module names before the project's search paths. Lookups by name go
 * through per-directory maps cached in the scope's Files and Directories, keyed by full path.
 * File-system errors end a search quietly, as false, null or a partial listing.
 */
namespace QuaneniaSoftware.Internal
{
	using QuaneniaSoftware.Text.Languages.Python.Implementation;
	using QuaneniaSoftware.Text.Languages.Python.Reflection;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.IO;
	using System.Linq;

	internal abstract class ImportPathSearcher
	{
		/// <summary>
		/// Adds every package subdirectory and module file directly inside directoryPath, narrowed
		/// to the one called name when name is not null and to entries in fileNames when that is
		/// not null. Returns true if anything was added. An error partway through keeps what was
		/// already added, so true can come with an incomplete import.
		/// </summary>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private static bool ImportDirectory(ResolverScope scope, string directoryPath, string name, string alias, IEnumerable<string> fileNames, bool isWithinImportStatement, bool filterByPublicNames, bool includeInitFile = false)
		{
			if (scope == null)
			{
				throw new ArgumentNullException(StringTable.GetString(240));
			}
			bool flag = false;
			if (!string.IsNullOrEmpty(directoryPath))
			{
				try
				{
					if (Directory.Exists(directoryPath))
					{
						DirectoryInfo directoryInfo = new DirectoryInfo(directoryPath);
						if (directoryInfo != null)
						{
							IEnumerable<DirectoryInfo> enumerateDirectories = directoryInfo.EnumerateDirectories();
							if (enumerateDirectories != null)
							{
								foreach (DirectoryInfo directoryInfo2 in enumerateDirectories)
								{
									if ((name == null || name == directoryInfo2.Name) && GetPackageKind(directoryInfo2) != PackageKind.None && (fileNames == null || fileNames.Contains<string>(directoryInfo2.Name)))
									{
										scope.AddPackage(directoryInfo2.FullName, alias, isWithinImportStatement, filterByPublicNames);
										flag = true;
									}
								}
							}
							IEnumerable<FileInfo> enumerable = GetModuleFiles(scope, directoryInfo, name);
							if (enumerable != null)
							{
								foreach (FileInfo fileInfo in enumerable)
								{
									// The scope's own source file is skipped, compared
									// case-insensitively, so a module does not import itself.
									if (IsModuleFile(fileInfo, includeInitFile) && (string.IsNullOrEmpty(scope.SourcePath) || string.Compare(fileInfo.FullName, scope.SourcePath, StringComparison.OrdinalIgnoreCase) != 0))
									{
										if (fileNames != null)
										{
											string fileName = fileInfo.Name;
											// fileNames holds bare module names, so the suffix is
											// cut off by dropping the last three characters; a
											// file without that suffix is compared by its full
											// name.
											if (fileName.EndsWith(StringTable.GetString(268), StringComparison.OrdinalIgnoreCase))
											{
												fileName = fileName.Substring(0, fileName.Length - 3);
											}
											if (!fileNames.Contains(fileName))
											{
												continue;
											}
										}
										scope.AddModule(fileInfo.FullName, alias, isWithinImportStatement, filterByPublicNames);
										flag = true;
									}
								}
							}
						}
					}
				}
				catch (ArgumentException)
				{
				}
				catch (IOException)
				{
				}
				catch (System.Security.SecurityException)
				{
				}
				catch (UnauthorizedAccessException)
				{
				}
			}
			return flag;
		}

		/// <summary>
		/// The file map of a directory is built on first use and reused for the rest of the scope,
		/// so files created later are not seen through that scope. The map uses the default string
		/// comparer, so the name lookup is case-sensitive.
		/// </summary>
		private static IEnumerable<FileInfo> GetModuleFiles(ResolverScope scope, DirectoryInfo directory, string name)
		{
			IDictionary<string, FileInfo> dictionary;
			if (!scope.Files.TryGetValue(directory.FullName, out dictionary))
			{
				dictionary = (from f in directory.EnumerateFiles(StringTable.GetString(278))
							  select f).ToDictionary((FileInfo f) => f.Name);
				scope.Files[directory.FullName] = dictionary;
			}
			if (!string.IsNullOrEmpty(name))
			{
				FileInfo item;
				if (dictionary.TryGetValue(name + StringTable.GetString(268), out item))
				{
					return new FileInfo[]
					{
						item
					};
				}
				// A missing module yields an empty array rather than null, so callers can use
				// FirstOrDefault or foreach directly.
				return new FileInfo[0];
			}
			else
			{
				return dictionary.Values;
			}
		}

		/// <summary>
		/// Resolves names[index] and the parts after it against directory, recursing one level per
		/// part. A named part becomes a package subdirectory if one exists, otherwise a module
		/// file, which is accepted only as the last part. A null or empty part moves to the parent.
		/// Only the final target is added, and true means it was found.
		/// </summary>
		private static bool ResolveNameParts(ResolverScope scope, IList<string> names, int index, string alias, DirectoryInfo directory, bool isWithinImportStatement, bool filterByPublicNames)
		{
			if (directory != null && index < names.Count)
			{
				if (string.IsNullOrEmpty(names[index]))
				{
					// An empty last part names the current directory, so a relative import of just
					// "." adds the source file's own directory as a package.
					if (index == names.Count - 1)
					{
						scope.AddPackage(directory.FullName, alias, isWithinImportStatement, filterByPublicNames);
						return true;
					}
					// Stepping up is allowed only while the parent is itself a package; a
					// non-package parent, or none at the root, ends the walk with false.
					DirectoryInfo parent = directory.Parent;
					return GetPackageKind(parent) != PackageKind.None && ResolveNameParts(scope, names, index + 1, alias, parent, isWithinImportStatement, filterByPublicNames);
				}
				else
				{
					DirectoryInfo directoryInfo = GetPackageDirectory(scope, directory, names[index]);
					if (directoryInfo != null)
					{
						if (index == names.Count - 1)
						{
							scope.AddPackage(directoryInfo.FullName, alias, isWithinImportStatement, filterByPublicNames);
							return true;
						}
						return ResolveNameParts(scope, names, index + 1, alias, directoryInfo, isWithinImportStatement, filterByPublicNames);
					}
					else
					{
						FileInfo fileInfo = GetModuleFiles(scope, directory, names[index]).FirstOrDefault<FileInfo>();
						if (IsModuleFile(fileInfo, false) && index == names.Count - 1 && (string.IsNullOrEmpty(scope.SourcePath) || string.Compare(fileInfo.FullName, scope.SourcePath, StringComparison.OrdinalIgnoreCase) != 0))
						{
							scope.AddModule(fileInfo.FullName, alias, isWithinImportStatement, filterByPublicNames);
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the package subdirectory called name, case-sensitively, or null. Each
		/// directory's map of package subdirectories is built once per scope and kept in
		/// scope.Directories.
		/// </summary>
		private static DirectoryInfo GetPackageDirectory(ResolverScope scope, DirectoryInfo directory, string name)
		{
			IDictionary<string, DirectoryInfo> dictionary;
			if (!scope.Directories.TryGetValue(directory.FullName, out dictionary))
			{
				dictionary = (from d in directory.EnumerateDirectories()
							  where ImportPathSearcher.GetPackageKind(d) != PackageKind.None
							  select d).ToDictionary((DirectoryInfo d) => d.Name);
				scope.Directories[directory.FullName] = dictionary;
			}
			DirectoryInfo result;
			if (dictionary.TryGetValue(name, out result))
			{
				return result;
			}
			return null;
		}

		/// <summary>
		/// None for a null directory or a name that is not a valid identifier, Regular when a file
		/// matches the string-table pattern, Namespace otherwise. So any directory with an
		/// identifier name counts as some kind of package.
		/// </summary>
		private static PackageKind GetPackageKind(DirectoryInfo directory)
		{
			if (directory != null)
			{
				if (!PythonLexer.IsValidIdentifier(directory.Name))
				{
					return PackageKind.None;
				}
				if (directory.EnumerateFiles(StringTable.GetString(290)).Any<FileInfo>())
				{
					return PackageKind.Regular;
				}
				return PackageKind.Namespace;
			}
			else
			{
				return PackageKind.None;
			}
		}

		/// <summary>
		/// The name without extension must be a valid identifier. The file named by the
		/// string-table entry passes only when includeInitFile is true. A null file is rejected, so
		/// FirstOrDefault results can be passed straight in.
		/// </summary>
		private static bool IsModuleFile(FileInfo file, bool includeInitFile)
		{
			if (file != null)
			{
				if (!PythonLexer.IsValidIdentifier(Path.GetFileNameWithoutExtension(file.Name)))
				{
					return false;
				}
				if (includeInitFile)
				{
					return true;
				}
				return file.Name != StringTable.GetString(290);
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Imports the contents of the package's directory, or only the entry called name, with
		/// includeInitFile false. Null scope or package throws; a package without a path returns
		/// false.
		/// </summary>
		public static bool ImportPackage(ResolverScope scope, IPackageReference package, string name, string alias, IEnumerable<string> fileNames, bool isWithinImportStatement, bool filterByPublicNames)
		{
			if (scope == null)
			{
				throw new ArgumentNullException(StringTable.GetString(240));
			}
			if (package == null)
			{
				throw new ArgumentNullException(StringTable.GetString(316));
			}
			if (package != null && !string.IsNullOrEmpty(package.Path))
			{
				try
				{
					return ImportDirectory(scope, package.Path, name, alias, fileNames, isWithinImportStatement, filterByPublicNames, false);
				}
				catch (ArgumentException)
				{
					return false;
				}
			}
			return false;
		}

		/// <summary>
		/// Registers every built-in module name, then the top-level packages and modules of each
		/// search path, all without alias. The |= operator still runs ImportDirectory for later
		/// paths after one succeeds, so every path contributes.
		/// </summary>
		public static bool ImportProjectSearchPaths(ResolverScope scope, IProject project)
		{
			if (scope == null)
			{
				throw new ArgumentNullException(StringTable.GetString(240));
			}
			if (project == null)
			{
				throw new ArgumentNullException(StringTable.GetString(340));
			}
			bool flag = false;
			IList<string> moduleNames = ModuleLoader.GetModuleNames();
			if (moduleNames != null)
			{
				foreach (string moduleName in moduleNames)
				{
					scope.AddModuleReference(new BuiltinModuleReference(moduleName), null, true, false);
					flag = true;
				}
			}
			string[] array = project.SearchPaths.ToArray<string>();
			for (int i = 0; i < array.Length; i++)
			{
				string searchPath = array[i];
				flag |= ImportDirectory(scope, searchPath, null, null, null, true, false, false);
			}
			return flag;
		}

		/// <summary>
		/// Leading dots make the name relative: it is resolved only from the directory of
		/// scope.SourcePath and fails when that path is empty. Other names are tried against each
		/// search path in order until one succeeds, so an earlier path shadows later ones.
		/// </summary>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		public static bool ResolveDottedImport(ResolverScope scope, IProject project, string dottedName, string alias, bool isWithinImportStatement, bool filterByPublicNames)
		{
			if (scope == null)
			{
				throw new ArgumentNullException(StringTable.GetString(240));
			}
			if (project == null)
			{
				throw new ArgumentNullException(StringTable.GetString(340));
			}
			if (string.IsNullOrEmpty(dottedName))
			{
				return false;
			}
			int leadingDotCount = 0;
			while (leadingDotCount < dottedName.Length && dottedName[leadingDotCount] == '.')
			{
				leadingDotCount++;
			}
			// Split keeps empty parts, so "a..b" gives an empty middle part and a trailing dot
			// gives an empty last one.
			List<string> names = dottedName.Substring(leadingDotCount).Split(new char[]
				{
					'.'
				}).ToList<string>();
			if (names == null)
			{
				return false;
			}
			if (leadingDotCount > 0)
			{
				if (string.IsNullOrEmpty(scope.SourcePath))
				{
					return false;
				}
				try
				{
					string directoryName = Path.GetDirectoryName(scope.SourcePath);
					if (!string.IsNullOrEmpty(directoryName) && Directory.Exists(directoryName))
					{
						// The first dot stands for the source directory and each extra dot adds a
						// null part meaning one level up. For "..a.b", parts [a, b] become [null,
						// a, b]: the null steps to the parent, which must be a package, then a and
						// b are resolved below it.
						for (int i = leadingDotCount - 1; i > 0; i--)
						{
							names.Insert(0, null);
						}
						DirectoryInfo directory = new DirectoryInfo(directoryName);
						return ResolveNameParts(scope, names, 0, alias, directory, isWithinImportStatement, filterByPublicNames);
					}
				}
				catch (ArgumentException)
				{
				}
				catch (IOException)
				{
				}
				catch (System.Security.SecurityException)
				{
				}
				catch (UnauthorizedAccessException)
				{
				}
				return false;
			}
			// A single-part name found among the built-in module names, by exact match, wins over
			// any file of the same name on the search paths.
			if (names.Count == 1)
			{
				IList<string> moduleNames = ModuleLoader.GetModuleNames();
				if (moduleNames != null)
				{
					int num = moduleNames.IndexOf(names[0]);
					if (num != -1)
					{
						scope.AddModuleReference(new BuiltinModuleReference(moduleNames[num]), alias, isWithinImportStatement, filterByPublicNames);
						return true;
					}
				}
			}
			string[] array = project.SearchPaths.ToArray<string>();
			for (int i = 0; i < array.Length; i++)
			{
				string text = array[i];
				if (!string.IsNullOrEmpty(text))
				{
					try
					{
						if (Directory.Exists(text))
						{
							DirectoryInfo searchDirectory = new DirectoryInfo(text);
							if (ResolveNameParts(scope, names, 0, alias, searchDirectory, isWithinImportStatement, filterByPublicNames))
							{
								return true;
							}
						}
					}
					catch (ArgumentException)
					{
					}
					catch (IOException)
					{
					}
					catch (System.Security.SecurityException)
					{
					}
					catch (UnauthorizedAccessException)
					{
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Unlike ImportDirectory, this reads the disk on every call without the scope caches,
		/// includes the file that ImportDirectory excludes, and skips no source file. It never
		/// returns null; an error returns whatever was gathered.
		/// </summary>
		public static IList<FileSystemInfo> ListImportableEntries(string path, bool includeDirectories, bool includeFiles)
		{
			List<FileSystemInfo> list = new List<FileSystemInfo>();
			if (!string.IsNullOrEmpty(path))
			{
				try
				{
					if (Directory.Exists(path))
					{
						DirectoryInfo directoryInfo = new DirectoryInfo(path);
						if (directoryInfo != null)
						{
							if (includeDirectories)
							{
								IEnumerable<DirectoryInfo> enumerateDirectories = directoryInfo.EnumerateDirectories();
								if (enumerateDirectories != null)
								{
									foreach (DirectoryInfo directoryInfo2 in enumerateDirectories)
									{
										if (ImportPathSearcher.GetPackageKind(directoryInfo2) != PackageKind.None)
										{
											list.Add(directoryInfo2);
										}
									}
								}
							}
							if (includeFiles)
							{
								IEnumerable<FileInfo> enumerateFiles = directoryInfo.EnumerateFiles(StringTable.GetString(278));
								if (enumerateFiles != null)
								{
									foreach (FileInfo file in enumerateFiles)
									{
										if (IsModuleFile(file, true))
										{
											list.Add(file);
										}
									}
								}
							}
						}
					}
				}
				catch (ArgumentException)
				{
				}
				catch (IOException)
				{
				}
				catch (System.Security.SecurityException)
				{
				}
				catch (UnauthorizedAccessException)
				{
				}
			}
			return list;
		}

		/// <summary>
		/// Returns null when the path is empty, missing or unreadable.
		/// </summary>
		public static string ReadFileText(string path)
		{
			try
			{
				if (!string.IsNullOrEmpty(path) && File.Exists(path))
				{
					return File.ReadAllText(path);
				}
			}
			catch (ArgumentException)
			{
			}
			catch (IOException)
			{
			}
			catch (System.Security.SecurityException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
			return null;
		}

		/// <summary>
		/// Entries are sorted by name, so input order does not matter. A file adds its name, UTC
		/// write ticks and length, a directory only its name, so changes inside a subdirectory
		/// leave the hash unchanged. A null list hashes the empty string. string.GetHashCode is not
		/// stable across processes on every .NET runtime.
		/// </summary>
		public static int ComputeListingHash(IList<FileSystemInfo> fsInfos)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			if (fsInfos != null)
			{
				foreach (FileSystemInfo fileSystemInfo in from fsi in fsInfos
														  orderby fsi.Name
														  select fsi)
				{
					if (fileSystemInfo != null)
					{
						FileInfo fileInfo = fileSystemInfo as FileInfo;
						if (fileInfo != null)
						{
							stringBuilder.Append(fileInfo.Name);
							stringBuilder.Append(fileInfo.LastWriteTime.ToUniversalTime().Ticks);
							stringBuilder.Append(fileInfo.Length);
						}
						else
						{
							DirectoryInfo directoryInfo = fileSystemInfo as DirectoryInfo;
							if (directoryInfo != null)
							{
								stringBuilder.Append(directoryInfo.Name);
							}
						}
					}
				}
				stringBuilder.Append(StringTable.GetString(358));
			}
			return stringBuilder.ToString().GetHashCode();
		}

		/// <summary>
		/// Returns None for an empty or missing path and on file-system errors.
		/// </summary>
		public static PackageKind GetPackageKindForPath(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				return PackageKind.None;
			}
			try
			{
				if (Directory.Exists(path))
				{
					DirectoryInfo directoryInfo = new DirectoryInfo(path);
					if (directoryInfo != null)
					{
						return GetPackageKind(directoryInfo);
					}
				}
			}
			catch (ArgumentException)
			{
			}
			catch (IOException)
			{
			}
			catch (System.Security.SecurityException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
			return PackageKind.None;
		}
	}
}
