using QuaneniaSoftware.Internal;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Languages.Python.Reflection.Implementation;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.Implementation;
using QuaneniaSoftware.Text.Utility;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace QuaneniaSoftware.Text.Languages.Python.Reflection.Implementation {

	/// <summary>An implementation of <see cref="IPackageRepository"/> that can get and set package definitions from a cache on disk.</summary>
	/// <remarks>This type supports the UI infrastructure and is not intended to be used directly from your code.</remarks>
	public class FileBasedPackageRepository : IPackageRepository {

		private class CacheUpdateParser : IParser, IKeyedObject {

			private FileBasedPackageRepository owner;

			public CacheUpdateParser(FileBasedPackageRepository owner) {
				this.owner = owner;
			}

			public string Key {
				get {
					// This fixed key identifies the cache update parser as the same parser on
					// every request.
					return "8BDBB4065A65778AC21DFCD19FC39D07";
				}
			}

			/// <summary>Starts a parse of the specified request.</summary>
			/// <param name="request">The <see cref="IParseRequest"/> to start parsing.</param>
			/// <returns>An <see cref="IParseData"/> object containing the result of the parse operation.</returns>
			/// <exception cref="ArgumentNullException"><i>request</i> is <see langword="null"/> (<b>Nothing</b> in Visual Basic).</exception>
			public IParseData Parse(IParseRequest request) {
				if (request == null)
					throw new ArgumentNullException("request");

				// The request text is the directory path itself, not source code; QueueParse wraps
				// the path in a text buffer reader for this purpose.
				string path = request.TextBufferReader.GetSubstring(0, request.TextBufferReader.Length);
				this.owner.UpdatePackageCache(path);

				// The work here is the cache-writing side effect, so no parse data is returned.
				return null;
			}

			/// <summary>Queues a request to persist the data at the specified location.</summary>
			/// <param name="path">The path to persist.</param>
			public void QueueParse(string path) {

				// The request key is the path with a ":" prefix, so repeated requests for one
				// directory share a key.
				var request = new ParseRequest(":" + path, new StringTextBufferReader(path), this, null);
				request.Priority = 100;
				request.RepeatedRequestPause = 0;
				var dispatcher = AmbientParseRequestDispatcherProvider.Dispatcher;
				if (dispatcher != null)
					dispatcher.QueueRequest(request);
				else
					request.Parser.Parse(request);
			}
		}

		private object syncRoot = new object();
		private CacheUpdateParser cacheUpdateParser;
		private string cachePath;

		/// <summary>Initializes a new instance of the <see cref="FileBasedPackageRepository"/> class.</summary>
		/// <param name="cachePath">The path being cached to.</param>
		public FileBasedPackageRepository(string cachePath) {
			this.CachePath = cachePath;
			this.cacheUpdateParser = new CacheUpdateParser(this);
		}

		/// <summary>
		/// Files are parsed and resolved into modules and directories become sub-package
		/// references; entries that are neither are skipped, as are files whose parse yields no
		/// compilation unit.
		/// </summary>
		private static IPackageDefinition CreatePackageDefinition(string path, IEnumerable<FileSystemInfo> importInfos) {
			PythonParser parser = null;
			List<IPackageReference> subPackages = new List<IPackageReference>();
			List<IModuleDefinition> modules = new List<IModuleDefinition>();

			if (importInfos != null) {
				IProject project = null;

				foreach (FileSystemInfo importInfo in importInfos) {
					if (importInfo != null) {
						FileInfo fileInfo = importInfo as FileInfo;
						if (fileInfo != null) {
							string content = ImportPathSearcher.ReadFileText(fileInfo.FullName) ?? string.Empty;
							if (parser == null)
								parser = new PythonParser();
							
							IPythonParseData parseData = ParseText(parser, content) as IPythonParseData;
							if (parseData?.Ast is Ast.Implementation.CompilationUnit compilationUnit) {
								if (project == null) {
									// One project and one parser are created lazily and shared by
									// every file in the listing, so a directory with no parsable
									// file never creates either.
									project = new Project();
									((QuaneniaSoftware.Internal.PythonResolver)project.Resolver).MaximumImportRecursionLevel = 1;
								}

								IModuleDefinition module = project.Resolver.LoadAndResolveModule(fileInfo.FullName, compilationUnit, false);
								if (module != null) {
									// The write time is stored in UTC so the cached value does not
									// depend on the local time zone.
									module.FileLastModifiedDateTime = fileInfo.LastWriteTime.ToUniversalTime();
									module.FileSize = fileInfo.Length;
									modules.Add(module);
								}
							}
						}
						else {
							DirectoryInfo directoryInfo = importInfo as DirectoryInfo;
							if (directoryInfo != null)
								subPackages.Add(new QuaneniaSoftware.Internal.PackageReference(directoryInfo.FullName));
						}
					}
				}
			}

			var result = new QuaneniaSoftware.Internal.PackageDefinition(path);

			if (subPackages.Count > 0)
				result.packageReferences = QuaneniaSoftware.Internal.PackageReferenceCollection.CreateFrom(subPackages);

			if (modules.Count > 0)
				result.moduleDefinitions = QuaneniaSoftware.Internal.ModuleDefinitionCollection.FromItems(modules);

			return result;
		}

		[SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase")]
		private static string GetCacheFileName(string path) {
			// Case is folded before hashing, so paths differing only in case share one cache file.
			path = path?.ToLowerInvariant();

			int hashCode = (path != null) ? ComputeHash(path) : 0;
			string fileName = (path != null) ? Path.GetFileName(path) : null;

			// Only placeholders 1 to 3 are used, so the file name argument at index 0 is never
			// written; "C:\Lib\os" gives "3-<hex hash>.reflection-cache". The literal 3 is part of
			// every name, and changing it makes existing cache files unreachable.
			return string.Format(CultureInfo.InvariantCulture, "{1}-{2}{3}",
				fileName,
				3,
				hashCode.ToString("X", CultureInfo.InvariantCulture),
				".reflection-cache"
			);
		}

		/// <summary>
		/// This hash is computed here rather than with string.GetHashCode, whose value can differ
		/// across runtimes and processes, so cache file names stay stable on disk.
		/// </summary>
		private static int ComputeHash(string content) {
			unchecked {
				int hash1 = 352654597;
				int hash2 = hash1;
				for (int index = 0; index < content.Length; index += 2) {
					hash1 = ((hash1 << 5) + hash1) ^ content[index];
					// For an odd length, the last character feeds hash1 only, and the loop stops
					// before content[index + 1] would go out of range.
					if (index == content.Length - 1)
						break;
					hash2 = ((hash2 << 5) + hash2) ^ content[index + 1];
				}
				return hash1 + (hash2 * 1566083941);
			}
		}

		internal static Ast.Implementation.CompilationUnit ParseCompilationUnit(IProject project, string path) {
			if (project == null)
				throw new ArgumentNullException("project");
			if (!string.IsNullOrEmpty(path)) {
				string document = ImportPathSearcher.ReadFileText(path) ?? string.Empty;
				if (string.IsNullOrEmpty(document))
					return null;

				var parseData = ParseText(new PythonParser(), document) as IPythonParseData;
				if (parseData != null)
					return parseData.Ast as Ast.Implementation.CompilationUnit;
			}
			return null;
		}

		private static IParseData ParseText(PythonParser parser, string content) {
			if (parser == null)
				throw new ArgumentNullException("parser");

			// Create an atomic snapshot containing the source file
			var document = new CodeDocument();
			document.SetText(content);
			var snapshot = document.CurrentSnapshot;
			var textBufferReader = snapshot.GetReader(0).BufferReader;

			// Create parse request that will parse the file contained in the parse data
			var request = new ParseRequest(Guid.NewGuid().ToString(), textBufferReader, parser, document);
			request.Snapshot = snapshot;
			return parser.Parse(request);
		}

		/// <summary>Adds or replaces the package definition for the specified directory in the cache, if the cached one is missing or out of date.</summary>
		/// <param name="path">The path of an imported directory.</param>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private void UpdatePackageCache(string path) {
			// With no cache path set, caching is turned off and nothing is read or written.
			if (string.IsNullOrEmpty(this.CachePath))
				return;

			// Get children
			var importInfos = ImportPathSearcher.ListImportableEntries(path, true, true);
			if (importInfos == null)
				return;

			// Generate hash code from the children
			int hashCode = ImportPathSearcher.ComputeListingHash(importInfos);

			// Build full path
			var filePath = GetCacheFileName(path);
			var serializer = new PackageSerializer();
			filePath = Path.Combine(this.CachePath, filePath);

			// Try to load cached package header, if it exists
			IPathProvider header = null;
			// The lock keeps the header read from overlapping with another write to the same cache
			// directory within this instance.
			lock (syncRoot) {
				if (File.Exists(filePath)) {
					try {
						using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
							header = serializer.ReadPackageHeader(fileStream);
					}
					catch (ArgumentException) {
					}
					catch (DirectoryNotFoundException) {
					}
					catch (FileNotFoundException) {
					}
					catch (IOException) {
					}
					catch (NotSupportedException) {
					}
					catch (System.Security.SecurityException) {
					}
					catch (UnauthorizedAccessException) {
					}

					// Check it
					if ((header != null) && ((header.Path != path) || (header.GetLength() != hashCode)))
						header = null;
				}
			}

			if (header != null)
				return;

			// No match - rewrite it
			var pd = CreatePackageDefinition(path, importInfos);
			if ((pd == null) || string.IsNullOrEmpty(pd.Path))
				return;

			// Cache that
			lock (syncRoot) {
				bool directoryExists = Directory.Exists(this.CachePath);
				if (!directoryExists) {
					try {
						directoryExists = Directory.CreateDirectory(this.CachePath) != null;
					}
					catch (ArgumentException) {
					}
					catch (DirectoryNotFoundException) {
					}
					catch (IOException) {
					}
					catch (NotSupportedException) {
					}
					catch (System.Security.SecurityException) {
					}
					catch (UnauthorizedAccessException) {
					}
				}

				if (directoryExists) {
					try {
						// FileMode.Create truncates any stale file, and FileShare.None keeps
						// readers out until the write finishes.
						using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None)) {
							serializer.WritePackage(pd, fs, hashCode);
						}
					}
					catch (ArgumentException) {
					}
					catch (DirectoryNotFoundException) {
					}
					catch (FileNotFoundException) {
					}
					catch (IOException) {
					}
					catch (NotSupportedException) {
					}
					catch (System.Security.SecurityException) {
					}
					catch (UnauthorizedAccessException) {
					}
				}
			}
		}

		/// <summary>Gets the path being cached to.</summary>
		/// <value>A <see cref="string"/> containing the path being cached to.</value>
		public string CachePath {
			get {
				return this.cachePath;
			}
			set {
				this.cachePath = value;
			}
		}

		/// <summary>Gets the definition for the specified directory.</summary>
		/// <param name="path">The specified directory.</param>
		/// <returns>An <see cref="IPackageDefinition"/> containing the definition for the specified directory, if any; otherwise, returns <see langword="null"/> (<b>Nothing</b> in Visual Basic).</returns>
		/// <exception cref="ArgumentNullException"><i>path</i> is <see langword="null"/> (<b>Nothing</b> in Visual Basic).</exception>
		public IPackageDefinition GetPackageDefinition(string path) {
			// An empty path throws ArgumentNullException too, not only null.
			if (string.IsNullOrEmpty(path))
				throw new ArgumentNullException("path");

			if (!string.IsNullOrEmpty(this.CachePath)) {
				// Get cache file name
				string cacheFileName = GetCacheFileName(path);
				var serializer = new PackageSerializer();

				// Build full path
				var filePath = Path.Combine(this.CachePath, cacheFileName);

				// Try to load cached package definition, if it exists
				IPackageDefinition pd = null;
				try {
					lock (syncRoot) {
						if (File.Exists(filePath)) {
							using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
								pd = serializer.ReadPackage(fileStream);
						}
					}
				}
				catch (ArgumentException) {
				}
				catch (FileNotFoundException) {
				}
				catch (IOException) {
				}
				catch (NotSupportedException) {
				}
				catch (System.Security.SecurityException) {
				}
				catch (UnauthorizedAccessException) {
				}

				// Make sure the file matches the path
				if ((pd != null) && (string.Compare(pd.Path, path, StringComparison.OrdinalIgnoreCase) != 0)) {
					pd = null;
				}

				return pd;
			}

			return null;
		}

		/// <summary>Queues an update of the repository for the specified directory.</summary>
		/// <param name="path">The specified directory.</param>
		/// <param name="isRootPath">Whether the path is a root import path.</param>
		/// <param name="recurse"><see langword="true"/> if the update should recurse any found sub-directories; otherwise, <see langword="false"/>.</param>
		public void QueuePackageCacheUpdate(string path, bool isRootPath, bool recurse) {
			if (string.IsNullOrEmpty(path))
				throw new ArgumentNullException("path");

			if (string.IsNullOrEmpty(this.CachePath))
				return;

			// Non-root directories are queued only when they count as packages; a root path is
			// always queued.
			if (!isRootPath && (ImportPathSearcher.GetPackageKindForPath(path) == PackageKind.None))
				return;

			this.cacheUpdateParser.QueueParse(path);

			if (recurse) {
				// Recursion happens on the calling thread while the parses are queued, so very
				// deep trees recurse deeply here.
				var infos = ImportPathSearcher.ListImportableEntries(path, true, false);
				if (infos != null) {
					foreach (FileSystemInfo info in infos) {
						DirectoryInfo di = info as DirectoryInfo;
						// Sub-directories are always passed as non-root, so each one must itself
						// be a package before it is queued or its children are visited.
						if (di != null)
							QueuePackageCacheUpdate(di.FullName, false, recurse);
					}
				}
			}
		}
	}
}
