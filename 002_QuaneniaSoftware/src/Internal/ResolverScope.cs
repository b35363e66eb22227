namespace QuaneniaSoftware.Internal {
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.IO;
   using QuaneniaSoftware.Text;
   using QuaneniaSoftware.Text.Parsing;
   using QuaneniaSoftware.Text.Languages.Python;
   using QuaneniaSoftware.Text.Languages.Python.Ast;
   using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;
   using QuaneniaSoftware.Text.Languages.Python.Resolution;
   using QuaneniaSoftware.Text.Languages.Python.Resolution.Implementation;
   using QuaneniaSoftware.Text.Languages.Python.Reflection;
   using QuaneniaSoftware.Text.Languages.Python.Reflection.Implementation;

   /// <summary>
   /// Represents a scope that collects <see cref="IResolverResult"/> instances during a resolution operation.
   /// </summary>
   internal class ResolverScope {
      /// <summary>
      /// Cleared only through IsEnabled, and copied into each child scope when it is created.
      /// </summary>
      private bool continueResolution = true;
      private IDictionary<string, ITypeResolverResult> dataTypes;
      private int currentRecursionDepth;
      private IModuleDefinition currentModule;
      private IDictionary<string, bool> fileResolutionOptions;
      /// <summary>
      /// Keyed by upper-cased member name; each entry is the results dictionary of a committed
      /// frame, kept as-is.
      /// </summary>
      private IDictionary<string, Dictionary<string, IResolverResult>> memberResolutionCache;
      /// <summary>
      /// Frames pushed by TryBeginScope and popped by CommitScope; while any frame is open, every
      /// Add method writes to the top frame instead of the scope's results.
      /// </summary>
      private Stack<ScopeFrame> resolverStateStack;
      private AstModuleLoader resolverContext;
      private IResolverRequest request;
      private IDictionary<string, IPackageDefinition> packageModules;
      private string sourceModulePath;
      private IResolverResult topResult;
      /// <summary>
      /// Null until the first Add call, and set back to null by Reset; ToResultSet treats null as
      /// empty.
      /// </summary>
      private IDictionary<string, IResolverResult> results;
      private IDictionary<Expression, ITypeDefinition> updatedExpressionTypeMap;
      private IDictionary<string, IDictionary<string, DirectoryInfo>> updatedTypeCompletionDataMap;
      private IDictionary<string, IDictionary<string, FileInfo>> updatedTypeCompletionFileMap;

      /// <summary>
      /// Initializes a new instance of the <see cref="ResolverScope"/> class.
      /// </summary>
      public ResolverScope(IResolverRequest request, AstModuleLoader resolverContext, IModuleDefinition currentModule = null, string sourceModulePath = null, int currentRecursionDepth = 0) {

         // These maps are created per scope, but CreateChildScope swaps the shared ones for the
         // parent's instances, so those are shared across the whole scope tree.
         this.fileResolutionOptions = new Dictionary<string, bool>();
         this.memberResolutionCache = new Dictionary<string, Dictionary<string, IResolverResult>>();
         this.resolverStateStack = new Stack<ScopeFrame>();
         this.packageModules = new Dictionary<string, IPackageDefinition>();
         this.updatedExpressionTypeMap = new Dictionary<Expression, ITypeDefinition>();
         this.updatedTypeCompletionDataMap = new Dictionary<string, IDictionary<string, DirectoryInfo>>();
         this.updatedTypeCompletionFileMap = new Dictionary<string, IDictionary<string, FileInfo>>();

         // The field maps above are already allocated before these checks, so a failed check
         // throws after that work.
         if (request == null) throw new ArgumentNullException("request");
         if (resolverContext == null) throw new ArgumentNullException("resolverContext");
         this.request = request;
         this.resolverContext = resolverContext;
         this.currentModule = currentModule;
         this.sourceModulePath = sourceModulePath;
         this.currentRecursionDepth = currentRecursionDepth;
      }

      /// <summary>
      /// Adds a result.
      /// </summary>
      /// <param name="name">The name to use.</param>
      /// <param name="result">The result.</param>
      private void AddResult(string name, IResolverResult result) {
         // The first result added at the root level becomes FirstResult; later adds never replace
         // it, and Reset clears it.
         if (this.topResult == null) {
            this.topResult = result;
         } // if

         // Callers check ContainsKey first, because Dictionary.Add throws on a duplicate name.
         this.results.Add(name, result);
      } // AddResult

      /// <summary>
      /// Approximates the source module path from the request.
      /// </summary>
      private void ApproximateSourceModulePath() {
         // Runs only while no path is known; a path set explicitly or found once is never looked
         // up again.
         if (this.sourceModulePath == null) {
            if ((this.request != null) && (this.request.Context != null)) {
               var sourceLocation = this.request.Context.SnapshotOffset;
               var snapshot = sourceLocation.Snapshot;
               if (snapshot != null) {
                  // Only an ICodeDocument yields a file name; any other document leaves the path
                  // null, so the next read tries again.
                  var document = snapshot.Document as ICodeDocument;
                  if (document != null) {
                     this.sourceModulePath = document.FileName;
                  } // if
               } // if
            } // if
         } // if
      } // ApproximateSourceModulePath

      /// <summary>
      /// Prepares the results for receiving new <see cref="IResolverResult"/> instances.
      /// </summary>
      private void PrepareResults() {
         if (this.results == null) {
            this.results = new Dictionary<string, IResolverResult>();
         } // if
      } // PrepareResults

      /// <summary>
      /// Adds the specified field definition.
      /// </summary>
      /// <param name="field">The <see cref="IFieldDefinition"/> to add.</param>
      /// <param name="alias">An optional alias.</param>
      /// <param name="fieldType">An optional field type override.</param>
      public void AddField(IFieldDefinition field, string alias, ITypeDefinition fieldType) {
         if (field == null) throw new ArgumentNullException("field");

         this.PrepareResults();
         // An alias wins over the field's own name; a null name means nothing is added.
         var name = alias ?? field.Name;
         if (name != null) {
            if (this.resolverStateStack.Count > 0) {
               var activeState = this.resolverStateStack.Peek();
               // First one in wins: a later add under the same name in the same frame is dropped
               // silently.
               if (!activeState.Results.ContainsKey(name)) {
                  // The field type override falls back to the declared field type.
                  activeState.Results.Add(name, new FieldResolverResult(field, name, fieldType ?? field.Type, true));
               } // if
            } else {
               if (!this.results.ContainsKey(name)) {
                  this.AddResult(name, new FieldResolverResult(field, name, fieldType ?? field.Type, true));
               } // if
            } // if
         } // if
      } // AddField

      /// <summary>
      /// Adds the specified function definition.
      /// </summary>
      /// <param name="function">The <see cref="IFunctionDefinition"/> to add.</param>
      /// <param name="alias">An optional alias.</param>
      /// <param name="referenceKind">A <see cref="FunctionReferenceKind"/>.</param>
      /// <param name="returnType">An optional return type override.</param>
      /// <param name="argumentList">An optional set of <see cref="Argument"/> instances that were used to invoke the function.</param>
      public void AddFunction(IFunctionDefinition function, string alias, FunctionReferenceKind referenceKind, ITypeDefinition returnType, IList<Argument> argumentList) {
         if (function == null) throw new ArgumentNullException("function");

         this.PrepareResults();
         var name = alias ?? function.Name;
         if (name != null) {
            if (this.resolverStateStack.Count > 0) {
               var activeState = this.resolverStateStack.Peek();
               if (!activeState.Results.ContainsKey(name)) {
                  // The alias is passed here rather than the resolved name, so the result may
                  // carry a null alias while being stored under function.Name.
                  activeState.Results.Add(name, new FunctionResolverResult(function, alias, referenceKind, returnType ?? function.ReturnType, true, argumentList));
               } // if
            } else {
               if (!this.results.ContainsKey(name)) {
                  this.AddResult(name, new FunctionResolverResult(function, alias, referenceKind, returnType ?? function.ReturnType, true, argumentList));
               } // if
            } // if
         } // if
      } // AddFunction

      /// <summary>
      /// Adds the specified module with the given name.
      /// </summary>
      /// <param name="name">The name of the module to add.</param>
      /// <param name="alias">An optional alias.</param>
      /// <param name="isImported">A value indicating whether the result was imported.</param>
      /// <param name="nameIsExplicit">A value indicating whether the name can only be used to explictly fetch the item.</param>
      public void AddModule(string name, string alias, bool isImported, bool nameIsExplicit) {
         if (name == null) throw new ArgumentNullException("name");
         // Wraps the bare name in a FileModuleReference, so its Name becomes the storage key when
         // no alias is given.
         this.AddModuleReference(new FileModuleReference(name), alias, isImported, nameIsExplicit);
      } // AddModule

      /// <summary>
      /// Adds the specified module reference.
      /// </summary>
      /// <param name="module">The <see cref="IModuleReference"/> to add.</param>
      /// <param name="alias">An optional alias.</param>
      /// <param name="isImported">A value indicating whether the result was imported.</param>
      /// <param name="nameIsExplicit">A value indicating whether the name can only be used to explictly fetch the item.</param>
      public void AddModuleReference(IModuleReference module, string alias, bool isImported, bool nameIsExplicit) {
         if (module == null) throw new ArgumentNullException("module");

         this.PrepareResults();
         var name = alias ?? module.Name;
         if (name != null) {
            if (this.resolverStateStack.Count > 0) {
               var activeState = this.resolverStateStack.Peek();
               if (!activeState.Results.ContainsKey(name)) {
                  activeState.Results.Add(name, new ModuleResolverResult(module, alias, isImported, nameIsExplicit));
               } // if
            } else {
               if (!this.results.ContainsKey(name)) {
                  this.AddResult(name, new ModuleResolverResult(module, alias, isImported, nameIsExplicit));
               } // if
            } // if
         } // if
      } // AddModuleReference

      /// <summary>
      /// Adds the package with the given name.
      /// </summary>
      /// <param name="package">The name of the package to add.</param>
      /// <param name="alias">An optional alias.</param>
      /// <param name="isImported">A value indicating whether the result was imported.</param>
      /// <param name="nameIsExplicit">A value indicating whether the name can only be used to explictly fetch the item.</param> 
      public void AddPackage(string package, string alias, bool isImported, bool nameIsExplicit) {
         if (package == null) throw new ArgumentNullException("package");

         this.PrepareResults();
         var packageReference = new PackageReference(package);
         // The key comes from the PackageReference built from the string, which may differ from
         // the raw package text.
         var name = alias ?? packageReference.Name;
         if (name != null) {
            if (this.resolverStateStack.Count > 0) {
               var activeState = this.resolverStateStack.Peek();
               if (!activeState.Results.ContainsKey(name)) {
                  activeState.Results.Add(name, new PackageResolverResult(packageReference, alias, isImported, nameIsExplicit));
               } // if
            } else {
               if (!this.results.ContainsKey(name)) {
                  this.AddResult(name, new PackageResolverResult(packageReference, alias, isImported, nameIsExplicit));
               } // if
            } // if
         } // if
      } // AddPackage

      /// <summary>
      /// Adds the specified parameter definition.
      /// </summary>
      /// <param name="parameter">The <see cref="IParameterDefinition"/> to add.</param>
      /// <param name="alias">An optional alias.</param>
      /// <param name="type">An optional type.</param>
      /// <param name="typeIsInstance">A value indicating whether the result is an instance of the type.</param>
      public void AddParameter(IParameterDefinition parameter, string alias, ITypeDefinition type, bool typeIsInstance) {
         if (parameter == null) throw new ArgumentNullException("parameter");

         this.PrepareResults();
         var name = alias ?? parameter.Name;
         if (name != null) {
            // The type comes from the first of these that is non-null: the argument, the declared
            // parameter type, then TypeResults looked up by parameter.Name (not by alias).
            if (type == null) {
               type = parameter.Type;
               if (type == null) {
                  ITypeResolverResult dataType;
                  // dataTypes may still be null here because TypeResults allocates it lazily; the
                  // null-conditional then makes the lookup count as a miss.
                  if (this.dataTypes?.TryGetValue(parameter.Name, out dataType) == true) {
                     type = dataType.Type;
                     // A type found in TypeResults also overrides the caller's typeIsInstance
                     // flag.
                     typeIsInstance = dataType.TypeIsInstance;
                  } // if
               } // if
            } // if

            if (this.resolverStateStack.Count > 0) {
               var activeState = this.resolverStateStack.Peek();
               if (!activeState.Results.ContainsKey(name)) {
                  activeState.Results.Add(name, new ParameterResolverResult(parameter, alias, type, typeIsInstance));
               } // if
            } else {
               if (!this.results.ContainsKey(name)) {
                  this.AddResult(name, new ParameterResolverResult(parameter, alias, type, typeIsInstance));
               } // if
            } // if
         } // if
      } // AddParameter

      /// <summary>
      /// Adds the specified result.
      /// </summary>
      /// <param name="result">The <see cref="IResolverResult"/> to add.</param> 
      public void AddExistingResult(IResolverResult result) {
         if (result == null) throw new ArgumentNullException("result");

         this.PrepareResults();
         // The result's own Name is the key, so a result with no name is ignored.
         var name = result.Name;
         if (name != null) {
            if (this.resolverStateStack.Count > 0) {
               var activeState = this.resolverStateStack.Peek();
               if (!activeState.Results.ContainsKey(name)) {
                  activeState.Results.Add(name, result);
               } // if
            } else {
               if (!this.results.ContainsKey(name)) {
                  this.AddResult(name, result);
               } // if
            } // if
         } // if
      } // AddExistingResult

      /// <summary>
      /// Adds the specified type definition.
      /// </summary>
      /// <param name="type">The <see cref="ITypeDefinition"/> to add.</param>
      /// <param name="alias">An optional alias.</param>
      /// <param name="nameIsExplicit">A value indicating whether the name can only be used to explictly fetch the item.</param>
      public void AddType(ITypeDefinition type, string alias, bool nameIsExplicit) {
         if (type == null) throw new ArgumentNullException("type");

         this.PrepareResults();
         var name = alias ?? type.Name;
         if (name != null) {
            if (this.resolverStateStack.Count > 0) {
               var activeState = this.resolverStateStack.Peek();
               if (!activeState.Results.ContainsKey(name)) {
                  activeState.Results.Add(name, new TypeResolverResult(type, alias, nameIsExplicit));
               } // if
            } else {
               if (!this.results.ContainsKey(name)) {
                  this.AddResult(name, new TypeResolverResult(type, alias, nameIsExplicit));
               } // if
            } // if
         } // if
      } // AddType

      /// <summary>
      /// Adds the specified variable definition.
      /// </summary>
      /// <param name="variable">The <see cref="IVariableDefinition"/> to add.</param>
      /// <param name="alias">An optional alias.</param>
      /// <param name="variableType">An optional variable type override.</param>
      public void AddVariable(IVariableDefinition variable, string alias, ITypeDefinition variableType) {
         if (variable == null) throw new ArgumentNullException("variable");

         this.PrepareResults();
         var name = alias ?? variable.Name;
         if (name != null) {
            if (this.resolverStateStack.Count > 0) {
               var activeState = this.resolverStateStack.Peek();
               if (!activeState.Results.ContainsKey(name)) {
                  activeState.Results.Add(name, new VariableResolverResult(variable, alias, variableType ?? variable.Type, true));
               } // if
            } else {
               if (!this.results.ContainsKey(name)) {
                  this.AddResult(name, new VariableResolverResult(variable, alias, variableType ?? variable.Type, true));
               } // if
            } // if
         } // if
      } // AddVariable

      /// <summary>
      /// Gets or sets a value indicating whether the scope is enabled.
      /// </summary>
      public bool IsEnabled {
         get { return this.continueResolution; }
         set { this.continueResolution = value; }
      } // IsEnabled

      /// <summary>
      /// Gets the type results.
      /// </summary>
      public IDictionary<string, ITypeResolverResult> TypeResults {
         // Created on first read, so this property never returns null, even after Reset.
         get {
            if (this.dataTypes == null) {
               this.dataTypes = new Dictionary<string, ITypeResolverResult>();
            } // if
            return this.dataTypes;
         } // get
      } // TypeResults

      /// <summary>
      /// Resets the collected results.
      /// </summary>
      public void Reset() {
         // Only per-pass state is cleared; caches, frames, the resolution options and the shared
         // maps are kept.
         this.results = null;
         this.dataTypes = null;
         this.topResult = null;
      } // Reset

      /// <summary>
      /// Creates a child <see cref="ResolverScope"/>.
      /// </summary>
      /// <returns>A <see cref="ResolverScope"/>.</returns>
      public ResolverScope CreateChildScope() {
         // Shared maps are passed by reference, so changes made in the child show up in the
         // parent. The results, the frame stack, the member cache and the resolution options start
         // fresh. Depth goes up by one per level, e.g. 0 for the root, 2 for a grandchild.
         return new ResolverScope(this.request, this.resolverContext, this.currentModule, this.sourceModulePath, this.currentRecursionDepth + 1) { continueResolution = this.continueResolution, updatedTypeCompletionFileMap = this.updatedTypeCompletionFileMap, updatedTypeCompletionDataMap = this.updatedTypeCompletionDataMap, packageModules = this.packageModules, updatedExpressionTypeMap = this.updatedExpressionTypeMap };
      } // CreateChildScope

      /// <summary>
      /// Returns the collected results.
      /// </summary>
      /// <returns>An <see cref="IResolverResultSet"/>.</returns>
      public IResolverResultSet ToResultSet() {
         var results = new ResolverResultSet();
         if (this.results != null) {
            foreach (var result in this.results.Values) {
               // Order follows the dictionary's enumeration, not a sort.
               if (result != null) results.Results.Add(result);
            } // foreach
         } // if

         return results;
      } // ToResultSet

      /// <summary>
      /// Gets the updated type completion directory information.
      /// </summary>
      public IDictionary<string, IDictionary<string, DirectoryInfo>> Directories {
         get { return this.updatedTypeCompletionDataMap; }
      } // Directories

      /// <summary>
      /// Gets the updated type completion file information.
      /// </summary>
      public IDictionary<string, IDictionary<string, FileInfo>> Files {
         get { return this.updatedTypeCompletionFileMap; }
      } // Files

      /// <summary>
      /// Gets the module definition within which the resolution is taking place.
      /// </summary>
      public IModuleDefinition ModuleDefinition {
         get { return this.currentModule; }
      } // ModuleDefinition

      /// <summary>
      /// Gets the <see cref="AstModuleLoader"/> used by the resolution operation.
      /// </summary>
      public AstModuleLoader Environment {
         get { return this.resolverContext; }
      } // Environment

      /// <summary>
      /// Gets the <see cref="IResolverRequest"/> for the current resolution operation.
      /// </summary>
      public IResolverRequest Request {
         get { return this.request; }
      } // Request

      /// <summary>
      /// Gets or sets an approximation of the source module path within which the resolution is taking place.
      /// </summary>
      public string SourcePath {
         get {
            // Each read tries to fill in a missing path from the request context before returning
            // it.
            this.ApproximateSourceModulePath();
            return this.sourceModulePath;
         } // get
         set { this.sourceModulePath = value; }
      } // SourcePath

      /// <summary>
      /// Gets the package modules.
      /// </summary>
      public IDictionary<string, IPackageDefinition> Packages {
         get { return this.packageModules; }
      } // Packages

      /// <summary>
      /// Gets the top result from <see cref="results" />.
      /// </summary>
      public IResolverResult FirstResult {
         get { return this.topResult; }
      } // FirstResult

      /// <summary>
      /// Clears the aliases of the active scope frame.
      /// </summary>
      public void ClearTopAliases() {
         if (this.resolverStateStack.Count > 0) {
            this.resolverStateStack.Peek().Aliases = null;
         } // if
      } // ClearTopAliases

      /// <summary>
      /// Commits the active scope frame, adding its results to the enclosing scope.
      /// </summary>
      /// <param name="cacheResults">A value indicating whether the results of the frame should be cached.</param>
      /// <param name="resolutionKey">An optional key under which the resolution option is tracked.</param>
      /// <param name="allowResolution">A value indicating whether resolution is allowed for the key.</param>
      public void CommitScope(bool cacheResults, string resolutionKey, bool allowResolution) {
         if (resolutionKey != null) {
            // Records the option even if no frame is open, so later TryBeginScope calls with this
            // key can be refused.
            this.fileResolutionOptions[resolutionKey] = allowResolution;
         } // if

         if (this.resolverStateStack.Count > 0) {
            var scopeFrame = this.resolverStateStack.Pop();
            IDictionary<string, string> aliases = null;
            // The alias filter comes from the enclosing frame, read after the pop, not from the
            // frame being committed.
            if (this.resolverStateStack.Count > 0) {
               aliases = this.resolverStateStack.Peek().Aliases;
            } // if

            foreach (var result in scopeFrame.Results) {
               string alias = null;
               // With an alias map present, only results named in it are passed up; a null map
               // passes everything. E.g. the map {"path": "p"} passes only "path", under the name
               // "p".
               if ((aliases == null) || (aliases.TryGetValue(result.Key, out alias))) {
                  // An empty alias, or one equal to the current name, keeps the original instance
                  // instead of cloning it.
                  if ((!string.IsNullOrEmpty(alias)) && (result.Value.Name != alias)) {
                     // AddExistingResult now runs with the popped frame gone, so results land in
                     // the enclosing frame, or at the root if there is none.
                     this.AddExistingResult(result.Value.Clone(alias));
                  } else {
                     this.AddExistingResult(result.Value);
                  } // if
               } // if
            } // foreach

            if (cacheResults) {
               // Cached under the upper-cased frame name, so a later TryBeginScope for the same
               // member replays these results instead of traversing it again.
               this.memberResolutionCache[scopeFrame.Name] = scopeFrame.Results;
            } // if
         } // if
      } // CommitScope

      /// <summary>
      /// Sets the aliases used when adding results.
      /// </summary>
      /// <param name="aliases">The aliases.</param>
      public void SetAliases(IDictionary<string, string> aliases) {
         if (this.resolverStateStack.Count > 0) {
            this.resolverStateStack.Peek().Aliases = aliases;
         } // if
      } // SetAliases

      /// <summary>
      /// Determines whether the specified member requires traversal.
      /// <para>This method also pushes a new context onto the resovler stack so that results do not overwrite each other.</para>
      /// </summary>
      /// <param name="member">The name of the member being tested.</param>
      /// <param name="resultType">An optional key under which the resolution option is tracked.</param>
      /// <returns>True if the member has not yet been traversed; otherwise, false.</returns>
      public bool TryBeginScope(string member, string resultType) {
         // Names are compared without regard to case: "Foo" and "FOO" share a frame and a cache
         // entry. A null member throws here.
         var memberUpper = member.ToUpperInvariant();
         // A member already on the stack means a cycle, e.g. a module importing itself, so
         // traversal is refused to stop endless recursion.
         if (this.resolverStateStack.Any(m => m.Name == memberUpper)) {
            return false;
         } // if

         if (resultType != null) {
            bool fileResolutionOption;
            // Refused only when the key was committed with allowResolution false; an unknown key
            // is allowed.
            if ((this.fileResolutionOptions.TryGetValue(resultType, out fileResolutionOption)) && (!fileResolutionOption)) {
               return false;
            } // if
         } // if

         Dictionary<string, IResolverResult> results;
         if (this.memberResolutionCache.TryGetValue(memberUpper, out results)) {
            IDictionary<string, string> aliases = null;
            if (this.resolverStateStack.Count > 0) {
               aliases = this.resolverStateStack.Peek().Aliases;
            } // if

            // Replays the cached results with the same alias filtering as CommitScope, into the
            // current top frame or the root.
            foreach (var result in results) {
               string alias = null;
               if ((aliases == null) || (aliases.TryGetValue(result.Key, out alias))) {
                  if (!string.IsNullOrEmpty(alias) && (result.Value.Name != alias)) {
                     this.AddExistingResult(result.Value.Clone(alias));
                  } else {
                     this.AddExistingResult(result.Value);
                  } // if
               } // if
            } // foreach

            // A cache hit pushes no frame, so the caller must not call CommitScope for it.
            return false;
         } // if

         // Only a true return pushes a frame; every true return must be matched by exactly one
         // CommitScope to keep the stack balanced.
         this.resolverStateStack.Push(new ScopeFrame(memberUpper));

         return true;
      } // TryBeginScope

      /// <summary>
      /// Gets the updated expression type map.
      /// </summary>
      public IDictionary<Expression, ITypeDefinition> ExpressionTypes {
         get { return this.updatedExpressionTypeMap; }
      } // ExpressionTypes

      /// <summary>
      /// Represents a frame on the scope stack.
      /// </summary>
      private class ScopeFrame {
         private Dictionary<string, IResolverResult> results = new Dictionary<string, IResolverResult>();
         private IDictionary<string, string> aliases;
         private string name;

         /// <summary>
         /// Initializes a new instance of the <see cref="ScopeFrame"/> class.
         /// </summary>
         public ScopeFrame(string name) {
            // The name is set once here and is used both for cycle detection and as the cache key.
            this.Name = name;
         } // ScopeFrame

         /// <summary>
         /// Gets or sets the aliases.
         /// </summary>
         public IDictionary<string, string> Aliases
         {
            get { return this.aliases; }
            set { this.aliases = value; }
         } // Aliases

         /// <summary>
         /// Gets the name of the frame.
         /// </summary>
         public string Name
         {
            get { return this.name; }
            private set { this.name = value; }
         } // Name

         /// <summary>
         /// Gets the set of our results.
         /// </summary>
         public Dictionary<string, IResolverResult> Results
         {
            get { return this.results; }
         } // Results
      } // ScopeFrame
   } // ResolverScope
} // QuaneniaSoftware.Internal
