namespace QuaneniaSoftware.Internal {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using QuaneniaSoftware.Text.Languages.Python;
    using QuaneniaSoftware.Text.Languages.Python.Ast;
    using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;
    using QuaneniaSoftware.Text.Languages.Python.Reflection;
    using QuaneniaSoftware.Text.Languages.Python.Resolution;
    using QuaneniaSoftware.Text.Parsing.Implementation;

    /// <summary>Provides access to built-in objects and modules.</summary>
    internal abstract class ModuleLoader {
        /// <summary>
        /// These fields are lazy singletons, created on first request with a plain null check and
        /// no locking. Concurrent first calls may each build an instance, and one of them will be
        /// lost.
        /// </summary>
        private static BuiltinConstants builtinConstants;
        private static BuiltinFunctionTable builtinFunctionTable;
        private static IModuleReference builtinModule;
        private static PythonBuiltinsRegistry builtinTypes;
        /// <summary>
        /// This caches parsed modules by name for the life of the process. A failed load is not
        /// cached, so it is retried on every request.
        /// </summary>
        private static ModuleDefinitionCollection moduleCache;

        /// <summary>Gets the list of known built-in module names.</summary>
        /// <returns>The list of known built-in module names.</returns>
        public static IList<string> GetModuleNames() {
            // A new array is returned on each call, so a caller that changes it does not affect
            // later calls.
            return new string[] {
                StringTable.Get(11444),StringTable.Get(11458),StringTable.Get(11474),StringTable.Get(11492),StringTable.Get(11512),
                StringTable.Get(11526),StringTable.Get(11540),StringTable.Get(11568),StringTable.Get(11576),StringTable.Get(11598),
                StringTable.Get(11616),StringTable.Get(11628),StringTable.Get(11640),StringTable.Get(11656),StringTable.Get(11672),
                StringTable.Get(11688),StringTable.Get(11698),StringTable.Get(11710),StringTable.Get(11726),
            };
        }

        /// <summary>Gets the module definition for the specified builtin module reference.</summary>
        /// <param name="resolver">The <see cref="IResolver"/> requesting builtin resolution.</param>
        /// <param name="moduleReference">The <see cref="IModuleReference"/> for which to get the corresponding module definition.</param>
        /// <returns>The module definition for the specified builtin module reference.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="resolver"/> is <see langword="null"/>. <paramref name="moduleReference"/> is <see langword="null"/>.</exception>
        public static IModuleDefinition LoadModule(IResolver resolver, IModuleReference moduleReference) {
            // Both arguments are checked before the cache is touched, so a null argument never
            // creates the cache.
            if (resolver == null) throw new ArgumentNullException(StringTable.Get(56));
            if (moduleReference == null) throw new ArgumentNullException(StringTable.Get(996));

            // The cache is created on first use and then read through a local variable.
            if (moduleCache == null) moduleCache = new ModuleDefinitionCollection();
            ModuleDefinitionCollection cache = moduleCache;

            // The cache is keyed by moduleReference.Name. Two references with the same name share
            // one definition, even if their paths differ.
            IModuleDefinition result = cache[moduleReference.Name];
            if (result == null) {
                // A name with no bundled script yields null here. In that case nothing is parsed
                // and null is returned.
                string script = GetModuleScript(moduleReference.Name);
                if (!string.IsNullOrEmpty(script)) {
                    result = ParseModule(resolver, moduleReference, script);
                    // Only a successful parse is added to the cache, so a failed parse never
                    // leaves a null entry behind.
                    if (result != null) cache.Add(result);
                }
            }
            return result;
        }


