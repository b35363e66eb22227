/*
 * Reads and writes a binary package image of Python reflection data. The layout is a signature
 * string, the format version, the package path, a library version, child package references,
 * module definitions, and last a list of built-in type entries. Writing walks the package tree and
 * gives every type it meets a number in a shared SerializationContext, so a definition and every
 * reference to it carry the same number. Reading walks the same layout in the same order and
 * places each type definition at its number. It queues the assignment of type-valued members and
 * runs that queue at the end, once every slot is filled. Any change to one Save method needs the
 * matching Load method changed in step.
 */
#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Languages.Python.Reflection.Implementation;

namespace QuaneniaSoftware.Internal {
	
	/// <summary>
	/// Provides marshaling methods for reading and writing Python reflection data.
	/// </summary>
	internal class PackageSerializer {

		/// <summary>
		/// Written right after the signature. Both readers return null when the stored value
		/// differs, so a file written with another value is never parsed.
		/// </summary>
		private const int PackageFileFormatVersion = 1069;

		/// <summary>
		/// Per-call state shared by all Load or Save steps of one package. It holds interned
		/// strings, a two-way table between type definitions and their numbers, the module being
		/// read, and the queue of actions to run once all types are placed. A new instance is made
		/// for each read or write, so numbers from different files never mix.
		/// </summary>
		private class SerializationContext {

			/// <summary>
			/// Maps each distinct string to the first instance seen, so equal names read from the
			/// file share one object.
			/// </summary>
			private Dictionary<string, string> strings;
			/// <summary>
			/// Assignments queued while reading. They must run only after every type has been
			/// placed in typesIndex.
			/// </summary>
			private IList<Action> typeLoadPostProcessOperations;
			/// <summary>
			/// Reverse of typesIndex: the number given to each type while writing.
			/// </summary>
			private Dictionary<ITypeDefinition, int> types;
			/// <summary>
			/// Types by number. While reading it can hold null gaps until all definitions and
			/// built-in entries are placed.
			/// </summary>
			private IList<ITypeDefinition> typesIndex;

			/// <summary>
			/// Module whose contents are being read. Types, fields, functions and variables copy it
			/// when they are created.
			/// </summary>
			private IModuleReference module;
			
			public IModuleReference GetCurrentModule() {
				return module;
			}
			
			public void SetCurrentModule(IModuleReference value) {
				module = value;
			}
			
			/// <summary>
			/// Runs the queued actions in the order they were queued, skipping null entries.
			/// ReadPackage calls it once, after all definitions and built-in entries are read.
			/// </summary>
			public void RunDeferredActions() {
				foreach (Action action in typeLoadPostProcessOperations) {
					if (action != null)
						action();
				}
			}
			
			/// <summary>
			/// Example: reading the name "x" twice returns the instance stored the first time, so
			/// both definitions share one string. Null passes through unchanged.
			/// </summary>
			public string InternString(string value) {
				if (value == null)
					return null;
				string element;
				// On a miss the value is stored as both key and entry, and the value itself is
				// returned.
				if (!strings.TryGetValue(value, out element))
					strings[element = value] = element;
				return element;
			}
			
			/// <summary>
			/// Out-of-range numbers, including -1 for no type, give null, and so do slots that were
			/// never filled.
			/// </summary>
			public ITypeDefinition GetTypeAt(int index) {
				if ((index >= 0) && (index < typesIndex.Count))
					return typesIndex[index];
				return null;
			}
			
			/// <summary>
			/// Numbers are given in first-seen order: the first type met gets 0, the next new one
			/// gets 1, and a type met again keeps its number. This lets a field's type get a number
			/// before its own definition is written; the definition later writes that same number.
			/// Null gives -1 without adding anything.
			/// </summary>
			public int GetTypeIndex(ITypeDefinition type) {
				if (type == null)
					return -1;
				
				int index;
				if (!types.TryGetValue(type, out index)) {
					index = typesIndex.Count;
					typesIndex.Add(type);
					types[type] = index;
				}
								
				return index;
			}
			
			/// <summary>
			/// The action sees the state at RunDeferredActions time, not at queue time.
			/// </summary>
			public void DeferAction(Action action) {
				typeLoadPostProcessOperations.Add(action);
			}
			
			/// <summary>
			/// Grows the list with null slots as needed. Example: with 2 entries and index 4,
			/// missing is max(0, 4 - 2 + 1) = 3, so three nulls are added and slot 4 is set. With
			/// index 1, missing is 0 and slot 1 is overwritten. Negative numbers are ignored.
			/// </summary>
			public void SetTypeAt(int index, ITypeDefinition type) {
				if (index >= 0) {
					int missing = Math.Max(0, index - typesIndex.Count + 1);
					while (missing-- > 0)
						typesIndex.Add(null);
					typesIndex[index] = type;
				}
			}
			
