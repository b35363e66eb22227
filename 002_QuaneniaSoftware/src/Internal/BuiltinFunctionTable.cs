/*
 * Builds a fixed table of built-in function signatures and hands it out on request. Each entry
 * pairs a name and a documentation text, both looked up in StringTable by index, with a return
 * type taken from the shared built-in type registry and an ordered parameter list whose kinds mark
 * each slot as required, optional, positional list or keyword dictionary. The constructor builds
 * the whole table, so a finished instance always has its collection set.
 * ModuleLoader.GetBuiltinFunctionTable creates one instance on first request and returns that same
 * instance afterwards.
 */
namespace QuaneniaSoftware.Internal {
    using QuaneniaSoftware.Text.Languages.Python.Reflection;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>Provides information about language built-in functions.</summary>
    internal class BuiltinFunctionTable {
        /// <summary>
        /// Holds the built-in function definitions. It is assigned only through
        /// SetFunctionDefinitions, which only Initialize calls, and the constructor always runs
        /// Initialize. Once construction finishes, the field keeps the collection that
        /// FunctionDefinitionCollection.FromItems returned and nothing in this class replaces it.
        /// </summary>
        private IFunctionDefinitionCollection functions;
        #region Constructor
        /// <summary>Initializes a new instance of the <see cref="BuiltinFunctionTable"/> class.</summary>
        public BuiltinFunctionTable() : base() {
            // This is the same first step that BuiltinModuleReference and ClassDefinition take in
            // their constructors. It runs before Initialize, so it has already happened by the
            // time the StringTable and ModuleLoader lookups start.
            InternalUtilities.Initialize();
            // Filling the table inside the constructor means no caller can reach
            // GetFunctionDefinitions before the collection is built. The whole list is built
            // eagerly in this one call, and nothing loads lazily per entry.
            this.Initialize();
        }
        #endregion
        #region Private Methods
        /// <summary>Initializes the built-in functions.</summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode")]
        private void Initialize() {
            // Every entry has the same shape: a name lookup, a documentation lookup, a return
            // type, then the parameter array. Some entries pass null as the return type.
            // ModuleLoader.GetBuiltinTypes creates its registry on the first call and returns that
            // one registry on every later call, so all entries draw their types from the same
            // object. Parameter arrays are read in order. A List parameter may come before
            // Optional ones, as in the entries for index 7338, and one such List slot has a null
            // name. Entries with no parameters use Array.Empty. Several name indices occur twice
            // with different parameter lists: 7338, 7556, 8036 and 9882. A lookup by name can
            // therefore meet more than one signature. Some documentation indices are also shared;
            // for example, 4618 is used by three entries.
            this.SetFunctionDefinitions(FunctionDefinitionCollection.FromItems(new IFunctionDefinition[] {
                new ReflectionFunctionDefinition(
                    StringTable.Get(1490),
                    StringTable.Get(1500),
                    ModuleLoader.GetBuiltinTypes().GetModuleType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(1580), ParameterKind2.Required)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(1586),
                    StringTable.Get(1596),
                    ModuleLoader.GetBuiltinTypes().GetObjectType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(1766), ParameterKind2.Required)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(1786),
                    StringTable.Get(1796),
                    ModuleLoader.GetBuiltinTypes().GetObjectType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(1766), ParameterKind2.Required)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(1982),
                    StringTable.Get(1996),
                    ModuleLoader.GetBuiltinTypes().GetFunctionType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(2236), ParameterKind2.Required)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(2252),
                    StringTable.Get(2276),
                    null,
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(2362), ParameterKind2.List),
                        new ParameterDefinition(StringTable.Get(2374), ParameterKind2.KeywordDict)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(2384),
                    StringTable.Get(2394),
                    ModuleLoader.GetBuiltinTypes().GetFunctionType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(1580), ParameterKind2.Required)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(2488),
                    StringTable.Get(2508),
                    ModuleLoader.GetBuiltinTypes().GetObjectType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(2236), ParameterKind2.Required)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(2648),
                    StringTable.Get(2658),
                    ModuleLoader.GetBuiltinTypes().GetFunctionType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(2834), ParameterKind2.Required)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(2840),
                    StringTable.Get(2866),
                    ModuleLoader.GetBuiltinTypes().GetModuleType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(364), ParameterKind2.Required)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(2944),
                    StringTable.Get(2954),
                    ModuleLoader.GetBuiltinTypes().GetBoolType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(1580), ParameterKind2.Required),
                        new ParameterDefinition(StringTable.Get(3124), ParameterKind2.Required)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(3130),
                    StringTable.Get(3148),
                    ModuleLoader.GetBuiltinTypes().GetModuleType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(3246), ParameterKind2.Required),
                        new ParameterDefinition(StringTable.Get(3262), ParameterKind2.Required),
                        new ParameterDefinition(StringTable.Get(3282), ParameterKind2.Required),
                        new ParameterDefinition(StringTable.Get(3294), ParameterKind2.Optional),
                        new ParameterDefinition(StringTable.Get(3308), ParameterKind2.Optional),
                        new ParameterDefinition(StringTable.Get(3336), ParameterKind2.Optional)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(3356),
                    StringTable.Get(3374),
                    null,
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(2236), ParameterKind2.Required),
                        new ParameterDefinition(StringTable.Get(3494), ParameterKind2.Required)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(3506),
                    StringTable.Get(3516),
                    ModuleLoader.GetBuiltinTypes().GetFloatType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(2236), ParameterKind2.Optional)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(3822),
                    StringTable.Get(3838),
                    ModuleLoader.GetBuiltinTypes().Tuple,
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(4130), ParameterKind2.Required),
                        new ParameterDefinition(StringTable.Get(4136), ParameterKind2.Required)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(4142),
                    StringTable.Get(4164),
                    ModuleLoader.GetBuiltinTypes().GetModuleType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(1766), ParameterKind2.Required),
                        new ParameterDefinition(StringTable.Get(4222), ParameterKind2.Optional)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(4236),
                    StringTable.Get(4248),
                    ModuleLoader.GetBuiltinTypes().GetModuleType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(4330), ParameterKind2.Required),
                        new ParameterDefinition(StringTable.Get(4354), ParameterKind2.Optional),
                        new ParameterDefinition(StringTable.Get(4372), ParameterKind2.Optional)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(4388),
                    StringTable.Get(4400),
                    null,
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(2236), ParameterKind2.Required),
                        new ParameterDefinition(StringTable.Get(4354), ParameterKind2.Optional),
                        new ParameterDefinition(StringTable.Get(4372), ParameterKind2.Optional)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(4486),
                    StringTable.Get(4506),
                    null,
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(3262), ParameterKind2.Required),
                        new ParameterDefinition(StringTable.Get(4354), ParameterKind2.Optional),
                        new ParameterDefinition(StringTable.Get(4372), ParameterKind2.Optional)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(4606),
                    StringTable.Get(4618),
                    ModuleLoader.GetBuiltinTypes().GetModuleType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(4606), ParameterKind2.Required),
                        new ParameterDefinition(StringTable.Get(3282), ParameterKind2.Optional),
                        new ParameterDefinition(StringTable.Get(4724), ParameterKind2.Optional)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(4746),
                    StringTable.Get(4762),
                    ModuleLoader.GetBuiltinTypes().GetModuleType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(364), ParameterKind2.Required),
                        new ParameterDefinition(StringTable.Get(1766), ParameterKind2.Required)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(4944),
                    StringTable.Get(4960),
                    ModuleLoader.GetBuiltinTypes().GetFunctionType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(1380), ParameterKind2.Required),
                        new ParameterDefinition(StringTable.Get(5120), ParameterKind2.Optional)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(5146),
                    StringTable.Get(5164),
                    ModuleLoader.GetBuiltinTypes().GetModuleType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(2236), ParameterKind2.Required),
                        new ParameterDefinition(StringTable.Get(3494), ParameterKind2.Optional),
                        new ParameterDefinition(StringTable.Get(5272), ParameterKind2.Optional)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(4354),
                    StringTable.Get(5290),
                    ModuleLoader.GetBuiltinTypes().GetStringType(),
                    System.Array.Empty<IParameterDefinition>()
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(5424),
                    StringTable.Get(5442),
                    ModuleLoader.GetBuiltinTypes().GetObjectType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(2236), ParameterKind2.Required),
                        new ParameterDefinition(StringTable.Get(3494), ParameterKind2.Optional)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(5618),
                    StringTable.Get(5630),
                    ModuleLoader.GetBuiltinTypes().GetBoolType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(2236), ParameterKind2.Required)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(5738),
                    StringTable.Get(5750),
                    null,
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(2236), ParameterKind2.Optional)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(5818),
                    StringTable.Get(5828),
                    ModuleLoader.GetBuiltinTypes().GetFunctionType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(1580), ParameterKind2.Required)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(5990),
                    StringTable.Get(5998),
                    ModuleLoader.GetBuiltinTypes().GetBoolType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(2236), ParameterKind2.Required)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(6072),
                    StringTable.Get(6086),
                    ModuleLoader.GetBuiltinTypes().GetModuleType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(6284), ParameterKind2.Optional)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(118),
                    StringTable.Get(6300),
                    ModuleLoader.GetBuiltinTypes().GetObjectType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(2236), ParameterKind2.Required),
                        new ParameterDefinition(StringTable.Get(6576), ParameterKind2.Required)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(142),
                    StringTable.Get(6598),
                    ModuleLoader.GetBuiltinTypes().GetObjectType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(6766), ParameterKind2.Required),
                        new ParameterDefinition(StringTable.Get(6576), ParameterKind2.Required)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(6780),
                    StringTable.Get(6792),
                    ModuleLoader.GetBuiltinTypes().GetModuleType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(2236), ParameterKind2.Required),
                        new ParameterDefinition(StringTable.Get(6848), ParameterKind2.Optional)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(6868),
                    StringTable.Get(6878),
                    ModuleLoader.GetBuiltinTypes().GetBoolType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(6988), ParameterKind2.Required)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(6994),
                    StringTable.Get(6878),
                    ModuleLoader.GetBuiltinTypes().GetFloatType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(6988), ParameterKind2.Required)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(4372),
                    StringTable.Get(7006),
                    ModuleLoader.GetBuiltinTypes().GetStringType(),
                    System.Array.Empty<IParameterDefinition>()
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(7138),
                    StringTable.Get(7148),
                    ModuleLoader.GetBuiltinTypes().GetModuleType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(364), ParameterKind2.Required),
                        new ParameterDefinition(StringTable.Get(1766), ParameterKind2.List)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(7338),
                    StringTable.Get(7348),
                    ModuleLoader.GetBuiltinTypes().GetModuleType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(1766), ParameterKind2.Required),
                        new ParameterDefinition(null, ParameterKind2.List),
                        new ParameterDefinition(StringTable.Get(7430), ParameterKind2.Optional),
                        new ParameterDefinition(StringTable.Get(5272), ParameterKind2.Optional)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(7338),
                    StringTable.Get(7440),
                    ModuleLoader.GetBuiltinTypes().GetModuleType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(7532), ParameterKind2.Required),
                        new ParameterDefinition(StringTable.Get(7544), ParameterKind2.Required),
                        new ParameterDefinition(StringTable.Get(2362), ParameterKind2.List),
                        new ParameterDefinition(StringTable.Get(7430), ParameterKind2.Optional)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(7556),
                    StringTable.Get(7566),
                    ModuleLoader.GetBuiltinTypes().GetModuleType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(1766), ParameterKind2.Required),
                        new ParameterDefinition(null, ParameterKind2.List),
                        new ParameterDefinition(StringTable.Get(7430), ParameterKind2.Optional),
                        new ParameterDefinition(StringTable.Get(5272), ParameterKind2.Optional)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(7556),
                    StringTable.Get(7650),
                    ModuleLoader.GetBuiltinTypes().GetModuleType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(7532), ParameterKind2.Required),
                        new ParameterDefinition(StringTable.Get(7544), ParameterKind2.Required),
                        new ParameterDefinition(StringTable.Get(2362), ParameterKind2.List),
                        new ParameterDefinition(StringTable.Get(7430), ParameterKind2.Optional)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(7744),
                    StringTable.Get(7756),
                    ModuleLoader.GetBuiltinTypes().GetModuleType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(7912), ParameterKind2.Required),
                        new ParameterDefinition(StringTable.Get(5272), ParameterKind2.Optional)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(7932),
                    StringTable.Get(7942),
                    ModuleLoader.GetBuiltinTypes().GetFunctionType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(1580), ParameterKind2.Required)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(8036),
                    StringTable.Get(4618),
                    ModuleLoader.GetBuiltinTypes().GetModuleType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(4606), ParameterKind2.Required),
                        new ParameterDefinition(StringTable.Get(3282), ParameterKind2.Optional),
                        new ParameterDefinition(StringTable.Get(4724), ParameterKind2.Optional)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(8036),
                    StringTable.Get(4618),
                    ModuleLoader.GetBuiltinTypes().GetModuleType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(4606), ParameterKind2.Required),
                        new ParameterDefinition(StringTable.Get(3282), ParameterKind2.Optional),
                        new ParameterDefinition(StringTable.Get(4724), ParameterKind2.Optional),
                        new ParameterDefinition(StringTable.Get(8048), ParameterKind2.Optional),
                        new ParameterDefinition(StringTable.Get(8068), ParameterKind2.Optional),
                        new ParameterDefinition(StringTable.Get(8084), ParameterKind2.Optional),
                        new ParameterDefinition(StringTable.Get(8102), ParameterKind2.Optional),
                        new ParameterDefinition(StringTable.Get(8120), ParameterKind2.Optional)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(8136),
                    StringTable.Get(8146),
                    ModuleLoader.GetBuiltinTypes().GetBoolType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(8296), ParameterKind2.Required)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(8302),
                    StringTable.Get(8312),
                    ModuleLoader.GetBuiltinTypes().GetModuleType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(1580), ParameterKind2.Required),
                        new ParameterDefinition(StringTable.Get(3124), ParameterKind2.Required),
                        new ParameterDefinition(StringTable.Get(8492), ParameterKind2.Required)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(8498),
                    StringTable.Get(8512),
                    null,
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(8670), ParameterKind2.List),
                        new ParameterDefinition(StringTable.Get(8688), ParameterKind2.Optional),
                        new ParameterDefinition(StringTable.Get(8698), ParameterKind2.Optional),
                        new ParameterDefinition(StringTable.Get(4606), ParameterKind2.Optional),
                        new ParameterDefinition(StringTable.Get(8708), ParameterKind2.Optional)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(8722),
                    StringTable.Get(8742),
                    ModuleLoader.GetBuiltinTypes().GetModuleType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(8802), ParameterKind2.Optional),
                        new ParameterDefinition(StringTable.Get(8814), ParameterKind2.Optional),
                        new ParameterDefinition(StringTable.Get(8826), ParameterKind2.Optional),
                        new ParameterDefinition(StringTable.Get(8838), ParameterKind2.Optional)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(8848),
                    StringTable.Get(6086),
                    ModuleLoader.GetBuiltinTypes().GetModuleType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(6284), ParameterKind2.Optional)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(8870),
                    StringTable.Get(8886),
                    ModuleLoader.GetBuiltinTypes().GetModuleType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(364), ParameterKind2.Required),
                        new ParameterDefinition(StringTable.Get(1766), ParameterKind2.Required),
                        new ParameterDefinition(StringTable.Get(9174), ParameterKind2.Optional)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(9200),
                    StringTable.Get(9216),
                    null,
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(444), ParameterKind2.Required)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(9292),
                    StringTable.Get(9304),
                    ModuleLoader.GetBuiltinTypes().GetFunctionType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(2236), ParameterKind2.Required)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(9442),
                    StringTable.Get(9462),
                    ModuleLoader.GetBuiltinTypes().GetModuleType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(9518), ParameterKind2.Required)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(9528),
                    StringTable.Get(9542),
                    ModuleLoader.GetBuiltinTypes().GetSetType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(9732), ParameterKind2.Required),
                        new ParameterDefinition(StringTable.Get(9748), ParameterKind2.Optional)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(9766),
                    StringTable.Get(9784),
                    null,
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(2236), ParameterKind2.Required),
                        new ParameterDefinition(StringTable.Get(3494), ParameterKind2.Required),
                        new ParameterDefinition(StringTable.Get(1380), ParameterKind2.Required)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(9882),
                    StringTable.Get(9896),
                    ModuleLoader.GetBuiltinTypes().GetModuleType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(10028), ParameterKind2.Required)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(9882),
                    StringTable.Get(9896),
                    ModuleLoader.GetBuiltinTypes().GetModuleType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(4222), ParameterKind2.Required),
                        new ParameterDefinition(StringTable.Get(10028), ParameterKind2.Required),
                        new ParameterDefinition(StringTable.Get(10040), ParameterKind2.Optional)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(10052),
                    StringTable.Get(10068),
                    ModuleLoader.GetBuiltinTypes().GetFloatType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(1766), ParameterKind2.Required),
                        new ParameterDefinition(StringTable.Get(7430), ParameterKind2.Optional),
                        new ParameterDefinition(StringTable.Get(10180), ParameterKind2.Optional)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(10198),
                    StringTable.Get(10226),
                    ModuleLoader.GetBuiltinTypes().GetModuleType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(364), ParameterKind2.Required)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(10306),
                    StringTable.Get(10316),
                    ModuleLoader.GetBuiltinTypes().GetModuleType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(1766), ParameterKind2.Required),
                        new ParameterDefinition(StringTable.Get(4222), ParameterKind2.Optional)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(10504),
                    StringTable.Get(10518),
                    ModuleLoader.GetBuiltinTypes().GetModuleType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(106), ParameterKind2.Optional),
                        new ParameterDefinition(StringTable.Get(10700), ParameterKind2.Optional)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(10732),
                    StringTable.Get(10744),
                    ModuleLoader.GetBuiltinTypes().GetModuleType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(2236), ParameterKind2.Optional)
                    }
                ), new ReflectionFunctionDefinition(
                    StringTable.Get(10962),
                    StringTable.Get(10972),
                    ModuleLoader.GetBuiltinTypes().GetModuleType(),
                    new IParameterDefinition[] {
                        new ParameterDefinition(StringTable.Get(11114), ParameterKind2.List)
                    }
                )
            }));
        }

        /// <summary>Sets the function definitions.</summary>
        /// <param name="value">The function definitions.</param>
        private void SetFunctionDefinitions(IFunctionDefinitionCollection value) {
            // This private setter replaces the stored reference with the given collection, and the
            // only caller is Initialize. It does no null check and no copying, so whatever
            // FromItems produced becomes the table's contents exactly as returned.
            this.functions = value;
        }
        #endregion
        #region Public Methods
        /// <summary>Gets the function definitions.</summary>
        /// <returns>The function definitions.</returns>
        public IFunctionDefinitionCollection GetFunctionDefinitions() {
            // Returns the stored collection reference itself rather than a new collection, so
            // every caller of this method on the same instance receives the same object. The
            // instance handed out by ModuleLoader.GetBuiltinFunctionTable is reused, so its
            // callers also share that one collection.
            return this.functions;
        }
        #endregion
    }
}