        /// <summary>Gets the built-in module script.</summary>
        /// <param name="name">The name of the built-in module to return.</param>
        /// <returns>The script of the built-in module, or <see langword="null"/> if it was not found.</returns>
        private static string GetModuleScript(string name) {
            // All built-in modules come from one embedded resource. Each module's script sits
            // between a start tag and an end tag built from the module name.
            string resourcePath = StringTable.Get(11262) + StringTable.Get(11354);
            string moduleTagStart = StringTable.Get(11408);
            // The end tag is built before the try block. Only the start tag depends on content
            // having been read.
            string endTag = moduleTagStart + name + StringTable.Get(11432);

            // The whole resource is read again on every call. Only the parsed result is cached, in
            // LoadModule.
            try {
                // If the resource is missing, stream is null and the StreamReader constructor
                // throws ArgumentNullException. The ArgumentException handler catches it and the
                // method returns null.
                using (Stream stream = typeof(ModuleLoader).Assembly.GetManifestResourceStream(resourcePath)) {
                    string content = new StreamReader(stream).ReadToEnd();

                    if (!string.IsNullOrEmpty(content)) {
                        string startTag = moduleTagStart + name + StringTable.Get(11416);
                        // The comparison is ordinal, so tag matching does not depend on the
                        // current culture.
                        int start = content.IndexOf(startTag, StringComparison.Ordinal);
                        if (start != -1) {
                            // This moves past the start tag so that the tag text is not part of
                            // the returned script.
                            start += startTag.Length;
                            // The search for the end tag starts after the start tag. An earlier
                            // end tag for the same name is therefore ignored.
                            int end = content.IndexOf(endTag, start, StringComparison.Ordinal);
                            if (end != -1) {
                                // For example, if the start tag ends at index 40 and the end tag
                                // begins at 140, the script is the 100 characters from 40 to 139.
                                content = content.Substring(start, end - start);
                                return content;
                            }
                        }
                    }
                }
            }
            catch (ArgumentException) { }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }

            // This covers a missing resource, an empty resource, a missing tag, and any handled
            // read error.
            return null;
        }


        /// <summary>
        /// Parses a script synchronously and resolves it as the given module. It returns null if
        /// the script is empty or the parser produces no Python compilation unit.
        /// </summary>
        private static IModuleDefinition ParseModule(IResolver resolver, IModuleReference moduleReference, string scriptBody) {
            if (string.IsNullOrEmpty(scriptBody)) return null;

            // Parse the built-in script
            ParseRequest parseRequest = new ParseRequest(StringTable.Get(11240) + moduleReference.Name, new Text.Implementation.StringTextBufferReader(scriptBody), new Text.Languages.Python.Implementation.PythonParser(), null);
            // The parse runs directly on the calling thread rather than through any parse queue.
            IPythonParseData parseData = parseRequest.Parser.Parse(parseRequest) as IPythonParseData;
            if (parseData != null) {
                // Only a CompilationUnit can be resolved. Any other AST shape yields null.
                CompilationUnit compilationUnit = parseData.Ast as CompilationUnit;
                if (compilationUnit != null) {
                    // Resolve the module
                    return resolver.LoadAndResolveModule(moduleReference.Path, compilationUnit, false);
                }
            }

            return null;
        }


        /// <summary>Gets the built-in variables.</summary>
        /// <returns>The built-in variables.</returns>
        public static BuiltinConstants GetRegistry() {
            // The registry of built-in constants is created on first request and shared
            // afterwards.
            if (builtinConstants == null) builtinConstants = new BuiltinConstants();
            return builtinConstants;
        }

        /// <summary>Gets the built-in functions.</summary>
        /// <returns>The built-in functions.</returns>
        public static BuiltinFunctionTable GetBuiltinFunctionTable() {
            // Building this table constructs every built-in function definition, so it is delayed
            // until first use.
            if (builtinFunctionTable == null) builtinFunctionTable = new BuiltinFunctionTable();
            return builtinFunctionTable;
        }

        /// <summary>Gets the module reference for the builtin module.</summary>
        /// <returns>The module reference for the builtin module.</returns>
        public static IModuleReference GetBuiltinModule() {
            // Only one reference to the builtin module exists, and every ClassDefinition points
            // its declaring module at it.
            if (builtinModule == null) builtinModule = new BuiltinModuleReference(StringTable.Get(11160));
            return builtinModule;
        }

        /// <summary>Gets the built-in types.</summary>
        /// <returns>The built-in types.</returns>
        public static PythonBuiltinsRegistry GetBuiltinTypes() {
            // This registry supplies the return types used in BuiltinFunctionTable, so it must be
            // available before that table is built.
            if (builtinTypes == null) builtinTypes = new PythonBuiltinsRegistry();
            return builtinTypes;
        }

    }
}