			/// <summary>
			/// Returns the live list, not a copy.
			/// </summary>
			public IList<ITypeDefinition> GetTypeList() {
				return typesIndex;
			}

			public SerializationContext() {
				strings = new Dictionary<string, string>();
				typeLoadPostProcessOperations = new List<Action>();
				types = new Dictionary<ITypeDefinition, int>();
				typesIndex = new List<ITypeDefinition>();
			}
		}
	
		/// <summary>
		/// Reads only the header. The int32 after the path is the value WritePackage stores as
		/// targetLibraryVersion; here it goes to SetIndex on the returned ModuleDefinition2. A
		/// wrong signature or version gives null, and so does an IOException or
		/// UnauthorizedAccessException.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		public IPathProvider ReadPackageHeader(Stream stream) {
			if (null == stream)
				throw new ArgumentNullException("stream");
			
			try {
				// Disposing the reader also closes the caller's stream, since the reader is built
				// without leaving the stream open.
				using (BinaryReader br = new BinaryReader(stream)) {
					string signature = br.ReadString();
					// Compared with the same string-table entry that WritePackage writes first.
					if (signature != StringTable.v5O(64858)) {
						return null;
					}
					else {
						int version = br.ReadInt32();
						if (version != PackageFileFormatVersion) {
							return null;
						}
						
						ModuleDefinition2 packageRootReference = new ModuleDefinition2() {
							Path = br.ReadString(),
						};
						packageRootReference.SetIndex(br.ReadInt32());
						
						return packageRootReference;
					}
				}
			}
			catch (System.IO.IOException) {}
			catch (UnauthorizedAccessException) {}
			
			return null;
		}
		
		/// <summary>
		/// Reads a full package in write order: header, child package references, modules, then the
		/// built-in type entries. A truncated file raises EndOfStreamException, which derives from
		/// IOException and so gives null. A wrong signature or version also gives null.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		public IPackageDefinition ReadPackage(Stream stream) {
			if (null == stream)
				throw new ArgumentNullException("stream");
			
			PackageDefinition package = null;

			try {
				using (BinaryReader br = new BinaryReader(stream)) {
					string signature = br.ReadString();
					if (signature != StringTable.v5O(64858))
						return null;

					int version = br.ReadInt32();
					if (version != PackageFileFormatVersion)
						return null;
							
					package = new PackageDefinition(br.ReadString());
					// Library version stored by WritePackage, read here only to advance the
					// stream.
					br.ReadInt32();
					SerializationContext context = new SerializationContext();

					package.packageReferences = LoadPackageReferences(br);
					package.moduleDefinitions = LoadModuleDefinitions(br, context);

					// Load builtin type references
					LoadNestedTypes(br, context);
					
					// Must come last. The queued actions look up type numbers, and the built-in
					// slots are filled only by the call just above.
					context.RunDeferredActions();
				}
			}
			catch (System.IO.IOException) {
				package = null;
			}
			
