/*
 * Models reflection data for Python code: parameters, types and type references, three
 * name-indexed collection classes that hold them, and a project that owns a resolver, active
 * modules and search paths. Create fills a new collection from a sequence and then marks it
 * read-only, but a null or empty sequence gets that class's shared, read-only Empty instance
 * instead. Lookups by name go through a dictionary that is built on the first lookup and kept from
 * then on. TypeDefinition derives from TypeReference and returns the shared Empty collections for
 * any member fields still unset. Adding a search path to a Project queues a package cache update
 * while holding the resolver lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using System.Linq;
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Text.Languages.Python.Reflection.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Resolution;
using QuaneniaSoftware.Text.Utility;

#nullable enable

namespace QuaneniaSoftware.Internal
{
    /// <summary>
    /// Ordered list of parameter definitions that can also be searched by parameter name. Items are
    /// added through the Collection&lt;T&gt; base, and name lookups use a dictionary cached on
    /// first use.
    /// </summary>
    internal class ParameterDefinitionCollection : QuaneniaSoftware.Text.Utility.SimpleSynchronizedCollection<QuaneniaSoftware.Text.Languages.Python.Reflection.IParameterDefinition>, QuaneniaSoftware.Text.Languages.Python.Reflection.IParameterDefinitionCollection, QuaneniaSoftware.Text.Utility.IObservableCollection<QuaneniaSoftware.Text.Languages.Python.Reflection.IParameterDefinition>, System.Collections.Generic.IList<QuaneniaSoftware.Text.Languages.Python.Reflection.IParameterDefinition>, System.Collections.Generic.ICollection<QuaneniaSoftware.Text.Languages.Python.Reflection.IParameterDefinition>, System.Collections.Generic.IEnumerable<QuaneniaSoftware.Text.Languages.Python.Reflection.IParameterDefinition>, System.Collections.IEnumerable {
        /// <summary>
        /// Name-to-parameter cache. It stays null until the first lookup by name, then
        /// GetNameDictionary fills and keeps it.
        /// </summary>
        private System.Collections.Generic.IDictionary<string, QuaneniaSoftware.Text.Languages.Python.Reflection.IParameterDefinition> nameDictionary;
        /// <summary>
        /// Shared read-only instance with no items, built by the static constructor and returned by
        /// Create for null or empty input.
        /// </summary>
        public static readonly QuaneniaSoftware.Text.Languages.Python.Reflection.IParameterDefinitionCollection Empty;
        /// <summary>
        /// Backs IsReadOnly. Create and the static constructor set it only after all items are in
        /// place.
        /// </summary>
        private bool isReadOnly;

        /// <summary>
        /// Builds a read-only collection from a sequence. For example, a sequence of two parameters
        /// named "a" and "b" gives a new collection of those two in the same order, while null or
        /// an empty sequence returns Empty with no new collection made.
        /// </summary>
        internal static QuaneniaSoftware.Text.Languages.Python.Reflection.IParameterDefinitionCollection Create(System.Collections.Generic.IEnumerable<QuaneniaSoftware.Text.Languages.Python.Reflection.IParameterDefinition> collection)
        {
            // Any() stops at the first item, so a null or empty input costs no allocation and
            // every caller with no parameters shares the one Empty object.
            if (!(collection != null) || !System.Linq.Enumerable.Any<QuaneniaSoftware.Text.Languages.Python.Reflection.IParameterDefinition>(collection))
                return QuaneniaSoftware.Internal.ParameterDefinitionCollection.Empty;
            // The Add calls go through the Collection<T> base before SetReadOnly(true) runs, so
            // the items are in place before the collection reports itself read-only.
            QuaneniaSoftware.Internal.ParameterDefinitionCollection definitionCollection = new QuaneniaSoftware.Internal.ParameterDefinitionCollection();
            foreach (QuaneniaSoftware.Text.Languages.Python.Reflection.IParameterDefinition definition in collection)
                ((Collection<QuaneniaSoftware.Text.Languages.Python.Reflection.IParameterDefinition>)definitionCollection).Add(definition);
            definitionCollection.SetReadOnly(true);
            return (QuaneniaSoftware.Text.Languages.Python.Reflection.IParameterDefinitionCollection)definitionCollection;
        }

        /// <summary>
        /// Returns the name cache, building it on the first call by walking the items in order. The
        /// dictionary is stored and reused, so it holds the items that were present at that first
        /// call.
        /// </summary>
        private System.Collections.Generic.IDictionary<string, QuaneniaSoftware.Text.Languages.Python.Reflection.IParameterDefinition> GetNameDictionary()
        {
            System.Collections.Generic.IDictionary<string, QuaneniaSoftware.Text.Languages.Python.Reflection.IParameterDefinition> dictionary = this.nameDictionary;
            // A null field means no lookup has been made yet, so the cache is built now.
            if (dictionary == null)
            {
                dictionary = (System.Collections.Generic.IDictionary<string, QuaneniaSoftware.Text.Languages.Python.Reflection.IParameterDefinition>)new System.Collections.Generic.Dictionary<string, QuaneniaSoftware.Text.Languages.Python.Reflection.IParameterDefinition>();
                using (System.Collections.Generic.IEnumerator<QuaneniaSoftware.Text.Languages.Python.Reflection.IParameterDefinition> enumerator = ((Collection<QuaneniaSoftware.Text.Languages.Python.Reflection.IParameterDefinition>)this).GetEnumerator())
                {
                    while (((System.Collections.IEnumerator)enumerator).MoveNext())
                    {
                        QuaneniaSoftware.Text.Languages.Python.Reflection.IParameterDefinition current = (QuaneniaSoftware.Text.Languages.Python.Reflection.IParameterDefinition)enumerator.Current;
                        // Items without a name are left out and can't be found by name. Two items
                        // with the same name both pass, and the indexer assignment keeps the later
                        // one: with two parameters named "x", a lookup of "x" returns the second.
                        if (current.Name != null)
                            dictionary[current.Name] = current;
                    }
                }
                // Storing the filled dictionary means later lookups skip the walk over the items.
                this.nameDictionary = dictionary;
            }
            return dictionary;
        }

        /// <summary>
        /// Plain accessor pair for the read-only flag, used by Create and the static constructor to
        /// set it and by IsReadOnly to report it.
        /// </summary>
        [SpecialName]
        internal bool GetReadOnly()
            => this.isReadOnly;

        [SpecialName]
        internal void SetReadOnly(bool value)
            => this.isReadOnly = value;

        /// <summary>
        /// Reports the stored flag rather than a fixed value, so a collection built with the public
        /// constructor stays writable until SetReadOnly(true) is called.
        /// </summary>
        public override bool IsReadOnly
            => this.GetReadOnly();

        /// <summary>
        /// Finds a parameter by exact, case-sensitive name through the cached dictionary. A missing
        /// name returns null instead of throwing.
        /// </summary>
        public QuaneniaSoftware.Text.Languages.Python.Reflection.IParameterDefinition this[string name]
        {
            get
            {
                if (name != null)
                {
                    QuaneniaSoftware.Text.Languages.Python.Reflection.IParameterDefinition parameterDefinition;
                    if (this.GetNameDictionary().TryGetValue(name, out parameterDefinition))
                        return parameterDefinition;
                    return (QuaneniaSoftware.Text.Languages.Python.Reflection.IParameterDefinition)null;
                }
                // A null name throws ArgumentNullException rather than returning null, which keeps
                // "no such name" and "no name given" apart.
                throw new System.ArgumentNullException("name");
            }
        }

        public ParameterDefinitionCollection()
        {
        }

        /// <summary>
        /// Creates the shared Empty instance once per type, marked read-only and holding no items.
        /// </summary>
        static ParameterDefinitionCollection()
        {
            QuaneniaSoftware.Internal.ParameterDefinitionCollection definitionCollection = new QuaneniaSoftware.Internal.ParameterDefinitionCollection();
            definitionCollection.SetReadOnly(true);
            QuaneniaSoftware.Internal.ParameterDefinitionCollection.Empty = (QuaneniaSoftware.Text.Languages.Python.Reflection.IParameterDefinitionCollection)definitionCollection;
        }
    }
}

namespace QuaneniaSoftware.Internal
{
    /// <summary>
    /// One Python parameter: its name, its kind, and an optional type with the text range of the
    /// expression that gave that type. The kind decides which of IsDictionary, IsOptional and
    /// IsTuple is true, and at most one of them can be.
    /// </summary>
    internal class ParameterDefinition : QuaneniaSoftware.Text.Languages.Python.Reflection.IParameterDefinition, QuaneniaSoftware.Text.Languages.Python.Reflection.IReflectionDefinition {
        private QuaneniaSoftware.Internal.ParameterKind2 kind;
        private string name;
        /// <summary>
        /// Internal so that code building the definition can set the type after construction. It
        /// remains null until then, and Type returns it as is.
        /// </summary>
        internal QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition typeDefinition;
        /// <summary>
        /// Starts as TextRange.Deleted from the constructor and is kept until code setting the type
        /// assigns a real range.
        /// </summary>
        internal QuaneniaSoftware.Text.TextRange typeExpressionRange;

        /// <summary>
        /// Shared instances for a "*" tuple parameter and a "**" dictionary parameter, each given
        /// its kind explicitly so that IsTuple or IsDictionary is true for it.
        /// </summary>
        public static readonly QuaneniaSoftware.Internal.ParameterDefinition Tuple = new QuaneniaSoftware.Internal.ParameterDefinition("*", QuaneniaSoftware.Internal.ParameterKind2.Tuple);
        public static readonly QuaneniaSoftware.Internal.ParameterDefinition Dictionary = new QuaneniaSoftware.Internal.ParameterDefinition("**", QuaneniaSoftware.Internal.ParameterKind2.Dictionary);
        /// <summary>
        /// Shared "self" parameter with the Normal kind, so IsDictionary, IsOptional and IsTuple
        /// are all false for it.
        /// </summary>
        public static readonly QuaneniaSoftware.Internal.ParameterDefinition Standard = new QuaneniaSoftware.Internal.ParameterDefinition("self", QuaneniaSoftware.Internal.ParameterKind2.Normal);

        /// <summary>
        /// The kind defaults to Normal, so new ParameterDefinition("x") reports false for
        /// IsDictionary, IsOptional and IsTuple.
        /// </summary>
        public ParameterDefinition(string name, QuaneniaSoftware.Internal.ParameterKind2 kind = QuaneniaSoftware.Internal.ParameterKind2.Normal)
        {
            // Starts with the Deleted range so that a parameter with no type expression still has
            // a defined TypeExpressionTextRange.
            this.typeExpressionRange = QuaneniaSoftware.Text.TextRange.Deleted;
            this.name = name;
            this.kind = kind;
        }

        public bool IsDictionary
            => this.kind == QuaneniaSoftware.Internal.ParameterKind2.Dictionary;

        public bool IsOptional
            => this.kind == QuaneniaSoftware.Internal.ParameterKind2.Optional;

        public bool IsTuple
            => this.kind == QuaneniaSoftware.Internal.ParameterKind2.Tuple;

        public string Name
            => this.name;

        /// <summary>
        /// Builds a display string from table-stored pieces: a fixed prefix, a marker for a
        /// dictionary or a tuple parameter, the name, a marker for an optional parameter, and a
        /// fixed suffix.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(StringTable.v5O(64996));
            // The kind is a single value, so at most one of the dictionary and tuple markers is
            // appended, and a Normal or Optional parameter gets neither.
            if (this.IsDictionary)
            {
                stringBuilder.Append(StringTable.v5O(65050));
            }
            else if (this.IsTuple)
            {
                stringBuilder.Append(StringTable.v5O(1406));
            }
            stringBuilder.Append(this.Name);
            // Optional is a kind of its own, so this marker never shows up together with the
            // dictionary or tuple marker.
            if (this.IsOptional)
            {
                stringBuilder.Append(StringTable.v5O(64582));
            }
            stringBuilder.Append(StringTable.v5O(234));
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Null when no type has been assigned to the internal field.
        /// </summary>
        public QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition? Type
            => this.typeDefinition;

        public QuaneniaSoftware.Text.TextRange TypeExpressionTextRange
            => this.typeExpressionRange;
    }
}

namespace QuaneniaSoftware.Text.Languages.Python.Reflection.Implementation
{
    /// <summary>
    /// Holds per-project Python analysis state. The resolver and search paths are created on first
    /// access, and each new search path triggers a package cache update.
    /// </summary>
    public class Project : QuaneniaSoftware.Text.Languages.Python.Reflection.IProject
    {
        private QuaneniaSoftware.Text.Languages.Python.Reflection.IActiveModuleCollection activeModules;
        /// <summary>
        /// Guards creation of the resolver and the handling of added search paths, so both run
        /// under the same lock.
        /// </summary>
        private object resolverLock;
        private QuaneniaSoftware.Internal.PythonResolver resolver;
        private QuaneniaSoftware.Text.Utility.SimpleObservableCollection<string> searchPaths;

        /// <summary>
        /// Runs for each path added to SearchPaths and asks the ambient package repository to queue
        /// a cache update for that path.
        /// </summary>
        private void searchPaths_ItemAdded(
          object sender,
          QuaneniaSoftware.Text.Utility.CollectionChangeEventArgs<string> e)
        {
            lock (this.resolverLock)
            {
                // Null paths are ignored, and so is every path added while no ambient repository
                // is set. Such paths get no update later from this handler either.
                if (e.Item == null || AmbientPackageRepositoryProvider.Repository == null)
                    return;
                AmbientPackageRepositoryProvider.Repository.QueuePackageCacheUpdate(e.Item, true, true);
            }
        }

        /// <summary>
        /// Creates the collection on first access, bound to this project, and returns the same
        /// instance after that.
        /// </summary>
        public QuaneniaSoftware.Text.Languages.Python.Reflection.IActiveModuleCollection ActiveModules
        {
            get
            {
                IActiveModuleCollection moduleCollection = this.activeModules;
                if (moduleCollection == null)
                    moduleCollection = this.activeModules = new QuaneniaSoftware.Internal.ActiveModuleCollection((Project)this);
                return moduleCollection;
            }
        }

        public IResolver Resolver
        {
            get
            {
                // Creating the resolver under the lock means concurrent first calls share one
                // PythonResolver instead of each making its own.
                lock (this.resolverLock)
                    return this.resolver ?? (this.resolver = new QuaneniaSoftware.Internal.PythonResolver((Project)this));
            }
        }

        /// <summary>
        /// Creates the observable list and subscribes the handler on first access, so every path
        /// added through the returned list reaches searchPaths_ItemAdded.
        /// </summary>
        public System.Collections.Generic.IList<string> SearchPaths
        {
            get
            {
                if (this.searchPaths == null)
                {
                    this.searchPaths = new QuaneniaSoftware.Text.Utility.SimpleObservableCollection<string>();
                    if (this.searchPaths != null)
                        this.searchPaths.ItemAdded += new System.EventHandler<QuaneniaSoftware.Text.Utility.CollectionChangeEventArgs<string>>(this.searchPaths_ItemAdded);
                }
                return (System.Collections.Generic.IList<string>)this.searchPaths;
            }
        }

        /// <summary>
        /// Only the lock is made here, because the resolver, the modules and the search paths are
        /// all created on demand by their properties.
        /// </summary>
        public Project()
        {
            this.resolverLock = new object();
        }
    }
}

namespace QuaneniaSoftware.Internal
{
    /// <summary>
    /// A type reference that also carries the type's contents: base types, docstring, fields,
    /// methods, nested types and its source range. Internal fields are set by building code, and
    /// each collection property falls back to a shared Empty collection, so callers never get null
    /// from these properties.
    /// </summary>
    internal class TypeDefinition : QuaneniaSoftware.Text.Languages.Python.Reflection.Implementation.TypeReference, QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition, QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeReference, QuaneniaSoftware.Text.Languages.Python.Reflection.IReflectionDefinition {
        internal QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeReferenceCollection baseTypes;
        internal string docstring;
        internal QuaneniaSoftware.Text.Languages.Python.Reflection.IFieldDefinitionCollection fields;
        internal QuaneniaSoftware.Text.Languages.Python.Reflection.IFunctionDefinitionCollection methods;
        internal QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinitionCollection nestedTypes;
        internal QuaneniaSoftware.Text.TextRange textRange;

        /// <summary>
        /// Null until assigned, so callers get TypeReferenceCollection.Empty with a count of zero
        /// instead of null.
        /// </summary>
        public QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeReferenceCollection BaseTypes
            => this.baseTypes ?? TypeReferenceCollection.Empty;

        public string Docstring
            => this.docstring;

        public QuaneniaSoftware.Text.Languages.Python.Reflection.IFieldDefinitionCollection Fields
            => this.fields ?? FieldDefinitionCollection.Empty;

        /// <summary>
        /// Result comes from ValidationHelpers.IsNotPrefixed applied to the inherited type name.
        /// </summary>
        public bool IsPublic
            => ValidationHelpers.IsNotPrefixed(this.typeName);

        /// <summary>
        /// Virtual, so derived types can supply methods another way. The base version falls back to
        /// FunctionDefinitionCollection.Empty.
        /// </summary>
        public virtual QuaneniaSoftware.Text.Languages.Python.Reflection.IFunctionDefinitionCollection Methods
            => this.methods ?? FunctionDefinitionCollection.Empty;

        public QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinitionCollection NestedTypes
            => this.nestedTypes ?? TypeDefinitionCollection.Empty;

        public QuaneniaSoftware.Text.TextRange TextRange
            => this.textRange;

        /// <summary>
        /// Builds a summary from table-stored pieces: a prefix, the name, then a count with a label
        /// for nested types, fields and methods, each only when its count is above zero, and a
        /// fixed suffix.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(StringTable.v5O(65086));
            stringBuilder.Append(this.Name);
            // Zero counts are skipped. For example, a type with two fields and no nested types or
            // methods gets only the separator, the number 2 and the fields label between its name
            // and the suffix.
            if (this.NestedTypes.Count > 0)
            {
                stringBuilder.Append(StringTable.v5O(64112));
                stringBuilder.Append(this.NestedTypes.Count);
                stringBuilder.Append(StringTable.v5O(65130));
            }
            if (this.Fields.Count > 0)
            {
                stringBuilder.Append(StringTable.v5O(64112));
                stringBuilder.Append(this.Fields.Count);
                stringBuilder.Append(StringTable.v5O(65160));
            }
            if (this.Methods.Count > 0)
            {
                stringBuilder.Append(StringTable.v5O(64112));
                stringBuilder.Append(this.Methods.Count);
                stringBuilder.Append(StringTable.v5O(65178));
            }
            stringBuilder.Append(StringTable.v5O(234));
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Starts with the Deleted range until building code assigns the type's real source range.
        /// </summary>
        public TypeDefinition()
        {
            this.textRange = QuaneniaSoftware.Text.TextRange.Deleted;
        }
    }
}

namespace QuaneniaSoftware.Internal
{
    /// <summary>
    /// Ordered list of type definitions that can also be searched by type name. It works the same
    /// way as the parameter collection: Create fills it and marks it read-only, and a cached
    /// dictionary serves name lookups.
    /// </summary>
    internal class TypeDefinitionCollection : QuaneniaSoftware.Text.Utility.SimpleSynchronizedCollection<QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition>, QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinitionCollection, QuaneniaSoftware.Text.Utility.IObservableCollection<QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition>, System.Collections.Generic.IList<QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition>, System.Collections.Generic.ICollection<QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition>, System.Collections.Generic.IEnumerable<QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition>, System.Collections.IEnumerable {
        private System.Collections.Generic.IDictionary<string, QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition> nameDictionary;
        public static readonly QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinitionCollection Empty;
        private bool isReadOnly;

        /// <summary>
        /// Null or empty input returns the shared Empty instance. Otherwise the items are copied in
        /// order into a new collection, which is then marked read-only.
        /// </summary>
        internal static QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinitionCollection Create(System.Collections.Generic.IEnumerable<QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition> collection)
        {
            if (!(collection != null) || !System.Linq.Enumerable.Any<QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition>(collection))
                return QuaneniaSoftware.Internal.TypeDefinitionCollection.Empty;
            QuaneniaSoftware.Internal.TypeDefinitionCollection definitionCollection = new QuaneniaSoftware.Internal.TypeDefinitionCollection();
            foreach (QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition typeDefinition in collection)
                ((Collection<QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition>)definitionCollection).Add(typeDefinition);
            definitionCollection.SetReadOnly(true);
            return (QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinitionCollection)definitionCollection;
        }

        /// <summary>
        /// Built on the first lookup and kept from then on. Types with a null name are skipped, and
        /// when two types share a name the later one is the one found.
        /// </summary>
        private System.Collections.Generic.IDictionary<string, QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition> GetNameDictionary()
        {
            System.Collections.Generic.IDictionary<string, QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition> dictionary = this.nameDictionary;
            if (dictionary == null)
            {
                dictionary = (System.Collections.Generic.IDictionary<string, QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition>)new System.Collections.Generic.Dictionary<string, QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition>();
                using (System.Collections.Generic.IEnumerator<QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition> enumerator = ((Collection<QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition>)this).GetEnumerator())
                {
                    while (((System.Collections.IEnumerator)enumerator).MoveNext())
                    {
                        QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition current = (QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition)enumerator.Current;
                        if (current.Name != null)
                            dictionary[current.Name] = current;
                    }
                }
                this.nameDictionary = dictionary;
            }
            return dictionary;
        }

        [SpecialName]
        internal bool GetReadOnly()
            => this.isReadOnly;

        [SpecialName]
        internal void SetReadOnly(bool value)
            => this.isReadOnly = value;

        public override bool IsReadOnly
            => this.GetReadOnly();

        /// <summary>
        /// Exact name match through the cache. A missing name returns null, and a null name throws
        /// ArgumentNullException.
        /// </summary>
        public QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition this[string name]
        {
            get
            {
                if (name != null)
                {
                    QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition typeDefinition;
                    if (this.GetNameDictionary().TryGetValue(name, out typeDefinition))
                        return typeDefinition;
                    return (QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinition)null;
                }
                throw new System.ArgumentNullException("name");
            }
        }

        public TypeDefinitionCollection()
        {
        }

        /// <summary>
        /// Creates the shared, read-only Empty instance with no items.
        /// </summary>
        static TypeDefinitionCollection()
        {
            QuaneniaSoftware.Internal.TypeDefinitionCollection definitionCollection = new QuaneniaSoftware.Internal.TypeDefinitionCollection();
            definitionCollection.SetReadOnly(true);
            QuaneniaSoftware.Internal.TypeDefinitionCollection.Empty = (QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeDefinitionCollection)definitionCollection;
        }
    }
}

namespace QuaneniaSoftware.Text.Languages.Python.Reflection.Implementation
{
    /// <summary>
    /// Names a Python type by its type name and, optionally, the module that declares it. This is
    /// the base of TypeDefinition.
    /// </summary>
    public class TypeReference : ITypeReference, IReflectionDefinition
    {
        internal IModuleReference declaringModule;
        internal string typeName;

        /// <summary>
        /// Sets no fields, leaving both the type name and the declaring module null so that
        /// TypeDefinition and other internal code can assign them directly.
        /// </summary>
        internal TypeReference()
        {
        }

        /// <summary>
        /// Public entry point that requires a type name and takes an optional module path.
        /// </summary>
        public TypeReference(string modulePath, string typeName)
          : this()
        {
            // Both null and "" throw ArgumentNullException, so a reference built here always has a
            // non-empty Name.
            if (string.IsNullOrEmpty(typeName))
                throw new System.ArgumentNullException("typeName");
            // A null or empty path leaves DeclaringModule null. Any other path is wrapped in a
            // FileModuleReference.
            if (!string.IsNullOrEmpty(modulePath))
                this.declaringModule = new QuaneniaSoftware.Internal.FileModuleReference(modulePath);
            this.typeName = typeName;
        }

        public IModuleReference DeclaringModule
            => this.declaringModule;

        public string Name
            => this.typeName;

        /// <summary>
        /// A table-stored prefix followed by the type name. The declaring module is not part of the
        /// string.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(QuaneniaSoftware.Internal.StringTable.v5O(65218));
            stringBuilder.Append(this.Name);
            return stringBuilder.ToString();
        }
    }
}

namespace QuaneniaSoftware.Internal
{
    /// <summary>
    /// Ordered list of type references, such as base types, that can also be searched by name.
    /// Create and the name cache follow the same rules as the other two collections.
    /// </summary>
    internal class TypeReferenceCollection : QuaneniaSoftware.Text.Utility.SimpleSynchronizedCollection<QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeReference>, QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeReferenceCollection, QuaneniaSoftware.Text.Utility.IObservableCollection<QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeReference>, System.Collections.Generic.IList<QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeReference>, System.Collections.Generic.ICollection<QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeReference>, System.Collections.Generic.IEnumerable<QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeReference>, System.Collections.IEnumerable {
        private System.Collections.Generic.IDictionary<string, QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeReference> nameDictionary;
        public static readonly QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeReferenceCollection Empty;
        private bool isReadOnly;

        /// <summary>
        /// Null or empty input returns the shared Empty instance. Otherwise the items are copied in
        /// order into a new collection, which is then marked read-only.
        /// </summary>
        internal static QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeReferenceCollection Create(System.Collections.Generic.IEnumerable<QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeReference> collection)
        {
            if (!(collection != null) || !System.Linq.Enumerable.Any<QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeReference>(collection))
                return QuaneniaSoftware.Internal.TypeReferenceCollection.Empty;
            QuaneniaSoftware.Internal.TypeReferenceCollection referenceCollection = new QuaneniaSoftware.Internal.TypeReferenceCollection();
            foreach (QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeReference typeReference in collection)
                ((Collection<QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeReference>)referenceCollection).Add(typeReference);
            referenceCollection.SetReadOnly(true);
            return (QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeReferenceCollection)referenceCollection;
        }

        /// <summary>
        /// Built once from the items present at the first lookup. References with a null name are
        /// skipped, and a duplicated name maps to the later reference.
        /// </summary>
        private System.Collections.Generic.IDictionary<string, QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeReference> GetNameDictionary()
        {
            System.Collections.Generic.IDictionary<string, QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeReference> dictionary = this.nameDictionary;
            if (dictionary == null)
            {
                dictionary = (System.Collections.Generic.IDictionary<string, QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeReference>)new System.Collections.Generic.Dictionary<string, QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeReference>();
                using (System.Collections.Generic.IEnumerator<QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeReference> enumerator = ((Collection<QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeReference>)this).GetEnumerator())
                {
                    while (((System.Collections.IEnumerator)enumerator).MoveNext())
                    {
                        QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeReference current = (QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeReference)enumerator.Current;
                        if (current.Name != null)
                            dictionary[current.Name] = current;
                    }
                }
                this.nameDictionary = dictionary;
            }
            return dictionary;
        }

        [SpecialName]
        internal bool GetReadOnly()
            => this.isReadOnly;

        [SpecialName]
        internal void SetReadOnly(bool value)
            => this.isReadOnly = value;

        public override bool IsReadOnly
            => this.GetReadOnly();

        /// <summary>
        /// The nullable annotation allows a null argument, but the getter still throws
        /// ArgumentNullException for it. An unknown name returns null.
        /// </summary>
        public QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeReference? this[string? name]
        {
            get
            {
                if (name != null)
                {
                    QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeReference typeReference;
                    if (this.GetNameDictionary().TryGetValue(name, out typeReference))
                        return typeReference;
                    return (QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeReference)null;
                }
                throw new System.ArgumentNullException("name");
            }
        }

        public TypeReferenceCollection()
        {
        }

        /// <summary>
        /// Creates the shared, read-only Empty instance that Create and TypeDefinition.BaseTypes
        /// return when there are no references.
        /// </summary>
        static TypeReferenceCollection()
        {
            QuaneniaSoftware.Internal.TypeReferenceCollection referenceCollection = new QuaneniaSoftware.Internal.TypeReferenceCollection();
            referenceCollection.SetReadOnly(true);
            QuaneniaSoftware.Internal.TypeReferenceCollection.Empty = (QuaneniaSoftware.Text.Languages.Python.Reflection.ITypeReferenceCollection)referenceCollection;
        }
    }
}