			return package;
		}
		
		/// <summary>
		/// Writes the layout ReadPackage expects. Type numbers are given while modules are written,
		/// so SaveBaseTypeDefinitions has to run after SaveModuleDefinitions to see every built-in
		/// type that was referenced. IOException and UnauthorizedAccessException are caught and the
		/// method returns normally; a null package or stream throws ArgumentNullException.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		public void WritePackage(IPackageDefinition package, Stream stream, Int32 targetLibraryVersion) {
			if (null == package)
				throw new ArgumentNullException("package");
			if (null == stream)
				throw new ArgumentNullException("stream");
			
			try {
				SerializationContext context = new SerializationContext();
				using (BinaryWriter bw = new BinaryWriter(stream)) {
				
					bw.Write(StringTable.v5O(64858));
					bw.Write(PackageFileFormatVersion);
					// BinaryWriter.Write(string) rejects null, so every string written in this
					// class uses this ?? string.Empty form.
					bw.Write(((IPackageReference)package).Path ?? string.Empty);
					bw.Write(targetLibraryVersion);
					SavePackageReferences(bw, package.ChildPackages);
					SaveModuleDefinitions(bw, context, package.Modules);
					SaveBaseTypeDefinitions(bw, context);
				}
			}
			catch (System.IO.IOException) {}
			catch (UnauthorizedAccessException) {}
		}
		
		/// <summary>
		/// Reads the text, then the alias. An empty alias, which SaveAliasedText writes for null,
		/// becomes null again; an empty text stays empty rather than null.
		/// </summary>
		private static IAliasedText LoadAliasedText(BinaryReader br, SerializationContext context) {
			string text = context.InternString(br.ReadString());
			string alias = context.InternString(br.ReadString());
			if (string.IsNullOrEmpty(alias))
				alias = null;
			return new AliasedText(text, alias);
		}
		
		/// <summary>
		/// A count of zero or less gives null rather than an empty collection. The Save methods
		/// write 0 for both null and empty lists, so the two read back the same way; most list
		/// readers below follow this pattern.
		/// </summary>
		private static AliasedTextCollection LoadAliasedTexts(BinaryReader br, SerializationContext context) {
			int count = br.ReadInt32();
			if (count > 0) {
				AliasedTextCollection code = new AliasedTextCollection();
				while (count-- > 0) {
					IAliasedText item = LoadAliasedText(br, context);
					if (item != null)
						code.Add(item);
				}
				code.SetReadOnly(true);
				return code;
			}
			
			return null;
		}
		
		/// <summary>
		/// declaringType is handed to each field so that the field points at its owning type.
		/// </summary>
		private static FieldDefinitionCollection LoadFieldDefinitions(BinaryReader br, SerializationContext context, ITypeDefinition declaringType) {
			int count = br.ReadInt32();
			FieldDefinitionCollection items = null;
			if (count > 0) {
				items = new FieldDefinitionCollection();
				while (count-- > 0) {
					IFieldDefinition item = LoadFieldDefinition(br, context, declaringType);
					if (item != null)
						items.Add(item);
				}
				items.SetReadOnlyFlag(true);
			}
			
			return items;
		}
		
		/// <summary>
		/// declaringType is null for module-level functions and is the owning type for methods.
		/// </summary>
		private static FunctionDefinitionCollection LoadFunctionDefinitions(BinaryReader br, SerializationContext context, ITypeDefinition declaringType) {
			int count = br.ReadInt32();
			FunctionDefinitionCollection items = null;
			if (count > 0) {
				items = new FunctionDefinitionCollection();
				while (count-- > 0) {
					IFunctionDefinition item = LoadFunctionDefinition(br, context, declaringType);
					if (item != null)
						items.Add(item);
				}
				items.SetReadOnly(true);
			}
			
			return items;
		}
		
		/// <summary>
		/// Reads the flag and path written by SaveModuleReference. An empty path, which is also how
		/// a null module is written, gives null even when the flag is set. A set flag with a path
		/// gives the shared built-in module and ignores the path.
		/// </summary>
		private static IModuleReference LoadModuleReference(BinaryReader br) {
			bool isBuiltin = br.ReadBoolean();
			string path = br.ReadString();
			
			if (string.IsNullOrEmpty(path))
				return null;
			
			return isBuiltin ? ModuleLoader.GetBuiltinModule() : new FileModuleReference(path);
		}
		
		/// <summary>
		/// Only a path is stored for each child package.
		/// </summary>
		private static PackageReference LoadPackageReference(BinaryReader br) {
			return new PackageReference(br.ReadString());
		}
		
		private static PackageReferenceCollection LoadPackageReferences(BinaryReader br) {
			int count = br.ReadInt32();
			if (count > 0) {
				PackageReferenceCollection code = new PackageReferenceCollection();
				while (count-- > 0) {
					PackageReference packageReference = LoadPackageReference(br);
					if (packageReference != null)
						code.Add(packageReference);
				}
				code.SetReadOnly(true);
				return code;
			}
			
			return null;
		}
		
		/// <summary>
		/// Sets the current module first so the types, functions and variables read below capture
		/// it. Values are read in SaveModuleDefinition's order. A missing timestamp was written as
		/// 0 ticks and reads back as a DateTime of 0 ticks, not null; a missing size reads back as
		/// 0.
		/// </summary>
		private static ModuleDefinition LoadModuleDefinition(BinaryReader br, SerializationContext context) {
			string path = br.ReadString();
			context.SetCurrentModule(new FileModuleReference(path));
			DateTime fileLastModifiedDateTime = new DateTime(br.ReadInt64());
			long fileSize = br.ReadInt64();
			IEnumerable<string> publicNames = LoadStrings(br);
			IEnumerable<string> externalNameReferences = LoadStrings(br);
			ImportDefinitionCollection imports = LoadImportDefinitions(br, context);
			TypeDefinitionCollection types = LoadTypeDefinitions(br, context);
			FunctionDefinitionCollection functions = LoadFunctionDefinitions(br, context, null);
			VariableDefinitionCollection variables = LoadVariableDefinitions(br, context);

			return new ModuleDefinition(path) {
				FileLastModifiedDateTime = fileLastModifiedDateTime,
				FileSize = fileSize,
				publicNames = publicNames,
				externalNameReferences = externalNameReferences,
				imports = imports,
				types = types,
				functions = functions,
				variables = variables,
			};
		}
		
		private static ModuleDefinitionCollection LoadModuleDefinitions(BinaryReader br, SerializationContext context) {
			int count = br.ReadInt32();
			if (count > 0) {
				ModuleDefinitionCollection code = new ModuleDefinitionCollection();
				while (count-- > 0) {
					ModuleDefinition moduleDefinition = LoadModuleDefinition(br, context);
					if (moduleDefinition != null)
						code.Add(moduleDefinition);
				}
				code.SetReadOnly(true);
				return code;
			}

			return null;
		}
		
		/// <summary>
		/// Reads the trailing entries written by SaveBaseTypeDefinitions and puts the matching
		/// built-in type at each stored number. Only entries whose module name equals the
		/// string-table value are handled; the others are read and skipped, leaving their slot
		/// empty. The object type is matched by name first, and every other name goes through the
		/// built-in type table's indexer.
		/// </summary>
		private static void LoadNestedTypes(BinaryReader br, SerializationContext context) {
			int count = br.ReadInt32();
			while (count-- > 0) {
				int index = br.ReadInt32();
				string moduleName = br.ReadString();
				string typeName = br.ReadString();
				if (moduleName == StringTable.v5O(11160)) {
					if (typeName == ModuleLoader.GetBuiltinTypes().GetObjectType().Name)
						context.SetTypeAt(index, ModuleLoader.GetBuiltinTypes().GetObjectType());
					else
						context.SetTypeAt(index, ModuleLoader.GetBuiltinTypes().GetAllTypes()[typeName]);
				}
			}
		}
		
		/// <summary>
		/// The kind is stored as text. Each of three string-table values maps to one kind, and
		/// anything else, including the empty string, maps to None. The type is set later through
		/// the queue, because its number may refer to a type not yet placed.
		/// </summary>
		private static ParameterDefinition LoadParameterDefinition(BinaryReader br, SerializationContext context) {
			string name = context.InternString(br.ReadString());
			ParameterKind2 kind = ParameterKind2.None;
			string kindText = context.InternString(br.ReadString());
			if (kindText == StringTable.v5O(64784))
				kind = ParameterKind2.Optional;
			else if (kindText == StringTable.v5O(64804))
				kind = ParameterKind2.Tuple;
			else if (kindText == StringTable.v5O(64818))
				kind = ParameterKind2.Dictionary;
			int typeIndex = br.ReadInt32();
			
			TextRange typeRange = LoadTextRange(br);
			
			ParameterDefinition item = new ParameterDefinition(name, kind);
			item.typeExpressionRange = typeRange;
			// The lambda captures typeIndex, so the lookup happens when RunDeferredActions runs.
			context.DeferAction(() => item.typeDefinition = context.GetTypeAt(typeIndex));
			
			return item;
		}
		
		private static ParameterDefinitionCollection LoadParameterDefinitions(BinaryReader br, SerializationContext context) {
			int count = br.ReadInt32();
			if (count > 0) {
				ParameterDefinitionCollection code = new ParameterDefinitionCollection();
				while (count-- > 0) {
					IParameterDefinition parameter = LoadParameterDefinition(br, context); 
					if (parameter != null)
						code.Add(parameter);
				}
				
				code.SetReadOnly(true);
				return code;
			}
			
			return null;
		}
		
		/// <summary>
		/// A negative start or end gives TextRange.Deleted. Example: (5, 9) reads as a range from 5
		/// to 9, while (-1, 9) reads as Deleted.
		/// </summary>
		private static TextRange LoadTextRange(BinaryReader br) {
			int start = br.ReadInt32();
			int end = br.ReadInt32();

			if (start >= 0)
				if (end >= 0)
					return new TextRange(start, end);			
			return TextRange.Deleted;
		}
		
		/// <summary>
		/// Reads the number first and places the new type at it before reading its members, so the
		/// slot is filled before any queued action runs. Members follow SaveTypeDefinition's order:
		/// base types, methods, fields, nested types. Methods and fields get this type as their
		/// declaringType.
		/// </summary>
		private static TypeDefinition LoadTypeDefinition(BinaryReader br, SerializationContext context) {
			int index = br.ReadInt32();
			
			string name = context.InternString(br.ReadString());
			string docstring = br.ReadString();
			TextRange textRange = LoadTextRange(br);
			
			TypeDefinition item = new TypeDefinition() {
				typeName = name,
				docstring = docstring,
				declaringModule = context.GetCurrentModule(),
				textRange = textRange,
			};
			context.SetTypeAt(index, item);
			
			item.baseTypes = LoadTypeReferences(br, context);
			item.methods = LoadFunctionDefinitions(br, context, item);
			item.fields = LoadFieldDefinitions(br, context, item);
			// Nested types are read recursively and take the same current module.
			item.nestedTypes = LoadTypeDefinitions(br, context);
		
			return item;
		}

		private static TypeDefinitionCollection LoadTypeDefinitions(BinaryReader br, SerializationContext context) {
			int count = br.ReadInt32();
			
			TypeDefinitionCollection types = null;
			if (count > 0) {
				types = new TypeDefinitionCollection();
				while (count-- > 0) {
					TypeDefinition type = LoadTypeDefinition(br, context);
					if (type != null)
						types.Add(type);
				}
				types.SetReadOnly(true);
			}
			
			return types;
		}
		
		/// <summary>
		/// A non-negative index is looked up only when the returned function runs, so it finds
		/// types placed later. With index -1, built-in names go to the built-in table and
		/// everything else becomes a by-name reference.
		/// </summary>
		private static Func<ITypeReference> LoadTypeReference(BinaryReader br, SerializationContext context) {
			int index = br.ReadInt32();
			IModuleReference module = LoadModuleReference(br);
			string name = context.InternString(br.ReadString());
			// Module and name are read even when the index is used, because SaveTypeReference
			// always writes them.
			if (index != -1)
				return () => context.GetTypeAt(index);
			
			ITypeReference reference = ((module != null) && module.IsBuiltin) ? (ITypeReference)ModuleLoader.GetBuiltinTypes().GetAllTypes()[name] : new TypeReference() {
				declaringModule = module,
				typeName = name
			};
			return () => reference;
		}
		
		/// <summary>
		/// Returns the collection at once, but it stays empty and writable until RunDeferredActions
		/// fills it. At that point it is filled in stored order, references that resolve to null
		/// are dropped, and it is marked read-only.
		/// </summary>
		private static TypeReferenceCollection LoadTypeReferences(BinaryReader br, SerializationContext context) {
			int count = br.ReadInt32();
			TypeReferenceCollection items = null;
			if (count > 0) {
				items = new TypeReferenceCollection();
				List<Func<ITypeReference>> resolvers = new List<Func<ITypeReference>>();
				while (count-- > 0)
					resolvers.Add(LoadTypeReference(br, context));
				// Filled later because indices may refer to types not read yet.
				context.DeferAction(() => {
					foreach (Func<ITypeReference> resolver in resolvers) {
						ITypeReference item = resolver();
						if (item != null)
							items.Add(item);
					}
					items.SetReadOnly(true);
				});
			}
			
			return items;
		}
		
		/// <summary>
		/// Unlike the other lists, a count of -1 means null and a count of zero means an empty
		/// array, matching SaveStrings. Empty strings are dropped, so the result can be shorter
		/// than the count.
		/// </summary>
		private static IEnumerable<string> LoadStrings(BinaryReader br) {
			int count = br.ReadInt32();
			IList<string> strings = null;
			if (count >= 0) {
				strings = new List<string>();
				while (count-- > 0) {
					string str = br.ReadString();
					if (!string.IsNullOrEmpty(str))
						strings.Add(str);
				}
				strings = strings.ToArray();
			}
			
			return strings;
		}
		
		/// <summary>
		/// The source is one aliased text; the merged names are a list that is null when none were
		/// written.
		/// </summary>
		private static ImportDefinition LoadImportDefinition(BinaryReader br, SerializationContext context) {
			IAliasedText source = LoadAliasedText(br, context);
			AliasedTextCollection mergedNames = LoadAliasedTexts(br, context);
			return new ImportDefinition() {
				source = source,
				mergedNames = mergedNames,
			};
		}
		
		private static ImportDefinitionCollection LoadImportDefinitions(BinaryReader br, SerializationContext context) {
			int count = br.ReadInt32();
			ImportDefinitionCollection items = null;
			if (count > 0) {
				items = new ImportDefinitionCollection();
				while (count-- > 0) {
					IImportDefinition item = LoadImportDefinition(br, context);
					if (item != null)
						items.Add(item);
				}
				items.SetReadOnly(true);
			}
			
			return items;
		}
		
		/// <summary>
		/// Values are read in SaveFieldDefinition's order: name, static flag, type number, type
		/// range. The type is assigned by the queue, and a number of -1 gives a null type.
		/// </summary>
		private static FieldDefinition LoadFieldDefinition(BinaryReader br, SerializationContext context, ITypeDefinition declaringType) {
			string name = context.InternString(br.ReadString());
			bool isStatic = br.ReadBoolean();
			int typeIndex = br.ReadInt32();
			
			TextRange typeRange = LoadTextRange(br);
			
			FieldDefinition field = new FieldDefinition() {
				name = name,
				isStatic = isStatic,
				moduleReference = context.GetCurrentModule(),
				declaringType = declaringType,
				typeExpressionRange = typeRange,
			};
			
			context.DeferAction(() => field.type = context.GetTypeAt(typeIndex));
			
			return field;
		}
		
		/// <summary>
		/// Values are read in SaveFunctionDefinition's order: name, docstring, range, class and
		/// static flags, parameters, return type number and its range. The docstring is not
		/// interned.
		/// </summary>
		private static FunctionDefinition LoadFunctionDefinition(BinaryReader br, SerializationContext context, ITypeDefinition declaringType) {
			string name = context.InternString(br.ReadString());
			string docstring = br.ReadString();
			
			TextRange textRange = LoadTextRange(br);
			bool isClassMethod = br.ReadBoolean();
			bool isStaticMethod = br.ReadBoolean();
			ParameterDefinitionCollection parameters = LoadParameterDefinitions(br, context);
			int returnTypeIndex = br.ReadInt32();
			TextRange returnTypeRange = LoadTextRange(br);
			
			FunctionDefinition function = new FunctionDefinition() {
				name = name,
				docstring = docstring,
				moduleReference = context.GetCurrentModule(),
				declaringType = declaringType,
				isClassMethod = isClassMethod,
				isStaticMethod = isStaticMethod,
				parameters = parameters,
				returnTypeExpressionRange = returnTypeRange,
				textRange = textRange,
			};
			
			// The return type stays null until the queue runs.
			context.DeferAction(() => function.returnType = context.GetTypeAt(returnTypeIndex));
			
			return function;
		}
		
		/// <summary>
		/// Same pattern as fields: name, type number and range are read, and the type is set later.
		/// </summary>
		private static ReflectedVariable LoadVariableDefinition(BinaryReader br, SerializationContext context) {
			string name = context.InternString(br.ReadString());
			int index = br.ReadInt32();
			TextRange typeRange = LoadTextRange(br);
			ReflectedVariable variable = new ReflectedVariable() {
				name = name,
				declaringModule = context.GetCurrentModule(),
				typeExpressionRange = typeRange,
			};
			context.DeferAction(() => variable.type = context.GetTypeAt(index));
			return variable;
		}
		
		private static VariableDefinitionCollection LoadVariableDefinitions(BinaryReader br, SerializationContext context) {
			int count = br.ReadInt32();
			VariableDefinitionCollection items = null;
			if (count > 0) {
				items = new VariableDefinitionCollection();
				while (count-- > 0) {
					ReflectedVariable variable = LoadVariableDefinition(br, context);
					if (variable != null)
						items.Add(variable);
				}
				items.SetReadOnly(true);
			}
			
			return items;
		}
		
		/// <summary>
		/// A null text or alias is written as empty; LoadAliasedText turns an empty alias back into
		/// null.
		/// </summary>
		private static void SaveAliasedText(BinaryWriter bw, IAliasedText aliasedText) {
			bw.Write(aliasedText.Text ?? string.Empty);
			bw.Write(aliasedText.Alias ?? string.Empty);
		}
		
		/// <summary>
		/// Null entries are filtered out before counting, so the count matches the items that
		/// follow. A null list writes 0. The other list writers below follow this pattern.
		/// </summary>
		private static void SaveAliasedTexts(BinaryWriter bw, IEnumerable<IAliasedText> aliasedTexts) {
			if (aliasedTexts != null) {
				aliasedTexts = aliasedTexts.Where(a => a != null);
				bw.Write(aliasedTexts.Count());
				foreach (IAliasedText aliasedText in aliasedTexts)
					SaveAliasedText(bw, aliasedText);
			}
			else {
				bw.Write(0);
			}
		}
		
		/// <summary>
		/// From every type given a number during this write, picks those whose declaring module is
		/// built-in, and writes the number, module name and type name for each. It must run after
		/// all modules are written so that the list is complete. GetTypeIndex here only returns
		/// existing numbers, since every type in the list already has one.
		/// </summary>
		private static void SaveBaseTypeDefinitions(BinaryWriter bw, SerializationContext context) {
			IList<ITypeDefinition> builtins = context.GetTypeList().Where((t) => ((t != null) && (t.DeclaringModule != null) && t.DeclaringModule.IsBuiltin)).ToArray();
			bw.Write(builtins.Count());
			foreach (ITypeDefinition type in builtins) {
				bw.Write(context.GetTypeIndex(type));
				bw.Write(type.DeclaringModule.Name ?? string.Empty);
				bw.Write(type.Name ?? string.Empty);
			}
		}
		
		/// <summary>
		/// GetTypeIndex may give the field's type its number here, before its definition is written
		/// or without one. A type that is neither built-in nor defined in this package reads back
		/// as null.
		/// </summary>
		private static void SaveFieldDefinition(BinaryWriter bw, SerializationContext context, IFieldDefinition field) {
			bw.Write(field.Name ?? string.Empty);
			bw.Write(field.IsStatic);
			bw.Write(context.GetTypeIndex(field.Type));
			SaveTextRange(bw, field.TypeExpressionTextRange);
		}
		
		private static void SaveFieldDefinitions(BinaryWriter bw, SerializationContext context, IEnumerable<IFieldDefinition> fields) {
			if (fields != null) {
				fields = fields.Where((f) => f != null);
				bw.Write(fields.Count());
				foreach (IFieldDefinition field in fields)
					SaveFieldDefinition(bw, context, field);
			}
			else {
				bw.Write(0);
			}
		}
		
		/// <summary>
		/// The order here must match LoadFunctionDefinition.
		/// </summary>
		private static void SaveFunctionDefinition(BinaryWriter bw, SerializationContext context, IFunctionDefinition function) {
			bw.Write(function.Name ?? string.Empty);
			bw.Write(function.Docstring ?? string.Empty);
			SaveTextRange(bw, function.TextRange);
			bw.Write(function.IsClassMethod);
			bw.Write(function.IsStaticMethod);
			SaveParameterDefinitions(bw, context, function.Parameters);
			bw.Write(context.GetTypeIndex(function.ReturnType));
			SaveTextRange(bw, function.ReturnTypeExpressionTextRange);
		}
		
		private static void SaveFunctionDefinitions(BinaryWriter bw, SerializationContext context, IEnumerable<IFunctionDefinition> functions) {
			if (functions != null) {
				functions = functions.Where((f) => f != null);
				bw.Write(functions.Count());
				foreach (IFunctionDefinition function in functions)
					SaveFunctionDefinition(bw, context, function);
			}
			else {
				bw.Write(0);
			}
		}
		
		private static void SaveImportDefinition(BinaryWriter bw, IImportDefinition importDefinition) {
			SaveAliasedText(bw, importDefinition.Source);
			SaveAliasedTexts(bw, importDefinition.MergedNames);
		}
		
		private static void SaveImportDefinitions(BinaryWriter bw, IEnumerable<IImportDefinition> importDefinitions) {
			if (importDefinitions != null) {
				importDefinitions = importDefinitions.Where((i) => i != null);
				bw.Write(importDefinitions.Count());
				foreach (IImportDefinition importDefinition in importDefinitions)
					SaveImportDefinition(bw, importDefinition);
			}
			else {
				bw.Write(0);
			}
		}
		
		/// <summary>
		/// A null timestamp and a null size are written as 0.
		/// </summary>
		private static void SaveModuleDefinition(BinaryWriter bw, SerializationContext context, IModuleDefinition moduleDefinition) {
			bw.Write(((IModuleReference)moduleDefinition).Path ?? string.Empty);
			bw.Write(moduleDefinition.FileLastModifiedDateTime.HasValue ? moduleDefinition.FileLastModifiedDateTime.Value.Ticks : 0);
			bw.Write(moduleDefinition.FileSize ?? (Int64)0);
			SaveStrings(bw, moduleDefinition.PublicNames);
			SaveStrings(bw, moduleDefinition.ExternalPublicNameReferences);
			SaveImportDefinitions(bw, moduleDefinition.Imports);
			SaveTypeDefinitions(bw, context, moduleDefinition.Types);
			SaveFunctionDefinitions(bw, context, moduleDefinition.Functions);
			SaveVariableDefinitions(bw, context, moduleDefinition.Variables);
		}
		
		private static void SaveModuleDefinitions(BinaryWriter bw, SerializationContext context, IEnumerable<IModuleDefinition> moduleDefinitions) {
			if (moduleDefinitions != null) {
				moduleDefinitions = moduleDefinitions.Where((m) => m != null);
				bw.Write(moduleDefinitions.Count());
				foreach (IModuleDefinition moduleDefinition in moduleDefinitions)
					SaveModuleDefinition(bw, context, moduleDefinition);
			}
			else {
				bw.Write(0);
			}
		}
		
		/// <summary>
		/// A null module is written as false and an empty path, which LoadModuleReference reads
		/// back as null.
		/// </summary>
		private static void SaveModuleReference(BinaryWriter bw, IModuleReference module) {
			if (module != null) {
				bw.Write(module.IsBuiltin);
				bw.Write(module.Path ?? string.Empty);
			}
			else {
				bw.Write(false);
				bw.Write(string.Empty);
			}
		}
		
		/// <summary>
		/// Only the path is stored; LoadPackageReference reads it back into a new PackageReference.
		/// </summary>
		private static void SavePackageReference(BinaryWriter bw, IPackageReference packageReference) {
			if (packageReference != null) {
				bw.Write(packageReference.Path ?? string.Empty);
			}
		}
		
		private static void SavePackageReferences(BinaryWriter bw, IEnumerable<IPackageReference> references) {
			if (references != null) {
				references = references.Where((p) => p != null);
				bw.Write(references.Count());
				foreach (IPackageReference reference in references)
					SavePackageReference(bw, reference);
			}
			else {
				bw.Write(0);
			}
		}
		
		/// <summary>
		/// The kind is written as one of three string-table values, checked in the order optional,
		/// tuple, dictionary. A parameter flagged as more than one kind is stored as the first
		/// match, and a parameter with no kind gets the empty string.
		/// </summary>
		private static void SaveParameterDefinition(BinaryWriter bw, SerializationContext context, IParameterDefinition parameter) {
			bw.Write(parameter.Name ?? string.Empty);
			if (parameter.IsOptional)
				bw.Write(StringTable.v5O(64784));
			else if (parameter.IsTuple)
				bw.Write(StringTable.v5O(64804));
			else if (parameter.IsDictionary)
				bw.Write(StringTable.v5O(64818));
			else
				bw.Write(string.Empty);
			bw.Write(context.GetTypeIndex(parameter.Type));
			SaveTextRange(bw, parameter.TypeExpressionTextRange);
		}
		
		private static void SaveParameterDefinitions(BinaryWriter bw, SerializationContext context, IEnumerable<IParameterDefinition> parameters) {
			if (parameters != null) {
				parameters = parameters.Where((p) => p != null);
				bw.Write(parameters.Count());
				foreach (IParameterDefinition parameter in parameters)
					SaveParameterDefinition(bw, context, parameter);
			}
			else {
				bw.Write(0);
			}
		}

		/// <summary>
		/// Writes -1 for a null list so LoadStrings can tell null from empty. Entries are not
		/// filtered here, but empty ones are dropped on load.
		/// </summary>
		private static void SaveStrings(BinaryWriter bw, IEnumerable<string> strings) {
			if (strings != null) {
				bw.Write(strings.Count());
				foreach (string str in strings)
					bw.Write(str);
			}
			else {
				bw.Write((Int32)(-1));
			}
		}
		
		/// <summary>
		/// Offsets are written as they are; a negative one makes LoadTextRange return
		/// TextRange.Deleted.
		/// </summary>
		private static void SaveTextRange(BinaryWriter bw, TextRange textRange) {
			bw.Write(textRange.StartOffset);
			bw.Write(textRange.EndOffset);
		}
		
		/// <summary>
		/// The number goes first so the reader can place the type before reading its members. If a
		/// field or parameter already referenced this type, GetTypeIndex returns that earlier
		/// number.
		/// </summary>
		private static void SaveTypeDefinition(BinaryWriter bw, SerializationContext context, ITypeDefinition type) {
			bw.Write(context.GetTypeIndex(type));
			
			bw.Write(type.Name ?? string.Empty);
			bw.Write(type.Docstring ?? string.Empty);
			SaveTextRange(bw, type.TextRange);
			SaveTypeReferences(bw, context, type.BaseTypes);
			SaveFunctionDefinitions(bw, context, type.Methods);
			SaveFieldDefinitions(bw, context, type.Fields);
			SaveTypeDefinitions(bw, context, type.NestedTypes);
		}
		
		private static void SaveTypeDefinitions(BinaryWriter bw, SerializationContext context, IEnumerable<ITypeDefinition> types) {
			if (types != null) {
				types = types.Where((t) => t != null);
				bw.Write(types.Count());
				foreach (ITypeDefinition type in types)
					SaveTypeDefinition(bw, context, type);
			}
			else {
				bw.Write(0);
			}
		}

		/// <summary>
		/// A type that is a definition gets its number, while a plain reference gives -1, and the
		/// reader then rebuilds it from module and name. Module and name are written in both cases.
		/// </summary>
		private static void SaveTypeReference(BinaryWriter bw, SerializationContext context, ITypeReference typeReference) {
			bw.Write(context.GetTypeIndex(typeReference as ITypeDefinition));
			if (typeReference != null) {
				SaveModuleReference(bw, typeReference.DeclaringModule);
				bw.Write(typeReference.Name ?? string.Empty);
			}
		}
		
		private static void SaveTypeReferences(BinaryWriter bw, SerializationContext context, IEnumerable<ITypeReference> typeReferences) {
			if (typeReferences != null) {
				typeReferences = typeReferences.Where((t) => t != null);
				bw.Write(typeReferences.Count());
				foreach (ITypeReference typeReference in typeReferences)
					SaveTypeReference(bw, context, typeReference);
			}
			else {
				bw.Write(0);
			}
		}

		/// <summary>
		/// Values are written in the order LoadVariableDefinition reads them: name, type number,
		/// type range.
		/// </summary>
		private static void SaveVariableDefinition(BinaryWriter bw, SerializationContext context, IVariableDefinition variable) {
			bw.Write(variable.Name ?? string.Empty);
			bw.Write(context.GetTypeIndex(variable.Type));
			SaveTextRange(bw, variable.TypeExpressionTextRange);
		}
		
		private static void SaveVariableDefinitions(BinaryWriter bw, SerializationContext context, IEnumerable<IVariableDefinition> variables) {
			if (variables != null) {
				variables = variables.Where((v) => v != null);
				bw.Write(variables.Count());
				foreach (IVariableDefinition variable in variables)
					SaveVariableDefinition(bw, context, variable);
			}
			else {
				bw.Write(0);
			}
		}
	}
}
