/*
 * Builds one fixed catalog of reflection type definitions per instance and hands it out through
 * getters. InitializeTypes first makes the core ClassDefinitions with their fields and Lazy method
 * factories. It then builds a second tree hung under the module type and finally merges both
 * collections for GetAllTypes. Each method factory joins hand-written signatures with the ones
 * CreateMissingMethods gets from CreateSpecialMethod, for names that no type on the first-base
 * chain already has. Names and texts come from StringTable.v5O keys, apart from some empty texts
 * and null separator names. SuppressMessageAttribute is conditional on CODE_ANALYSIS, so this
 * #define keeps the attribute uses below.
 */
#define CODE_ANALYSIS

namespace QuaneniaSoftware.Internal
{
    using QuaneniaSoftware.Text.Languages.Python.Reflection;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    /// <summary>
    /// State lives in instance fields that only this class's private setters write, all during
    /// construction. Callers get read access through the Get methods and the None and Tuple
    /// properties. Nothing is held statically and every definition is made with new, so two
    /// instances build two separate graphs, and a type from one instance is a different object from
    /// its counterpart in the other.
    /// </summary>
    internal class PythonBuiltinsRegistry
    {
        /// <summary>
        /// Merged collection handed out by GetAllTypes. It is written last in InitializeTypes,
        /// after builtinTypes and extraTypes exist, because it is built from their union.
        /// </summary>
        private ITypeDefinitionCollection allTypes;
        /// <summary>
        /// Assigned last in CreateBuiltinTypes, because its constructor call takes GetBoolType() as
        /// the base. Its Lazy method list comes from GetObjectMethods, and many signatures
        /// elsewhere use it as their type slot.
        /// </summary>
        private ITypeDefinition objectType;
        /// <summary>
        /// Assigned in CreateBuiltinTypes with the module type as base. Its methods come from
        /// GetComplexMethods, and no field list is given to it.
        /// </summary>
        private ITypeDefinition complexType;
        /// <summary>
        /// Assigned with the module type as base and given methods from GetIntegerMethods. The
        /// key-11812 branch of CreateSpecialMethod is the only special definition typed with it.
        /// </summary>
        private ITypeDefinition integerType;
        /// <summary>
        /// Built on the module type and given two fields, both typed with itself, plus methods from
        /// GetBytesMethods. The key-13538 branch of CreateSpecialMethod also types a definition
        /// with it.
        /// </summary>
        private ITypeDefinition bytesType;
        /// <summary>
        /// Built on the module type with methods from GetStringMethods. The key-13952 branch is the
        /// only CreateSpecialMethod result typed with it; the module type's second field also uses
        /// it.
        /// </summary>
        private ITypeDefinition stringType;
        /// <summary>
        /// Set in CreateBuiltinTypes with a null base. It is not placed in builtinTypes and gets no
        /// fields or methods here, so callers reach it only through GetListType, not through
        /// GetBuiltinTypes or GetAllTypes.
        /// </summary>
        private ITypeDefinition listType;
        /// <summary>
        /// Holds the 67 ClassDefinitions made in CreateExtraTypes, all descending from rootType and
        /// so from the module type. InitializeTypes reads it through GetExtraTypes when it forms
        /// allTypes.
        /// </summary>
        private ITypeDefinitionCollection extraTypes;
        /// <summary>
        /// Built on the module type, with two fields typed with itself and methods from
        /// GetSetMethods. The key-13582 branch of CreateSpecialMethod types its result with this
        /// type.
        /// </summary>
        private ITypeDefinition setType;
        /// <summary>
        /// Built on the module type with methods from GetExceptionMethods. These mirror the class
        /// type's first nine entries but carry this type in the type slot.
        /// </summary>
        private ITypeDefinition exceptionType;
        /// <summary>
        /// Created right after the module type, because the object type takes it as base. Its four
        /// fields and several special definitions are typed with it.
        /// </summary>
        private ITypeDefinition boolType;
        /// <summary>
        /// Built on the module type with methods from GetFloatMethods. Only two CreateSpecialMethod
        /// branches, keys 12108 and 14038, type their result with it.
        /// </summary>
        private ITypeDefinition floatType;
        /// <summary>
        /// Built on the module type with methods from GetSliceMethods. Its name list is the only
        /// one that asks for keys 13712 and 13734.
        /// </summary>
        private ITypeDefinition sliceType;
        /// <summary>
        /// Backs the None property. Like listType it is created with a null base and left out of
        /// builtinTypes, so GetAllTypes does not contain it.
        /// </summary>
        private ITypeDefinition noneType;
        /// <summary>
        /// Created first in CreateBuiltinTypes. Fourteen of the other core types, and the root of
        /// the extra tree, use it as their base, so it must be set before any of them is
        /// constructed.
        /// </summary>
        private ITypeDefinition moduleType;
        /// <summary>
        /// Holds sixteen core types: the module type, the fourteen built on it, and the object
        /// type. The list and None types are not in it.
        /// </summary>
        private ITypeDefinitionCollection builtinTypes;
        /// <summary>
        /// Built on the module type with methods from GetDictMethods. It has two explicit key-676
        /// overloads sharing one text key.
        /// </summary>
        private ITypeDefinition dictType;
        /// <summary>
        /// Built on the module type with methods from GetClassMethods. Its name list is the only
        /// one that requests keys 13186, 13402, 13422 and 13442.
        /// </summary>
        private ITypeDefinition classType;
        /// <summary>
        /// Built on the module type with methods from GetFunctionMethods. Many special definitions
        /// and field entries, including two of the module type's fields, are typed with it.
        /// </summary>
        private ITypeDefinition functionType;
        /// <summary>
        /// Backs the Tuple property. The extra root's field and several method signatures name it
        /// as their type.
        /// </summary>
        private ITypeDefinition tupleType;
        /// <summary>
        /// Built on the module type and given the longest field list here, twelve entries. The
        /// module type's first field is typed with it.
        /// </summary>
        private ITypeDefinition sequenceType;

        /// <summary>
        /// All building happens in this constructor. When it returns, every field has been assigned
        /// and both collections and their merge exist. The method lists of the core types and the
        /// extra root are only wrapped in Lazy objects here; their factories are not invoked by
        /// this class during construction.
        /// </summary>
        public PythonBuiltinsRegistry()
        {
            // Runs on every construction, before any definition in this class is created.
            InternalUtilities.Initialize();
            // Builds the core types, then the extra tree, then the merged collection;
            // InitializeTypes fixes that order.
            this.InitializeTypes();
        }

        /// <summary>
        /// Maps one name to a newly allocated ReflectionFunctionDefinition by comparing it with a
        /// long run of StringTable.v5O strings in turn. The first equal string wins, and its branch
        /// fixes the text key, the type slot and the parameter list. A name equal to none of them
        /// gives null, which CreateMissingMethods skips. Every call allocates a fresh object, so
        /// two calls for one name give two distinct definitions. declaringType is read only by
        /// branches that put it in the type slot, so such a name produces a definition typed as
        /// whichever type asked.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private ReflectionFunctionDefinition CreateSpecialMethod(ITypeDefinition declaringType, string name)
        {
            // This is one of four branches here, with keys 12214, 696 and 14002, that use the
            // constructor overload with two booleans, passed as true then false. These four are
            // the only branches in this method whose parameter list does not start with
            // ParameterDefinition.Standard. Here the list holds just the Tuple and Dictionary
            // markers, and the type slot is the module type.
            if (name == StringTable.v5O(11738))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(14070), true, false, this.GetModuleType(), new IParameterDefinition[] { ParameterDefinition.Tuple, ParameterDefinition.Dictionary });
            }
            // Takes Standard followed by the Tuple and Dictionary markers, with a null type slot.
            // Every factory below also lists key 676 among its own explicit entries. Whether this
            // generic one is added as well depends on the first-base walk in CreateMissingMethods
            // finding no ancestor that already has the name.
            if (name == StringTable.v5O(676))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(14144), (ITypeDefinition)null, new IParameterDefinition[] { ParameterDefinition.Standard, ParameterDefinition.Tuple, ParameterDefinition.Dictionary });
            }
            // Standard alone with a null type slot, the shortest form in this method. The same
            // shape, but with an empty text, appears again at key 13866.
            if (name == StringTable.v5O(11756))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(14220), (ITypeDefinition)null, new IParameterDefinition[] { ParameterDefinition.Standard });
            }
            // Keys 11774 and 11794 give the same shape, Standard alone with the function type, yet
            // keep separate text keys. Editing one of them leaves the other unchanged.
            if (name == StringTable.v5O(11774))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(14324), this.GetFunctionType(), new IParameterDefinition[] { ParameterDefinition.Standard });
            }
            if (name == StringTable.v5O(11794))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(14440), this.GetFunctionType(), new IParameterDefinition[] { ParameterDefinition.Standard });
            }
            // The only branch in this method typed with the integer type.
            if (name == StringTable.v5O(11812))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(14556), this.GetIntegerType(), new IParameterDefinition[] { ParameterDefinition.Standard });
            }
            // Adds a non-optional parameter from key 5120 after Standard. Every
            // ParameterDefinition built with new in these branches is constructed again on each
            // call, together with its array.
            if (name == StringTable.v5O(11834))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(14660), this.GetFunctionType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(5120), ParameterKind2.Normal) });
            }
            // Starts a run of six branches, keys 11858 to 11938. All six take Standard and one
            // Normal parameter from key 14912 and are typed with the object type, each with its
            // own text key. Key 14912 also names the second parameter of every declaringType-typed
            // two-parameter branch further down.
            if (name == StringTable.v5O(11858))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(14774), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            // Same shape as the branch above; only the text key differs.
            if (name == StringTable.v5O(11874))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(14926), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(11890))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(15082), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            // Fourth of the six object-typed branches that share parameter 14912.
            if (name == StringTable.v5O(11906))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(15208), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(11922))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(15338), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(11938))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(15482), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            // This branch and those for keys 12348, 12366, 13564, 13604 and 13978 all give
            // Standard alone with the bool type.
            if (name == StringTable.v5O(11954))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(15644), this.GetBoolType(), new IParameterDefinition[] { ParameterDefinition.Standard });
            }
            // Object type with Standard only. The six object-typed branches above add a parameter;
            // this one does not.
            if (name == StringTable.v5O(11974))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(15716), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard });
            }
            // Keys 11994 and 12020 share the module type and the parameters Standard plus one
            // Normal from key 3494. They differ only in text key.
            if (name == StringTable.v5O(11994))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(15800), this.GetModuleType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(3494), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(12020))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(15964), this.GetModuleType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(3494), ParameterKind2.Normal) });
            }
            // Null type with two Normal parameters from keys 3494 and 1380. The next branch, key
            // 12082, keeps only the 3494 parameter. Key 1380 recurs as a trailing parameter in the
            // branches for 12144 and 12400.
            if (name == StringTable.v5O(12056))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(16132), (ITypeDefinition)null, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(3494), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(1380), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(12082))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(16234), (ITypeDefinition)null, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(3494), ParameterKind2.Normal) });
            }
            // Besides key 14038 near the end, this is the only branch typed with the float type.
            if (name == StringTable.v5O(12108))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(16310), this.GetFloatType(), new IParameterDefinition[] { ParameterDefinition.Standard });
            }
            // Parameter key 16638 appears here and in the branches for 12144, 12162 and 12252,
            // each time directly after Standard. Here it is followed by 16658, and the result is
            // typed with the module type.
            if (name == StringTable.v5O(12126))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(16370), this.GetModuleType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(16638), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(16658), ParameterKind2.Normal) });
            }
            // Same parameter 16638 as the branch above, but followed by 1380 and with no type.
            if (name == StringTable.v5O(12144))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(16672), (ITypeDefinition)null, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(16638), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(1380), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(12162))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(16862), this.GetModuleType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(16638), ParameterKind2.Normal) });
            }
            // Reverses the pattern above. Parameter 16658 comes first, then 3494, with a null
            // type.
            if (name == StringTable.v5O(12186))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(17014), (ITypeDefinition)null, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(16658), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(3494), ParameterKind2.Normal) });
            }
            // Uses the two-boolean overload without Standard. Its only parameter, key 17314, is
            // also the first parameter of the key-696 branch.
            if (name == StringTable.v5O(12214))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(17208), true, false, (ITypeDefinition)null, new IParameterDefinition[] { new ParameterDefinition(StringTable.v5O(17314), ParameterKind2.Normal) });
            }
            // Object type with parameter 16638. The next branch differs only in its parameter key,
            // 17676, and its text key. Key 17676 is also the only parameter of the key-14002
            // branch.
            if (name == StringTable.v5O(12252))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(17324), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(16638), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(12290))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(17500), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(17676), ParameterKind2.Normal) });
            }
            // Two-boolean overload, module type, and parameters 17314 then 7430, with no Standard.
            // Key 7430 appears again as the second parameter of the four branches for 734, 12400,
            // 12426 and 12452.
            if (name == StringTable.v5O(696))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(17696), true, false, this.GetModuleType(), new IParameterDefinition[] { new ParameterDefinition(StringTable.v5O(17314), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(7430), ParameterKind2.Normal) });
            }
            // Same parameter shape as the key-676 branch (Standard, Tuple, Dictionary, null type)
            // but with its own text key.
            if (name == StringTable.v5O(12328))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(17898), (ITypeDefinition)null, new IParameterDefinition[] { ParameterDefinition.Standard, ParameterDefinition.Tuple, ParameterDefinition.Dictionary });
            }
            if (name == StringTable.v5O(12348))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(18000), this.GetBoolType(), new IParameterDefinition[] { ParameterDefinition.Standard });
            }
            if (name == StringTable.v5O(12366))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(18068), this.GetBoolType(), new IParameterDefinition[] { ParameterDefinition.Standard });
            }
            // First of four branches carrying the 7430 parameter after Standard. Only this one is
            // typed with the module type; the other three leave the type null.
            if (name == StringTable.v5O(734))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(18264), this.GetModuleType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(7430), ParameterKind2.Normal) });
            }
            // Adds 1380 after 7430, the only one of the four 7430 branches with three parameters.
            if (name == StringTable.v5O(12400))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(18356), (ITypeDefinition)null, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(7430), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(1380), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(12426))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(18448), (ITypeDefinition)null, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(7430), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(12452))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(18536), (ITypeDefinition)null, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(7430), ParameterKind2.Normal) });
            }
            // This branch and the one for key 12498 both give Standard alone with the module type,
            // each with its own text key.
            if (name == StringTable.v5O(12478))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(18752), this.GetModuleType(), new IParameterDefinition[] { ParameterDefinition.Standard });
            }
            if (name == StringTable.v5O(12498))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(18924), this.GetModuleType(), new IParameterDefinition[] { ParameterDefinition.Standard });
            }
            // Object type with a Normal parameter from key 19232, a key used by no other branch.
            if (name == StringTable.v5O(12526))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(19124), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(19232), ParameterKind2.Normal) });
            }
            // Opens the largest group. From here through key 13514, every definition is typed with
            // declaringType itself, so the result depends on the caller. When GetBoolMethods
            // requests this name, it gets a definition typed with the bool type; GetSetMethods
            // gets one typed with the set type.
            if (name == StringTable.v5O(12554))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(19244), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(12572))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(19368), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(12590))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(19496), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(12608))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(19630), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(12632))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(19778), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(12658))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(19910), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(12686))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(20044), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(12704))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(20164), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            // Same as its neighbours plus a third, Optional parameter from key 20428. Its twin at
            // key 13036 and the later key-13330 branch carry the same optional parameter.
            if (name == StringTable.v5O(12728))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(20312), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(20428), ParameterKind2.Optional) });
            }
            if (name == StringTable.v5O(12746))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(20444), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(12770))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(20570), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(12794))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(20698), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(12812))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(20830), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(12830))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(20980), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            // From here to key 13148, each branch repeats the parameters and text key of one
            // branch from 12554 to 12830, in the same order: 12846 pairs with 12554, 12866 with
            // 12572, and so on, fourteen pairs in all. Changing a text key in one half leaves its
            // twin unchanged.
            if (name == StringTable.v5O(12846))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(19244), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(12866))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(19368), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(12886))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(19496), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(12906))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(19630), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(12932))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(19778), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(12960))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(19910), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(12990))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(20044), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(13010))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(20164), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(13036))
            {
                // Twin of the key-12728 branch, with the same Optional 20428 parameter and text
                // key 20312.
                return new ReflectionFunctionDefinition(name, StringTable.v5O(20312), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(20428), ParameterKind2.Optional) });
            }
            if (name == StringTable.v5O(13056))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(20444), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(13082))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(20570), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(13108))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(20698), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(13128))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(20830), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(13148))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(20980), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            // From key 13166 to 13442 the same two-parameter, declaringType shape continues. Here
            // each branch has a text key of its own and no twin.
            if (name == StringTable.v5O(13166))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(21110), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            // One of the four branches from this run (13186, 13402, 13422, 13442) that only
            // GetClassMethods asks for.
            if (name == StringTable.v5O(13186))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(21276), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(13206))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(21446), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(13226))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(21622), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(13252))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(21812), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(13280))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(21986), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(13310))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(22162), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            // The only branch in this unpaired run that adds the Optional 20428 parameter.
            if (name == StringTable.v5O(13330))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(22324), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(20428), ParameterKind2.Optional) });
            }
            if (name == StringTable.v5O(13350))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(22482), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(13376))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(22650), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(13402))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(22820), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(13422))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(22994), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(13442))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(23186), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) });
            }
            // Four branches, keys 13460 to 13514, drop the second parameter. They keep Standard
            // alone and are still typed with declaringType.
            if (name == StringTable.v5O(13460))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(23358), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard });
            }
            if (name == StringTable.v5O(13478))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(23420), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard });
            }
            if (name == StringTable.v5O(13496))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(23494), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard });
            }
            if (name == StringTable.v5O(13514))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(23574), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard });
            }
            // Here the declaringType run gives way to fixed types, each with Standard alone: the
            // bytes type, then bool, then the set type, then bool again. Key 13626 returns to
            // declaringType.
            if (name == StringTable.v5O(13538))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(23638), this.GetBytesType(), new IParameterDefinition[] { ParameterDefinition.Standard });
            }
            if (name == StringTable.v5O(13564))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(23736), this.GetBoolType(), new IParameterDefinition[] { ParameterDefinition.Standard });
            }
            if (name == StringTable.v5O(13582))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(23826), this.GetSetType(), new IParameterDefinition[] { ParameterDefinition.Standard });
            }
            if (name == StringTable.v5O(13604))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(23920), this.GetBoolType(), new IParameterDefinition[] { ParameterDefinition.Standard });
            }
            // declaringType with an Optional parameter from key 24164, the only use of that key.
            if (name == StringTable.v5O(13626))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(24108), declaringType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(24164), ParameterKind2.Optional) });
            }
            // Keys 13648, 13670 and 13692 pass string.Empty instead of a StringTable text. They
            // take Standard only and are still typed with declaringType.
            if (name == StringTable.v5O(13648))
            {
                return new ReflectionFunctionDefinition(name, string.Empty, declaringType, new IParameterDefinition[] { ParameterDefinition.Standard });
            }
            if (name == StringTable.v5O(13670))
            {
                return new ReflectionFunctionDefinition(name, string.Empty, declaringType, new IParameterDefinition[] { ParameterDefinition.Standard });
            }
            if (name == StringTable.v5O(13692))
            {
                return new ReflectionFunctionDefinition(name, string.Empty, declaringType, new IParameterDefinition[] { ParameterDefinition.Standard });
            }
            // Keys 13712 and 13820 give identical definitions: text key 24170 and the module type
            // with Standard. Keys 13734 and 13844 likewise share text key 24272 and three Normal
            // parameters from 24372, 24392 and 24414.
            if (name == StringTable.v5O(13712))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(24170), this.GetModuleType(), new IParameterDefinition[] { ParameterDefinition.Standard });
            }
            if (name == StringTable.v5O(13734))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(24272), this.GetModuleType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(24372), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(24392), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(24414), ParameterKind2.Normal) });
            }
            // Keys 13754, 13776 and 13798 each give Standard alone with the module type and a text
            // key of their own.
            if (name == StringTable.v5O(13754))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(24436), this.GetModuleType(), new IParameterDefinition[] { ParameterDefinition.Standard });
            }
            if (name == StringTable.v5O(13776))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(24552), this.GetModuleType(), new IParameterDefinition[] { ParameterDefinition.Standard });
            }
            if (name == StringTable.v5O(13798))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(24634), this.GetModuleType(), new IParameterDefinition[] { ParameterDefinition.Standard });
            }
            if (name == StringTable.v5O(13820))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(24170), this.GetModuleType(), new IParameterDefinition[] { ParameterDefinition.Standard });
            }
            if (name == StringTable.v5O(13844))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(24272), this.GetModuleType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(24372), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(24392), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(24414), ParameterKind2.Normal) });
            }
            // Empty text, null type and Standard only, the same parameters as the key-11756
            // branch.
            if (name == StringTable.v5O(13866))
            {
                return new ReflectionFunctionDefinition(name, string.Empty, (ITypeDefinition)null, new IParameterDefinition[] { ParameterDefinition.Standard });
            }
            // Keys 13898 and 13922 share text key 24762 and the module type. The second adds one
            // Normal parameter from key 24898, so the two differ only in parameter count.
            if (name == StringTable.v5O(13898))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(24762), this.GetModuleType(), new IParameterDefinition[] { ParameterDefinition.Standard });
            }
            if (name == StringTable.v5O(13922))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(24762), this.GetModuleType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(24898), ParameterKind2.Normal) });
            }
            // The only branch typed with the string type. It has an empty text and four
            // parameters: Standard, then 3494, 24918 and 24932 as Normal.
            if (name == StringTable.v5O(13952))
            {
                return new ReflectionFunctionDefinition(name, string.Empty, this.GetStringType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(3494), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(24918), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(24932), ParameterKind2.Normal) });
            }
            if (name == StringTable.v5O(13978))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(24948), this.GetBoolType(), new IParameterDefinition[] { ParameterDefinition.Standard });
            }
            // Last of the two-boolean branches. It is typed with the object type, has no Standard,
            // and takes the single Normal parameter from key 17676.
            if (name == StringTable.v5O(14002))
            {
                return new ReflectionFunctionDefinition(name, StringTable.v5O(25052), true, false, this.GetObjectType(), new IParameterDefinition[] { new ParameterDefinition(StringTable.v5O(17676), ParameterKind2.Normal) });
            }
            // Empty text and the float type, with Standard only. Only GetSequenceMethods requests
            // this key.
            if (name == StringTable.v5O(14038))
            {
                return new ReflectionFunctionDefinition(name, string.Empty, this.GetFloatType(), new IParameterDefinition[] { ParameterDefinition.Standard });
            }
            // Reached when no string above equals name. CreateMissingMethods drops this null
            // instead of adding it.
            return null;
        }

        /// <summary>
        /// For one type, collects the definitions CreateSpecialMethod builds for the given names.
        /// Two kinds of names are left out: names that some type on declaringType's first-base
        /// chain already has among its Methods, and names CreateSpecialMethod does not recognise.
        /// The list is filled before returning, so when a factory unions it with its explicit
        /// array, every CreateSpecialMethod call and every ancestor check has already run.
        /// </summary>
        private IEnumerable<ReflectionFunctionDefinition> CreateMissingMethods(ITypeDefinition declaringType, params string[] names)
        {
            List<ReflectionFunctionDefinition> list = new List<ReflectionFunctionDefinition>();
            // Distinct compares with ordinary string equality, so a name passed twice is handled
            // once, and at most one definition is produced for it.
            foreach (string name in names.Distinct())
            {
                // Reset for every name. It stays false when declaringType has no ClassDefinition
                // as its first base.
                bool isInherited = false;
                // Only the first entry of BaseTypes is followed at each level. The walk stops when
                // that entry is missing or is not a ClassDefinition, so bases reached through a
                // second entry, or of another ITypeDefinition kind, are never searched. Example:
                // for the object type the walk visits the bool type, then continues from the bool
                // type's own first base, the module type.
                for (ClassDefinition baseType = declaringType.BaseTypes.FirstOrDefault() as ClassDefinition; baseType != null; baseType = baseType.BaseTypes.FirstOrDefault() as ClassDefinition)
                {
                    // Comparison is exact string equality on Name. A match at any level decides
                    // the outcome, because inside the loop the flag is only ever set to true,
                    // never back to false.
                    if (baseType.Methods.Any(m => m.Name == name))
                    {
                        isInherited = true;
                    }
                }
                // A name that an ancestor already carries gets no definition of its own here, so
                // the generated list holds only names no ancestor declares.
                if (!isInherited)
                {
                    // declaringType is passed on, so branches that use it type the new definition
                    // with this type rather than with the ancestor where the walk ran.
                    ReflectionFunctionDefinition method = this.CreateSpecialMethod(declaringType, name);
                    // Null means CreateSpecialMethod matched none of its strings. Such names are
                    // skipped without any error, so an unknown key just adds nothing.
                    if (method != null)
                    {
                        list.Add(method);
                    }
                }
            }
            // May be empty when every name was inherited or unrecognised. Union with an empty
            // sequence leaves the explicit entries as they are.
            return list;
        }

        /// <summary>
        /// Fixes the order of the three build steps. CreateExtraTypes reads GetModuleType,
        /// GetBoolType, GetFunctionType and Tuple, all of which CreateBuiltinTypes assigns. The
        /// last step reads both collections. In any other order, null would be passed into the
        /// ClassDefinition constructors, or Union would throw on a null collection.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode")]
        private void InitializeTypes()
        {
            this.CreateBuiltinTypes();
            this.CreateExtraTypes();
            // Union yields the builtin entries first and then the extra ones not already yielded,
            // under the default equality of ITypeDefinition. ToArray runs that query once, so the
            // collection receives a finished array. Since neither input holds the list or None
            // types, the merged result lacks them too.
            this.SetAllTypes(TypeDefinitionCollection.Create(this.GetBuiltinTypes().Union(this.GetExtraTypes()).ToArray()));
        }

        /// <summary>
        /// Builds a second hierarchy of 67 ClassDefinitions, each from a name key, a base and a
        /// text key, and registers all of them as extraTypes. It then attaches a Lazy method list
        /// to the root and fixed field lists to eight of the types. Each local is declared before
        /// it is used as a base, as C# requires, so every constructor call gets an already-built
        /// base.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1809:AvoidExcessiveLocals")]
        private void CreateExtraTypes()
        {
            // Root of this tree, based on the module type, which is why CreateBuiltinTypes must
            // already have run. Every extra type descends from it, so the module type sits above
            // each of their first-base chains.
            ClassDefinition rootType = new ClassDefinition(StringTable.v5O(25212), this.GetModuleType(), StringTable.v5O(25242));
            // Besides baseType, only type10, type15 and type29 hang directly from rootType. Every
            // other extra type descends from baseType.
            ClassDefinition baseType = new ClassDefinition(StringTable.v5O(25332), rootType, StringTable.v5O(25354));
            // type01 is the base of type09, type20 and type36.
            ClassDefinition type01 = new ClassDefinition(StringTable.v5O(25638), baseType, StringTable.v5O(25672));
            ClassDefinition type02 = new ClassDefinition(StringTable.v5O(25858), baseType, StringTable.v5O(25884));
            // type03 is the base of type13 and type14.
            ClassDefinition type03 = new ClassDefinition(StringTable.v5O(26006), baseType, StringTable.v5O(26032));
            // type04 is the base of type18 and type21.
            ClassDefinition type04 = new ClassDefinition(StringTable.v5O(26258), baseType, StringTable.v5O(26286));
            // type05 is the base of type32, which in turn carries type33 to type35 and five
            // fields.
            ClassDefinition type05 = new ClassDefinition(StringTable.v5O(26454), baseType, StringTable.v5O(26478));
            ClassDefinition type06 = new ClassDefinition(StringTable.v5O(26716), baseType, StringTable.v5O(26748));
            ClassDefinition type07 = new ClassDefinition(StringTable.v5O(26828), baseType, StringTable.v5O(26860));
            ClassDefinition type08 = new ClassDefinition(StringTable.v5O(26974), baseType, StringTable.v5O(26994));
            // type09's chain runs type01, baseType, rootType, then the module type.
            ClassDefinition type09 = new ClassDefinition(StringTable.v5O(27186), type01, StringTable.v5O(27226));
            ClassDefinition type10 = new ClassDefinition(StringTable.v5O(27320), rootType, StringTable.v5O(27350));
            // type11 is the base of type12 and receives two function-typed fields further down.
            ClassDefinition type11 = new ClassDefinition(StringTable.v5O(27456), baseType, StringTable.v5O(27482));
            ClassDefinition type12 = new ClassDefinition(StringTable.v5O(27762), type11, StringTable.v5O(27804));
            ClassDefinition type13 = new ClassDefinition(StringTable.v5O(27988), type03, StringTable.v5O(28012));
            ClassDefinition type14 = new ClassDefinition(StringTable.v5O(28114), type03, StringTable.v5O(28134));
            ClassDefinition type15 = new ClassDefinition(StringTable.v5O(28298), rootType, StringTable.v5O(28336));
            ClassDefinition type16 = new ClassDefinition(StringTable.v5O(28428), baseType, StringTable.v5O(28454));
            // type17 is the base of type31.
            ClassDefinition type17 = new ClassDefinition(StringTable.v5O(28678), baseType, StringTable.v5O(28700));
            ClassDefinition type18 = new ClassDefinition(StringTable.v5O(28800), type04, StringTable.v5O(28842));
            // type19 gets five fields below and is the base of fifteen types: eleven directly and
            // four through type42.
            ClassDefinition type19 = new ClassDefinition(StringTable.v5O(29004), baseType, StringTable.v5O(29022));
            ClassDefinition type20 = new ClassDefinition(StringTable.v5O(29148), type01, StringTable.v5O(29178));
            ClassDefinition type21 = new ClassDefinition(StringTable.v5O(29344), type04, StringTable.v5O(29376));
            ClassDefinition type22 = new ClassDefinition(StringTable.v5O(29542), baseType, StringTable.v5O(29574));
            ClassDefinition type23 = new ClassDefinition(StringTable.v5O(29898), baseType, StringTable.v5O(29928));
            ClassDefinition type24 = new ClassDefinition(StringTable.v5O(30208), baseType, StringTable.v5O(30248));
            ClassDefinition type25 = new ClassDefinition(StringTable.v5O(30424), baseType, StringTable.v5O(30450));
            // type26 builds on type25, and type27 on type26. This gives type27 four ancestors
            // before the module type: type26, type25, baseType and rootType.
            ClassDefinition type26 = new ClassDefinition(StringTable.v5O(30552), type25, StringTable.v5O(30588));
            ClassDefinition type27 = new ClassDefinition(StringTable.v5O(30716), type26, StringTable.v5O(30736));
            ClassDefinition type28 = new ClassDefinition(StringTable.v5O(30884), baseType, StringTable.v5O(30910));
            ClassDefinition type29 = new ClassDefinition(StringTable.v5O(31018), rootType, StringTable.v5O(31042));
            ClassDefinition type30 = new ClassDefinition(StringTable.v5O(31114), baseType, StringTable.v5O(31136));
            ClassDefinition type31 = new ClassDefinition(StringTable.v5O(31306), type17, StringTable.v5O(31344));
            // type32 extends type05, and the next three types extend type32.
            ClassDefinition type32 = new ClassDefinition(StringTable.v5O(31592), type05, StringTable.v5O(31620));
            ClassDefinition type33 = new ClassDefinition(StringTable.v5O(31752), type32, StringTable.v5O(31792));
            ClassDefinition type34 = new ClassDefinition(StringTable.v5O(31914), type32, StringTable.v5O(31954));
            ClassDefinition type35 = new ClassDefinition(StringTable.v5O(32076), type32, StringTable.v5O(32122));
            ClassDefinition type36 = new ClassDefinition(StringTable.v5O(32250), type01, StringTable.v5O(32288));
            ClassDefinition type37 = new ClassDefinition(StringTable.v5O(32440), baseType, StringTable.v5O(32476));
            ClassDefinition type38 = new ClassDefinition(StringTable.v5O(32622), baseType, StringTable.v5O(32640));
            ClassDefinition type39 = new ClassDefinition(StringTable.v5O(32766), baseType, StringTable.v5O(32794));
            // type19's direct subtypes are type40 to type42 and type47 to type54. type43 to type46
            // sit one level lower, under type42.
            ClassDefinition type40 = new ClassDefinition(StringTable.v5O(32886), type19, StringTable.v5O(32920));
            ClassDefinition type41 = new ClassDefinition(StringTable.v5O(33114), type19, StringTable.v5O(33152));
            ClassDefinition type42 = new ClassDefinition(StringTable.v5O(33258), type19, StringTable.v5O(33292));
            ClassDefinition type43 = new ClassDefinition(StringTable.v5O(33382), type42, StringTable.v5O(33416));
            ClassDefinition type44 = new ClassDefinition(StringTable.v5O(33704), type42, StringTable.v5O(33752));
            ClassDefinition type45 = new ClassDefinition(StringTable.v5O(33868), type42, StringTable.v5O(33916));
            ClassDefinition type46 = new ClassDefinition(StringTable.v5O(34032), type42, StringTable.v5O(34076));
            ClassDefinition type47 = new ClassDefinition(StringTable.v5O(34172), type19, StringTable.v5O(34206));
            ClassDefinition type48 = new ClassDefinition(StringTable.v5O(34350), type19, StringTable.v5O(34388));
            ClassDefinition type49 = new ClassDefinition(StringTable.v5O(34518), type19, StringTable.v5O(34554));
            ClassDefinition type50 = new ClassDefinition(StringTable.v5O(34684), type19, StringTable.v5O(34722));
            ClassDefinition type51 = new ClassDefinition(StringTable.v5O(34884), type19, StringTable.v5O(34924));
            ClassDefinition type52 = new ClassDefinition(StringTable.v5O(35144), type19, StringTable.v5O(35178));
            ClassDefinition type53 = new ClassDefinition(StringTable.v5O(35330), type19, StringTable.v5O(35370));
            ClassDefinition type54 = new ClassDefinition(StringTable.v5O(35458), type19, StringTable.v5O(35486));
            // type55 is the base of the ten types that follow, type56 through type65.
            ClassDefinition type55 = new ClassDefinition(StringTable.v5O(35610), baseType, StringTable.v5O(35628));
            ClassDefinition type56 = new ClassDefinition(StringTable.v5O(35700), type55, StringTable.v5O(35726));
            ClassDefinition type57 = new ClassDefinition(StringTable.v5O(35824), type55, StringTable.v5O(35864));
            ClassDefinition type58 = new ClassDefinition(StringTable.v5O(35968), type55, StringTable.v5O(36022));
            ClassDefinition type59 = new ClassDefinition(StringTable.v5O(36182), type55, StringTable.v5O(36212));
            ClassDefinition type60 = new ClassDefinition(StringTable.v5O(36306), type55, StringTable.v5O(36338));
            ClassDefinition type61 = new ClassDefinition(StringTable.v5O(36452), type55, StringTable.v5O(36482));
            ClassDefinition type62 = new ClassDefinition(StringTable.v5O(36656), type55, StringTable.v5O(36686));
            ClassDefinition type63 = new ClassDefinition(StringTable.v5O(36822), type55, StringTable.v5O(36854));
            ClassDefinition type64 = new ClassDefinition(StringTable.v5O(36944), type55, StringTable.v5O(36972));
            ClassDefinition type65 = new ClassDefinition(StringTable.v5O(37086), type55, StringTable.v5O(37120));
            // Registers all 67 locals. The array order is not the creation order; type04, type05,
            // type56 and type59 sit elsewhere. A new extra type must be declared above and also
            // added here, or it stays out of extraTypes and GetAllTypes.
            this.SetExtraTypes(TypeDefinitionCollection.Create(new ITypeDefinition[]
            {
                rootType, baseType, type01, type02, type03, type06, type07, type08, type09, type10,
                type11, type12, type13, type14, type15, type16, type17, type18, type19, type20,
                type21, type22, type04, type23, type24, type25, type26, type27, type28, type29,
                type30, type31, type32, type33, type34, type35, type05, type36, type37, type38,
                type39, type40, type41, type42, type43, type44, type45, type46, type47, type48,
                type49, type50, type51, type52, type53, type54, type55, type57, type58, type60,
                type59, type56, type61, type62, type63, type64, type65
            }));
            // The root's only method is wrapped in a Lazy whose lambda captures the local
            // rootType, so it is built when the Lazy's Value is first read, not now. It takes
            // Standard and one Normal parameter from key 1380, and its type slot is rootType
            // itself.
            rootType.SetLazyMethods(new Lazy<IEnumerable<ReflectionFunctionDefinition>>(() => new ReflectionFunctionDefinition[]
            {
                new ReflectionFunctionDefinition(StringTable.v5O(75336), StringTable.v5O(75368), rootType, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(1380), ParameterKind2.Normal) })
            }));
            // The root's single field is typed with the Tuple property's type, which
            // CreateBuiltinTypes has already set.
            rootType.SetFields(new DocumentedReflectionDefinition[]
            {
                new DocumentedReflectionDefinition(StringTable.v5O(2362), StringTable.v5O(37224), this.Tuple)
            });
            // type40 gets one bool-typed field. Unlike the root's methods, these field lists are
            // plain arrays assigned at once, not Lazy.
            type40.SetFields(new DocumentedReflectionDefinition[]
            {
                new DocumentedReflectionDefinition(StringTable.v5O(37344), StringTable.v5O(37384), this.GetBoolType())
            });
            // type11's two fields are both typed with the function type; the first reuses name key
            // 3494.
            type11.SetFields(new DocumentedReflectionDefinition[]
            {
                new DocumentedReflectionDefinition(StringTable.v5O(3494), StringTable.v5O(37562), this.GetFunctionType()),
                new DocumentedReflectionDefinition(StringTable.v5O(37680), StringTable.v5O(37692), this.GetFunctionType())
            });
            // type19 gets five fields: one module-typed, three function-typed and one bool-typed.
            type19.SetFields(new DocumentedReflectionDefinition[]
            {
                new DocumentedReflectionDefinition(StringTable.v5O(11526), StringTable.v5O(37798), this.GetModuleType()),
                new DocumentedReflectionDefinition(StringTable.v5O(3262), StringTable.v5O(37848), this.GetFunctionType()),
                new DocumentedReflectionDefinition(StringTable.v5O(37926), StringTable.v5O(37948), this.GetFunctionType()),
                new DocumentedReflectionDefinition(StringTable.v5O(38040), StringTable.v5O(38060), this.GetFunctionType()),
                new DocumentedReflectionDefinition(StringTable.v5O(38200), StringTable.v5O(38220), this.GetBoolType())
            });
            // type23 gets one module-typed field, named by key 1380.
            type23.SetFields(new DocumentedReflectionDefinition[]
            {
                new DocumentedReflectionDefinition(StringTable.v5O(1380), StringTable.v5O(38284), this.GetModuleType())
            });
            // type25 gets four fields typed function, bool, bool, function.
            type25.SetFields(new DocumentedReflectionDefinition[]
            {
                new DocumentedReflectionDefinition(StringTable.v5O(3262), StringTable.v5O(38386), this.GetFunctionType()),
                new DocumentedReflectionDefinition(StringTable.v5O(38490), StringTable.v5O(38506), this.GetBoolType()),
                new DocumentedReflectionDefinition(StringTable.v5O(38614), StringTable.v5O(38630), this.GetBoolType()),
                new DocumentedReflectionDefinition(StringTable.v5O(38730), StringTable.v5O(38742), this.GetFunctionType())
            });
            // type29, a direct child of rootType, gets one module-typed field.
            type29.SetFields(new DocumentedReflectionDefinition[]
            {
                new DocumentedReflectionDefinition(StringTable.v5O(38832), StringTable.v5O(38844), this.GetModuleType())
            });
            // type32 gets five fields mixing function, bool and module types. Only the eight types
            // handled above receive fields in this method.
            type32.SetFields(new DocumentedReflectionDefinition[]
            {
                new DocumentedReflectionDefinition(StringTable.v5O(8048), StringTable.v5O(38932), this.GetFunctionType()),
                new DocumentedReflectionDefinition(StringTable.v5O(8698), StringTable.v5O(39030), this.GetBoolType()),
                new DocumentedReflectionDefinition(StringTable.v5O(2236), StringTable.v5O(39130), this.GetModuleType()),
                new DocumentedReflectionDefinition(StringTable.v5O(39246), StringTable.v5O(39262), this.GetFunctionType()),
                new DocumentedReflectionDefinition(StringTable.v5O(4222), StringTable.v5O(39356), this.GetBoolType())
            });
        }

        /// <summary>
        /// Creates the core types in an order forced by their base arguments. The module type comes
        /// first with a null base, then the list and None types, also with null bases. Fourteen
        /// types follow on the module type, and the object type comes last on the bool type. After
        /// gathering sixteen of them in builtinTypes, it gives each of those a Lazy method factory,
        /// one of the Get…Methods below. It also gives field lists to the module, bool, set, bytes
        /// and sequence types.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode")]
        private void CreateBuiltinTypes()
        {
            // Must stay first, because every core type except list, None and the object type
            // passes GetModuleType() as its base, and a later assignment would leave them with
            // null.
            this.SetModuleType(new ClassDefinition(StringTable.v5O(2236), null, StringTable.v5O(39444)));
            this.SetListType(new ClassDefinition(StringTable.v5O(39492), null, StringTable.v5O(39516)));
            // None is assigned through its private property setter, as Tuple is below; the rest go
            // through Set methods.
            this.None = new ClassDefinition(StringTable.v5O(39612), null, StringTable.v5O(39630));
            // The bool type must exist before the object type, which takes it as base. The four
            // bool fields attached below are themselves typed with the bool type.
            this.SetBoolType(new ClassDefinition(StringTable.v5O(39766), this.GetModuleType(), StringTable.v5O(39776)));
            this.SetSetType(new ClassDefinition(StringTable.v5O(39816), this.GetModuleType(), StringTable.v5O(39830)));
            this.SetBytesType(new ClassDefinition(StringTable.v5O(39882), this.GetModuleType(), StringTable.v5O(39900)));
            this.SetFloatType(new ClassDefinition(StringTable.v5O(6994), this.GetModuleType(), StringTable.v5O(39938)));
            // Tuple is needed by the extra root's field and by several method signatures, so it
            // has to be set here, before CreateExtraTypes runs.
            this.Tuple = new ClassDefinition(StringTable.v5O(40002), this.GetModuleType(), StringTable.v5O(40016));
            this.SetDictType(new ClassDefinition(StringTable.v5O(40086), this.GetModuleType(), StringTable.v5O(40100)));
            this.SetFunctionType(new ClassDefinition(StringTable.v5O(40170), this.GetModuleType(), StringTable.v5O(40180)));
            this.SetIntegerType(new ClassDefinition(StringTable.v5O(40202), this.GetModuleType(), StringTable.v5O(40216)));
            this.SetComplexType(new ClassDefinition(StringTable.v5O(40296), this.GetModuleType(), StringTable.v5O(40318)));
            this.SetSliceType(new ClassDefinition(StringTable.v5O(40392), this.GetModuleType(), StringTable.v5O(40416)));
            this.SetClassType(new ClassDefinition(StringTable.v5O(40546), this.GetModuleType(), StringTable.v5O(40556)));
            this.SetExceptionType(new ClassDefinition(StringTable.v5O(40622), this.GetModuleType(), StringTable.v5O(40644)));
            this.SetStringType(new ClassDefinition(StringTable.v5O(40716), this.GetModuleType(), StringTable.v5O(40728)));
            // The sequence type later receives twelve fields, ten of them with string.Empty as
            // text. The module type's first field is typed with it.
            this.SetSequenceType(new ClassDefinition(StringTable.v5O(106), this.GetModuleType(), StringTable.v5O(40796)));
            // Created last so that GetBoolType() is already set. With the bool type as its base,
            // the object type's missing-method walk visits the bool type first and then the module
            // type.
            this.SetObjectType(new ClassDefinition(StringTable.v5O(40830), this.GetBoolType(), StringTable.v5O(40842)));
            // Gathers sixteen types in a fixed order. The statements that follow wrap each factory
            // method group in a Lazy. With the default ExecutionAndPublication mode, a factory
            // runs at most once, on the first read of Value, and an exception it throws is cached.
            // The casts to ClassDefinition are there because the getters return ITypeDefinition.
            // The set and bytes fields reuse the name and text key pairs 41358/41370 and
            // 41536/41548 from the bool fields, each typed with its own type.
            this.SetBuiltinTypes(TypeDefinitionCollection.Create(new ITypeDefinition[]
            {
                this.GetModuleType(),
                this.GetBoolType(),
                this.GetSetType(),
                this.GetBytesType(),
                this.GetFloatType(),
                this.Tuple,
                this.GetDictType(),
                this.GetFunctionType(),
                this.GetIntegerType(),
                this.GetComplexType(),
                this.GetSliceType(),
                this.GetClassType(),
                this.GetExceptionType(),
                this.GetStringType(),
                this.GetSequenceType(),
                this.GetObjectType()
            }));
            ((ClassDefinition)this.GetModuleType()).SetLazyMethods(new Lazy<IEnumerable<ReflectionFunctionDefinition>>(this.GetModuleMethods));
            ((ClassDefinition)this.GetModuleType()).SetFields(new DocumentedReflectionDefinition[]
            {
                new DocumentedReflectionDefinition(StringTable.v5O(40878), StringTable.v5O(40900), this.GetSequenceType()),
                new DocumentedReflectionDefinition(StringTable.v5O(40944), StringTable.v5O(40964), this.GetStringType()),
                new DocumentedReflectionDefinition(StringTable.v5O(41062), StringTable.v5O(41080), this.GetFunctionType()),
                new DocumentedReflectionDefinition(StringTable.v5O(41146), StringTable.v5O(41170), this.GetFunctionType())
            });
            ((ClassDefinition)this.GetBoolType()).SetLazyMethods(new Lazy<IEnumerable<ReflectionFunctionDefinition>>(this.GetBoolMethods));
            ((ClassDefinition)this.GetBoolType()).SetFields(new DocumentedReflectionDefinition[]
            {
                new DocumentedReflectionDefinition(StringTable.v5O(41268), StringTable.v5O(41294), this.GetBoolType()),
                new DocumentedReflectionDefinition(StringTable.v5O(41358), StringTable.v5O(41370), this.GetBoolType()),
                new DocumentedReflectionDefinition(StringTable.v5O(41452), StringTable.v5O(41474), this.GetBoolType()),
                new DocumentedReflectionDefinition(StringTable.v5O(41536), StringTable.v5O(41548), this.GetBoolType())
            });
            ((ClassDefinition)this.GetSetType()).SetLazyMethods(new Lazy<IEnumerable<ReflectionFunctionDefinition>>(this.GetSetMethods));
            ((ClassDefinition)this.GetSetType()).SetFields(new DocumentedReflectionDefinition[]
            {
                new DocumentedReflectionDefinition(StringTable.v5O(41358), StringTable.v5O(41370), this.GetSetType()),
                new DocumentedReflectionDefinition(StringTable.v5O(41536), StringTable.v5O(41548), this.GetSetType())
            });
            ((ClassDefinition)this.GetBytesType()).SetLazyMethods(new Lazy<IEnumerable<ReflectionFunctionDefinition>>(this.GetBytesMethods));
            ((ClassDefinition)this.GetBytesType()).SetFields(new DocumentedReflectionDefinition[]
            {
                new DocumentedReflectionDefinition(StringTable.v5O(41358), StringTable.v5O(41370), this.GetBytesType()),
                new DocumentedReflectionDefinition(StringTable.v5O(41536), StringTable.v5O(41548), this.GetBytesType())
            });
            ((ClassDefinition)this.GetFloatType()).SetLazyMethods(new Lazy<IEnumerable<ReflectionFunctionDefinition>>(this.GetFloatMethods));
            ((ClassDefinition)this.Tuple).SetLazyMethods(new Lazy<IEnumerable<ReflectionFunctionDefinition>>(this.GetTupleMethods));
            ((ClassDefinition)this.GetDictType()).SetLazyMethods(new Lazy<IEnumerable<ReflectionFunctionDefinition>>(this.GetDictMethods));
            ((ClassDefinition)this.GetFunctionType()).SetLazyMethods(new Lazy<IEnumerable<ReflectionFunctionDefinition>>(this.GetFunctionMethods));
            ((ClassDefinition)this.GetIntegerType()).SetLazyMethods(new Lazy<IEnumerable<ReflectionFunctionDefinition>>(this.GetIntegerMethods));
            ((ClassDefinition)this.GetComplexType()).SetLazyMethods(new Lazy<IEnumerable<ReflectionFunctionDefinition>>(this.GetComplexMethods));
            ((ClassDefinition)this.GetSliceType()).SetLazyMethods(new Lazy<IEnumerable<ReflectionFunctionDefinition>>(this.GetSliceMethods));
            ((ClassDefinition)this.GetClassType()).SetLazyMethods(new Lazy<IEnumerable<ReflectionFunctionDefinition>>(this.GetClassMethods));
            ((ClassDefinition)this.GetExceptionType()).SetLazyMethods(new Lazy<IEnumerable<ReflectionFunctionDefinition>>(this.GetExceptionMethods));
            ((ClassDefinition)this.GetStringType()).SetLazyMethods(new Lazy<IEnumerable<ReflectionFunctionDefinition>>(this.GetStringMethods));
            ((ClassDefinition)this.GetSequenceType()).SetLazyMethods(new Lazy<IEnumerable<ReflectionFunctionDefinition>>(this.GetSequenceMethods));
            ((ClassDefinition)this.GetSequenceType()).SetFields(new DocumentedReflectionDefinition[]
            {
                new DocumentedReflectionDefinition(StringTable.v5O(41620), string.Empty, this.GetModuleType()),
                new DocumentedReflectionDefinition(StringTable.v5O(41662), string.Empty, this.GetSequenceType()),
                new DocumentedReflectionDefinition(StringTable.v5O(41682), StringTable.v5O(41704), this.Tuple),
                new DocumentedReflectionDefinition(StringTable.v5O(41844), string.Empty, this.GetBoolType()),
                new DocumentedReflectionDefinition(StringTable.v5O(41874), string.Empty, this.GetBoolType()),
                new DocumentedReflectionDefinition(StringTable.v5O(41906), string.Empty, this.GetBoolType()),
                new DocumentedReflectionDefinition(StringTable.v5O(41928), string.Empty, this.GetBoolType()),
                new DocumentedReflectionDefinition(StringTable.v5O(41956), string.Empty, this.Tuple),
                new DocumentedReflectionDefinition(StringTable.v5O(41974), StringTable.v5O(41994), this.GetFunctionType()),
                new DocumentedReflectionDefinition(StringTable.v5O(42028), string.Empty, this.GetFunctionType()),
                new DocumentedReflectionDefinition(StringTable.v5O(42056), string.Empty, this.GetFunctionType()),
                new DocumentedReflectionDefinition(StringTable.v5O(42096), string.Empty, this.GetBoolType())
            });
            ((ClassDefinition)this.GetObjectType()).SetLazyMethods(new Lazy<IEnumerable<ReflectionFunctionDefinition>>(this.GetObjectMethods));
        }

        /// <summary>
        /// Union of the builtin and extra collections from InitializeTypes. It omits the list and
        /// None types.
        /// </summary>
        public ITypeDefinitionCollection GetAllTypes()
        {
            return this.allTypes;
        }

        /// <summary>
        /// Private, like every setter here, so only this class's build methods can replace a stored
        /// type or collection.
        /// </summary>
        private void SetAllTypes(ITypeDefinitionCollection types)
        {
            this.allTypes = types;
        }

        /// <summary>
        /// The object type, built on the bool type and typed into many signatures, including six
        /// special definitions and most unary entries of the numeric factories.
        /// </summary>
        public ITypeDefinition GetObjectType()
        {
            return this.objectType;
        }

        /// <summary>
        /// Called once, from CreateBuiltinTypes.
        /// </summary>
        private void SetObjectType(ITypeDefinition type)
        {
            this.objectType = type;
        }

        /// <summary>
        /// The complex type, whose factory repeats most of the float and integer entries with this
        /// type in the self-typed slots.
        /// </summary>
        public ITypeDefinition GetComplexType()
        {
            return this.complexType;
        }

        private void SetComplexType(ITypeDefinition type)
        {
            this.complexType = type;
        }

        /// <summary>
        /// The integer type, used also as the type slot of one function-type entry, key 47256.
        /// </summary>
        public ITypeDefinition GetIntegerType()
        {
            return this.integerType;
        }

        private void SetIntegerType(ITypeDefinition type)
        {
            this.integerType = type;
        }

        /// <summary>
        /// The bytes type, with two self-typed fields.
        /// </summary>
        public ITypeDefinition GetBytesType()
        {
            return this.bytesType;
        }

        private void SetBytesType(ITypeDefinition type)
        {
            this.bytesType = type;
        }

        /// <summary>
        /// The string type, whose own factory is made mostly of module-typed entries.
        /// </summary>
        public ITypeDefinition GetStringType()
        {
            return this.stringType;
        }

        private void SetStringType(ITypeDefinition type)
        {
            this.stringType = type;
        }

        /// <summary>
        /// The only way to reach the list type, which no collection here contains.
        /// </summary>
        public ITypeDefinition GetListType()
        {
            return this.listType;
        }

        private void SetListType(ITypeDefinition type)
        {
            this.listType = type;
        }

        /// <summary>
        /// The 67 extra ClassDefinitions from CreateExtraTypes.
        /// </summary>
        public ITypeDefinitionCollection GetExtraTypes()
        {
            return this.extraTypes;
        }

        private void SetExtraTypes(ITypeDefinitionCollection types)
        {
            this.extraTypes = types;
        }

        /// <summary>
        /// The set type, with two self-typed fields.
        /// </summary>
        public ITypeDefinition GetSetType()
        {
            return this.setType;
        }

        private void SetSetType(ITypeDefinition type)
        {
            this.setType = type;
        }

        /// <summary>
        /// The exception type.
        /// </summary>
        public ITypeDefinition GetExceptionType()
        {
            return this.exceptionType;
        }

        private void SetExceptionType(ITypeDefinition type)
        {
            this.exceptionType = type;
        }

        /// <summary>
        /// The bool type, base of the object type, with four self-typed fields.
        /// </summary>
        public ITypeDefinition GetBoolType()
        {
            return this.boolType;
        }

        private void SetBoolType(ITypeDefinition type)
        {
            this.boolType = type;
        }

        /// <summary>
        /// The float type.
        /// </summary>
        public ITypeDefinition GetFloatType()
        {
            return this.floatType;
        }

        private void SetFloatType(ITypeDefinition type)
        {
            this.floatType = type;
        }

        /// <summary>
        /// The slice type.
        /// </summary>
        public ITypeDefinition GetSliceType()
        {
            return this.sliceType;
        }

        private void SetSliceType(ITypeDefinition type)
        {
            this.sliceType = type;
        }

        /// <summary>
        /// Backed by noneType. The private setter is used once, in CreateBuiltinTypes. Unlike most
        /// types here it is exposed as a property, and it appears in neither collection.
        /// </summary>
        public ITypeDefinition None
        {
            get
            {
                return this.noneType;
            }
            private set
            {
                this.noneType = value;
            }
        }

        /// <summary>
        /// The module type, base of fourteen core types and of the extra root. Its method factory
        /// runs its name walk from the module type's own first base.
        /// </summary>
        public ITypeDefinition GetModuleType()
        {
            return this.moduleType;
        }

        private void SetModuleType(ITypeDefinition type)
        {
            this.moduleType = type;
        }

        /// <summary>
        /// The sixteen core types from CreateBuiltinTypes, without the extra tree.
        /// </summary>
        public ITypeDefinitionCollection GetBuiltinTypes()
        {
            return this.builtinTypes;
        }

        private void SetBuiltinTypes(ITypeDefinitionCollection types)
        {
            this.builtinTypes = types;
        }

        /// <summary>
        /// The dict type.
        /// </summary>
        public ITypeDefinition GetDictType()
        {
            return this.dictType;
        }

        private void SetDictType(ITypeDefinition type)
        {
            this.dictType = type;
        }

        /// <summary>
        /// The class type.
        /// </summary>
        public ITypeDefinition GetClassType()
        {
            return this.classType;
        }

        private void SetClassType(ITypeDefinition type)
        {
            this.classType = type;
        }

        /// <summary>
        /// The function type, the type slot of most entries in its own factory and of many special
        /// definitions and fields.
        /// </summary>
        public ITypeDefinition GetFunctionType()
        {
            return this.functionType;
        }

        private void SetFunctionType(ITypeDefinition type)
        {
            this.functionType = type;
        }

        /// <summary>
        /// Backed by tupleType and, like None, a property with a private setter. Unlike None, it is
        /// included in builtinTypes.
        /// </summary>
        public ITypeDefinition Tuple
        {
            get
            {
                return this.tupleType;
            }
            private set
            {
                this.tupleType = value;
            }
        }

        /// <summary>
        /// The sequence type, which the module type's first field points at and which holds twelve
        /// fields of its own.
        /// </summary>
        public ITypeDefinition GetSequenceType()
        {
            return this.sequenceType;
        }

        private void SetSequenceType(ITypeDefinition type)
        {
            this.sequenceType = type;
        }

        /// <summary>
        /// Runs when the module type's Lazy is first read. It returns one explicit definition, key
        /// 676 with Standard alone, typed with the module type, plus whatever CreateMissingMethods
        /// yields for twenty-three names. Those names are checked against the module type's own
        /// first base, not against the module type.
        /// </summary>
        private IEnumerable<ReflectionFunctionDefinition> GetModuleMethods()
        {
            // Union puts the generated entries after the explicit one and drops any equal to an
            // earlier element under ReflectionFunctionDefinition's default equality. Key 676 is
            // both explicit and in the list, so if no ancestor has that name, the result can carry
            // two definitions of it. The Union is not materialised; each enumeration redoes the
            // de-duplication over the same objects.
            return new ReflectionFunctionDefinition[]
            {
                new ReflectionFunctionDefinition(StringTable.v5O(676), StringTable.v5O(42134), this.GetModuleType(), new IParameterDefinition[] { ParameterDefinition.Standard })
            }.Union(this.CreateMissingMethods(this.GetModuleType(),
                StringTable.v5O(40878), StringTable.v5O(12082), StringTable.v5O(12108), StringTable.v5O(41062), StringTable.v5O(11890), StringTable.v5O(11834), StringTable.v5O(11938), StringTable.v5O(12020),
                StringTable.v5O(11922), StringTable.v5O(11954), StringTable.v5O(676), StringTable.v5O(12214), StringTable.v5O(11874), StringTable.v5O(11858), StringTable.v5O(11906), StringTable.v5O(11738),
                StringTable.v5O(13898), StringTable.v5O(13922), StringTable.v5O(11774), StringTable.v5O(12056), StringTable.v5O(13978), StringTable.v5O(11794), StringTable.v5O(14002)));
        }

        /// <summary>
        /// Seven explicit entries. Two are overloads under key 676: one with an Optional 1580
        /// parameter, the other with 1580 plus an Optional 42468. One is typed with Tuple. Two put
        /// a Separator entry with a null name between Normal and Optional parameters, and one of
        /// those uses the two-boolean overload.
        /// </summary>
        private IEnumerable<ReflectionFunctionDefinition> GetBoolMethods()
        {
            // Sixty-three names, the longest list here. Because the bool type's first base is the
            // module type, any of these that the module type's Methods already contain is skipped.
            // Most of the rest come from declaringType branches and so are typed with the bool
            // type.
            return new ReflectionFunctionDefinition[]
            {
                new ReflectionFunctionDefinition(StringTable.v5O(676), StringTable.v5O(42202), this.GetBoolType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(1580), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(676), StringTable.v5O(42374), this.GetBoolType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(1580), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(42468), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(42480), StringTable.v5O(42516), this.Tuple, new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(42742), StringTable.v5O(42766), this.GetBoolType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(42986), StringTable.v5O(43008), this.GetBoolType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(43098), StringTable.v5O(43122), true, false, this.GetBoolType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(43244), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(43260), ParameterKind2.Normal), new ParameterDefinition(null, ParameterKind2.Separator), new ParameterDefinition(StringTable.v5O(43282), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(43298), StringTable.v5O(43318), this.GetIntegerType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(43244), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(43260), ParameterKind2.Normal), new ParameterDefinition(null, ParameterKind2.Separator), new ParameterDefinition(StringTable.v5O(43282), ParameterKind2.Optional) })
            }.Union(this.CreateMissingMethods(this.GetBoolType(),
                StringTable.v5O(13496), StringTable.v5O(12554), StringTable.v5O(12794), StringTable.v5O(11974), StringTable.v5O(13692), StringTable.v5O(40878), StringTable.v5O(12082), StringTable.v5O(12108),
                StringTable.v5O(12704), StringTable.v5O(41062), StringTable.v5O(11890), StringTable.v5O(13582), StringTable.v5O(13670), StringTable.v5O(12658), StringTable.v5O(11834), StringTable.v5O(11938),
                StringTable.v5O(12020), StringTable.v5O(13866), StringTable.v5O(11922), StringTable.v5O(11954), StringTable.v5O(13604), StringTable.v5O(676), StringTable.v5O(13564), StringTable.v5O(13514),
                StringTable.v5O(11874), StringTable.v5O(12746), StringTable.v5O(11858), StringTable.v5O(12608), StringTable.v5O(12686), StringTable.v5O(12590), StringTable.v5O(11906), StringTable.v5O(13460),
                StringTable.v5O(11738), StringTable.v5O(12830), StringTable.v5O(13478), StringTable.v5O(12728), StringTable.v5O(12846), StringTable.v5O(13108), StringTable.v5O(13010), StringTable.v5O(13898),
                StringTable.v5O(13922), StringTable.v5O(11774), StringTable.v5O(12960), StringTable.v5O(13056), StringTable.v5O(12906), StringTable.v5O(12990), StringTable.v5O(12886), StringTable.v5O(13148),
                StringTable.v5O(13626), StringTable.v5O(13036), StringTable.v5O(13082), StringTable.v5O(12770), StringTable.v5O(12866), StringTable.v5O(12932), StringTable.v5O(13128), StringTable.v5O(12056),
                StringTable.v5O(13978), StringTable.v5O(11794), StringTable.v5O(12572), StringTable.v5O(14002), StringTable.v5O(12632), StringTable.v5O(13648), StringTable.v5O(12812)));
        }

        /// <summary>
        /// Six explicit entries: the 676 entry with an Optional 1580 parameter, a Tuple-typed one,
        /// and a two-boolean entry under 43740 that the integer and complex factories also use. The
        /// others are a 42986 entry shared with bool and bytes, and entries typed with the function
        /// and object types.
        /// </summary>
        private IEnumerable<ReflectionFunctionDefinition> GetSetMethods()
        {
            // Forty-nine names, checked against the module type, its first base.
            return new ReflectionFunctionDefinition[]
            {
                new ReflectionFunctionDefinition(StringTable.v5O(676), StringTable.v5O(43420), this.GetSetType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(1580), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(42480), StringTable.v5O(43518), this.Tuple, new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(42986), StringTable.v5O(43008), this.GetSetType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(43740), StringTable.v5O(43758), true, false, this.GetSetType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(5818), StringTable.v5O(43868), this.GetFunctionType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(44022), StringTable.v5O(44046), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard })
            }.Union(this.CreateMissingMethods(this.GetSetType(),
                StringTable.v5O(13496), StringTable.v5O(12554), StringTable.v5O(11974), StringTable.v5O(40878), StringTable.v5O(12082), StringTable.v5O(12108), StringTable.v5O(12704), StringTable.v5O(41062),
                StringTable.v5O(11890), StringTable.v5O(13582), StringTable.v5O(12658), StringTable.v5O(11834), StringTable.v5O(11938), StringTable.v5O(12020), StringTable.v5O(13866), StringTable.v5O(11922),
                StringTable.v5O(11954), StringTable.v5O(676), StringTable.v5O(13564), StringTable.v5O(11874), StringTable.v5O(11858), StringTable.v5O(12608), StringTable.v5O(12686), StringTable.v5O(12590),
                StringTable.v5O(11906), StringTable.v5O(13460), StringTable.v5O(11738), StringTable.v5O(13478), StringTable.v5O(12728), StringTable.v5O(12846), StringTable.v5O(13010), StringTable.v5O(13898),
                StringTable.v5O(13922), StringTable.v5O(11774), StringTable.v5O(12960), StringTable.v5O(12906), StringTable.v5O(12990), StringTable.v5O(12886), StringTable.v5O(13626), StringTable.v5O(13036),
                StringTable.v5O(12866), StringTable.v5O(12932), StringTable.v5O(12056), StringTable.v5O(13978), StringTable.v5O(11794), StringTable.v5O(12572), StringTable.v5O(14002), StringTable.v5O(12632),
                StringTable.v5O(13648)));
        }

        /// <summary>
        /// Two explicit entries. The 676 entry has two Optional parameters keyed 41536 and 41358,
        /// the same keys the bytes type's fields use. The 42986 entry with text 43008 is repeated
        /// by the bool and set factories, each typed with its own type.
        /// </summary>
        private IEnumerable<ReflectionFunctionDefinition> GetBytesMethods()
        {
            // The name list equals GetSetMethods' list without keys 13626 and 13648: forty-seven
            // names, checked against the module type.
            return new ReflectionFunctionDefinition[]
            {
                new ReflectionFunctionDefinition(StringTable.v5O(676), StringTable.v5O(44220), this.GetBytesType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(41536), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(41358), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(42986), StringTable.v5O(43008), this.GetBytesType(), new IParameterDefinition[] { ParameterDefinition.Standard })
            }.Union(this.CreateMissingMethods(this.GetBytesType(),
                StringTable.v5O(13496), StringTable.v5O(12554), StringTable.v5O(11974), StringTable.v5O(40878), StringTable.v5O(12082), StringTable.v5O(12108), StringTable.v5O(12704), StringTable.v5O(41062),
                StringTable.v5O(11890), StringTable.v5O(13582), StringTable.v5O(12658), StringTable.v5O(11834), StringTable.v5O(11938), StringTable.v5O(12020), StringTable.v5O(13866), StringTable.v5O(11922),
                StringTable.v5O(11954), StringTable.v5O(676), StringTable.v5O(13564), StringTable.v5O(11874), StringTable.v5O(11858), StringTable.v5O(12608), StringTable.v5O(12686), StringTable.v5O(12590),
                StringTable.v5O(11906), StringTable.v5O(13460), StringTable.v5O(11738), StringTable.v5O(13478), StringTable.v5O(12728), StringTable.v5O(12846), StringTable.v5O(13010), StringTable.v5O(13898),
                StringTable.v5O(13922), StringTable.v5O(11774), StringTable.v5O(12960), StringTable.v5O(12906), StringTable.v5O(12990), StringTable.v5O(12886), StringTable.v5O(13036), StringTable.v5O(12866),
                StringTable.v5O(12932), StringTable.v5O(12056), StringTable.v5O(13978), StringTable.v5O(11794), StringTable.v5O(12572), StringTable.v5O(14002), StringTable.v5O(12632)));
        }

        /// <summary>
        /// Thirteen explicit entries, several with a null type slot. Two overloads sit under key
        /// 45654; the second puts a Separator with a null name right after Standard. Keys 44924 to
        /// 45502, 10180 and the first 45654 overload recur with the same texts in
        /// GetComplexMethods. Keys 44580 and 44698 recur in the tuple and dict factories.
        /// </summary>
        private IEnumerable<ReflectionFunctionDefinition> GetFloatMethods()
        {
            // Thirty-six names, among them 696, whose CreateSpecialMethod branch is one of the
            // four that omit Standard.
            return new ReflectionFunctionDefinition[]
            {
                new ReflectionFunctionDefinition(StringTable.v5O(676), StringTable.v5O(44430), this.GetFloatType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(1766), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(44580), StringTable.v5O(44594), this.GetBoolType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(1380), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(44698), StringTable.v5O(44712), this.GetBoolType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(1380), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(4222), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(10028), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(44924), StringTable.v5O(44940), (ITypeDefinition)null, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(1380), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(45028), StringTable.v5O(45042), (ITypeDefinition)null, new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(45080), StringTable.v5O(45092), this.GetFloatType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(45140), StringTable.v5O(45156), (ITypeDefinition)null, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(1766), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(45282), StringTable.v5O(45298), (ITypeDefinition)null, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(44698), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(1380), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(45392), StringTable.v5O(45402), this.GetModuleType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(44698), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(45502), StringTable.v5O(45518), (ITypeDefinition)null, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(1380), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(10180), StringTable.v5O(45614), (ITypeDefinition)null, new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(45654), StringTable.v5O(45666), (ITypeDefinition)null, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(2944), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(7430), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(10180), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(45654), StringTable.v5O(45716), (ITypeDefinition)null, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(null, ParameterKind2.Separator), new ParameterDefinition(StringTable.v5O(7430), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(10180), ParameterKind2.Optional) })
            }.Union(this.CreateMissingMethods(this.GetFloatType(),
                StringTable.v5O(12554), StringTable.v5O(40878), StringTable.v5O(696), StringTable.v5O(12526), StringTable.v5O(12082), StringTable.v5O(12426), StringTable.v5O(12108), StringTable.v5O(41062),
                StringTable.v5O(11890), StringTable.v5O(11834), StringTable.v5O(11938), StringTable.v5O(12020), StringTable.v5O(734), StringTable.v5O(11922), StringTable.v5O(11954), StringTable.v5O(13166),
                StringTable.v5O(13206), StringTable.v5O(676), StringTable.v5O(12478), StringTable.v5O(11874), StringTable.v5O(12348), StringTable.v5O(12366), StringTable.v5O(11858), StringTable.v5O(12590),
                StringTable.v5O(11906), StringTable.v5O(11738), StringTable.v5O(13898), StringTable.v5O(13922), StringTable.v5O(11774), StringTable.v5O(12498), StringTable.v5O(12886), StringTable.v5O(12056),
                StringTable.v5O(12400), StringTable.v5O(13978), StringTable.v5O(11794), StringTable.v5O(14002)));
        }

        /// <summary>
        /// Three explicit entries. The 676 entry has its own text, 45846, and the type Tuple. The
        /// other two use the same keys, texts and bool type as in the float and dict factories.
        /// </summary>
        private IEnumerable<ReflectionFunctionDefinition> GetTupleMethods()
        {
            // Thirty-three names, checked against the module type.
            return new ReflectionFunctionDefinition[]
            {
                new ReflectionFunctionDefinition(StringTable.v5O(676), StringTable.v5O(45846), this.Tuple, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(1766), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(44580), StringTable.v5O(44594), this.GetBoolType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(1380), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(44698), StringTable.v5O(44712), this.GetBoolType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(1380), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(4222), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(10028), ParameterKind2.Optional) })
            }.Union(this.CreateMissingMethods(this.Tuple,
                StringTable.v5O(12554), StringTable.v5O(40878), StringTable.v5O(696), StringTable.v5O(12526), StringTable.v5O(12082), StringTable.v5O(12108), StringTable.v5O(41062), StringTable.v5O(11890),
                StringTable.v5O(11834), StringTable.v5O(11938), StringTable.v5O(12020), StringTable.v5O(734), StringTable.v5O(13866), StringTable.v5O(11922), StringTable.v5O(11954), StringTable.v5O(676),
                StringTable.v5O(12478), StringTable.v5O(11874), StringTable.v5O(12348), StringTable.v5O(12366), StringTable.v5O(11858), StringTable.v5O(12590), StringTable.v5O(11906), StringTable.v5O(11738),
                StringTable.v5O(13898), StringTable.v5O(13922), StringTable.v5O(11774), StringTable.v5O(12498), StringTable.v5O(12886), StringTable.v5O(12056), StringTable.v5O(13978), StringTable.v5O(11794),
                StringTable.v5O(14002)));
        }

        /// <summary>
        /// Two 676 overloads share text 45998. One takes a single Normal parameter from key 10028;
        /// the other takes 4222 and 10028 as Normal plus an Optional 10040. The remaining two
        /// entries repeat the float and tuple ones under keys 44580 and 44698.
        /// </summary>
        private IEnumerable<ReflectionFunctionDefinition> GetDictMethods()
        {
            // Twenty-eight names, the shortest list after the module type's.
            return new ReflectionFunctionDefinition[]
            {
                new ReflectionFunctionDefinition(StringTable.v5O(676), StringTable.v5O(45998), this.GetDictType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(10028), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(676), StringTable.v5O(45998), this.GetDictType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(4222), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(10028), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(10040), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(44580), StringTable.v5O(44594), this.GetBoolType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(1380), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(44698), StringTable.v5O(44712), this.GetBoolType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(1380), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(4222), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(10028), ParameterKind2.Optional) })
            }.Union(this.CreateMissingMethods(this.GetDictType(),
                StringTable.v5O(40878), StringTable.v5O(12526), StringTable.v5O(12082), StringTable.v5O(12108), StringTable.v5O(41062), StringTable.v5O(11890), StringTable.v5O(11834), StringTable.v5O(11938),
                StringTable.v5O(12020), StringTable.v5O(734), StringTable.v5O(11922), StringTable.v5O(11954), StringTable.v5O(676), StringTable.v5O(12478), StringTable.v5O(11874), StringTable.v5O(12348),
                StringTable.v5O(12366), StringTable.v5O(11858), StringTable.v5O(11906), StringTable.v5O(11738), StringTable.v5O(13898), StringTable.v5O(13922), StringTable.v5O(11774), StringTable.v5O(12498),
                StringTable.v5O(12056), StringTable.v5O(13978), StringTable.v5O(11794), StringTable.v5O(14002)));
        }

        /// <summary>
        /// The largest explicit array, fifty entries, most typed with the function type itself.
        /// Most of these keys reappear in GetIntegerMethods and GetComplexMethods, where the
        /// self-typed slot becomes the integer or complex type. Key 47256 appears twice here, once
        /// typed with the integer type. The 51948 entry is the only kind built with the booleans
        /// false then true. Keys 4944 and 48242 share text 48162.
        /// </summary>
        private IEnumerable<ReflectionFunctionDefinition> GetFunctionMethods()
        {
            // Thirty-three names, checked against the module type.
            return new ReflectionFunctionDefinition[]
            {
                new ReflectionFunctionDefinition(StringTable.v5O(676), StringTable.v5O(46054), this.GetFunctionType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(2236), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(676), StringTable.v5O(46054), this.GetFunctionType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(2236), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(8048), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(8068), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(46206), StringTable.v5O(46230), this.GetFunctionType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(46412), StringTable.v5O(46432), this.GetFunctionType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(46622), StringTable.v5O(46638), this.GetFunctionType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(46872), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(46886), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(44580), StringTable.v5O(46906), this.GetBoolType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(47106), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(4222), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(8698), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(47116), StringTable.v5O(47132), this.GetFunctionType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(8048), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(8068), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(47256), StringTable.v5O(47272), this.GetFunctionType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(8048), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(8068), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(47256), StringTable.v5O(47356), this.GetIntegerType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(8048), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(8068), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(47476), StringTable.v5O(47496), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(47662), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(4222), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(8698), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(47678), StringTable.v5O(47702), this.GetFunctionType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(47994), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(48012), StringTable.v5O(48024), this.GetBoolType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(47106), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(4222), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(8698), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(4944), StringTable.v5O(48162), this.GetFunctionType(), new IParameterDefinition[] { ParameterDefinition.Standard, ParameterDefinition.Tuple, ParameterDefinition.Dictionary }),
                new ReflectionFunctionDefinition(StringTable.v5O(48242), StringTable.v5O(48162), this.GetFunctionType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(48266), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(44698), StringTable.v5O(48024), this.GetBoolType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(47106), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(4222), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(8698), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(48284), StringTable.v5O(48302), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(48534), StringTable.v5O(48552), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(48780), StringTable.v5O(48802), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(49046), StringTable.v5O(49064), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(49284), StringTable.v5O(49312), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(49520), StringTable.v5O(49538), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(49788), StringTable.v5O(49810), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(50056), StringTable.v5O(50082), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(50282), StringTable.v5O(50300), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(50542), StringTable.v5O(50560), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(50768), StringTable.v5O(50786), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(51036), StringTable.v5O(51048), this.GetFunctionType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(1766), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(51332), StringTable.v5O(51346), this.GetFunctionType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(46872), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(46886), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(51614), StringTable.v5O(51628), this.GetFunctionType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(51794), StringTable.v5O(51810), this.GetFunctionType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(51934), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(51948), StringTable.v5O(51970), false, true, this.GetModuleType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(1580), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(3124), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(8492), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(52028), StringTable.v5O(52050), this.Tuple, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(8688), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(52392), StringTable.v5O(52420), this.GetFunctionType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(52668), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(52684), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(52690), StringTable.v5O(52718), this.GetFunctionType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(47662), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(52684), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(53022), StringTable.v5O(53040), this.GetFunctionType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(53216), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(53226), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(44580), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(53236), StringTable.v5O(53250), this.GetBoolType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(47106), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(4222), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(8698), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(53390), StringTable.v5O(53250), this.GetBoolType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(47106), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(4222), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(8698), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(53406), StringTable.v5O(53420), this.GetFunctionType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(46872), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(46886), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(53690), StringTable.v5O(53714), this.Tuple, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(8688), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(54054), StringTable.v5O(54070), this.GetFloatType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(8688), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(54230), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(54250), StringTable.v5O(54266), this.GetFunctionType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(51934), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(54392), StringTable.v5O(54070), this.GetFloatType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(8688), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(54230), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(54406), StringTable.v5O(54430), this.GetFloatType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(54574), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(54594), StringTable.v5O(54618), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(52668), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(4222), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(8698), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(54788), StringTable.v5O(54802), this.GetFunctionType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(51934), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(54952), StringTable.v5O(54972), this.GetFunctionType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(55160), StringTable.v5O(55174), this.GetFunctionType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(55440), StringTable.v5O(55462), this.GetFunctionType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(7138), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(55634), StringTable.v5O(55648), this.GetFunctionType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(55814), StringTable.v5O(55828), this.GetFunctionType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(46872), ParameterKind2.Normal) })
            }.Union(this.CreateMissingMethods(this.GetFunctionType(),
                StringTable.v5O(12554), StringTable.v5O(40878), StringTable.v5O(12526), StringTable.v5O(12082), StringTable.v5O(12108), StringTable.v5O(41062), StringTable.v5O(11890), StringTable.v5O(11834),
                StringTable.v5O(11938), StringTable.v5O(12020), StringTable.v5O(734), StringTable.v5O(13866), StringTable.v5O(11922), StringTable.v5O(11954), StringTable.v5O(676), StringTable.v5O(12478),
                StringTable.v5O(11874), StringTable.v5O(12348), StringTable.v5O(12366), StringTable.v5O(11858), StringTable.v5O(12686), StringTable.v5O(12590), StringTable.v5O(11906), StringTable.v5O(11738),
                StringTable.v5O(13898), StringTable.v5O(13922), StringTable.v5O(11774), StringTable.v5O(12990), StringTable.v5O(12886), StringTable.v5O(12056), StringTable.v5O(13978), StringTable.v5O(11794),
                StringTable.v5O(14002)));
        }

        /// <summary>
        /// Forty-two explicit entries. Compared with GetFunctionMethods, this adds the two-boolean
        /// 43740 entry and a 5818 entry typed with the function type, and drops nine keys.
        /// Self-typed slots carry the integer type. Keys 52392 and 52690 use texts 56532 and 56798
        /// here.
        /// </summary>
        private IEnumerable<ReflectionFunctionDefinition> GetIntegerMethods()
        {
            // The name list is GetFunctionMethods' list without keys 12686 and 12990: thirty-one
            // names.
            return new ReflectionFunctionDefinition[]
            {
                new ReflectionFunctionDefinition(StringTable.v5O(676), StringTable.v5O(55990), this.GetIntegerType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(3246), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(8048), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(8068), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(46206), StringTable.v5O(46230), this.GetIntegerType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(46622), StringTable.v5O(46638), this.GetIntegerType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(46872), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(46886), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(44580), StringTable.v5O(46906), this.GetBoolType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(47106), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(4222), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(8698), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(47116), StringTable.v5O(47132), this.GetIntegerType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(8048), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(8068), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(47476), StringTable.v5O(47496), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(47662), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(4222), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(8698), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(47678), StringTable.v5O(47702), this.GetIntegerType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(47994), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(48012), StringTable.v5O(48024), this.GetBoolType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(47106), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(4222), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(8698), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(43740), StringTable.v5O(56186), true, false, this.GetIntegerType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(56308), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(5818), StringTable.v5O(56324), this.GetFunctionType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(8688), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(56502), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(44698), StringTable.v5O(48024), this.GetBoolType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(47106), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(4222), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(8698), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(48284), StringTable.v5O(48302), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(48534), StringTable.v5O(48552), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(49046), StringTable.v5O(49064), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(49520), StringTable.v5O(49538), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(50282), StringTable.v5O(50300), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(50542), StringTable.v5O(50560), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(50768), StringTable.v5O(50786), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(51036), StringTable.v5O(51048), this.GetIntegerType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(1766), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(51332), StringTable.v5O(51346), this.GetIntegerType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(46872), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(46886), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(51614), StringTable.v5O(51628), this.GetIntegerType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(51794), StringTable.v5O(51810), this.GetIntegerType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(51934), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(51948), StringTable.v5O(51970), false, true, this.GetModuleType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(1580), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(3124), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(8492), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(52028), StringTable.v5O(52050), this.Tuple, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(8688), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(52392), StringTable.v5O(56532), this.GetIntegerType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(52668), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(52684), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(52690), StringTable.v5O(56798), this.GetIntegerType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(47662), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(52684), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(53022), StringTable.v5O(53040), this.GetIntegerType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(53216), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(53226), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(44580), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(53236), StringTable.v5O(53250), this.GetBoolType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(47106), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(4222), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(8698), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(53390), StringTable.v5O(53250), this.GetBoolType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(47106), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(4222), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(8698), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(53406), StringTable.v5O(53420), this.GetIntegerType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(46872), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(46886), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(53690), StringTable.v5O(53714), this.Tuple, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(8688), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(54054), StringTable.v5O(54070), this.GetFloatType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(8688), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(54230), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(54250), StringTable.v5O(54266), this.GetIntegerType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(51934), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(54392), StringTable.v5O(54070), this.GetFloatType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(8688), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(54230), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(54406), StringTable.v5O(54430), this.GetFloatType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(54574), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(54594), StringTable.v5O(54618), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(52668), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(4222), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(8698), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(54788), StringTable.v5O(54802), this.GetIntegerType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(51934), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(54952), StringTable.v5O(54972), this.GetIntegerType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(55160), StringTable.v5O(55174), this.GetIntegerType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(55440), StringTable.v5O(55462), this.GetIntegerType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(7138), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(55634), StringTable.v5O(55648), this.GetIntegerType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(55814), StringTable.v5O(55828), this.GetIntegerType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(46872), ParameterKind2.Normal) })
            }.Union(this.CreateMissingMethods(this.GetIntegerType(),
                StringTable.v5O(12554), StringTable.v5O(40878), StringTable.v5O(12526), StringTable.v5O(12082), StringTable.v5O(12108), StringTable.v5O(41062), StringTable.v5O(11890), StringTable.v5O(11834),
                StringTable.v5O(11938), StringTable.v5O(12020), StringTable.v5O(734), StringTable.v5O(13866), StringTable.v5O(11922), StringTable.v5O(11954), StringTable.v5O(676), StringTable.v5O(12478),
                StringTable.v5O(11874), StringTable.v5O(12348), StringTable.v5O(12366), StringTable.v5O(11858), StringTable.v5O(12590), StringTable.v5O(11906), StringTable.v5O(11738), StringTable.v5O(13898),
                StringTable.v5O(13922), StringTable.v5O(11774), StringTable.v5O(12886), StringTable.v5O(12056), StringTable.v5O(13978), StringTable.v5O(11794), StringTable.v5O(14002)));
        }

        /// <summary>
        /// Fifty-one explicit entries, combining the float factory's 44924 to 45654 entries with
        /// the integer factory's keys, self-typed here with the complex type. Keys 52392 and 52690
        /// carry their own texts, 57318 and 57592, and sit after 53390 rather than after 52028.
        /// </summary>
        private IEnumerable<ReflectionFunctionDefinition> GetComplexMethods()
        {
            // Thirty-five names. Key 57922 appears in no other name list.
            return new ReflectionFunctionDefinition[]
            {
                new ReflectionFunctionDefinition(StringTable.v5O(676), StringTable.v5O(57120), this.GetComplexType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(3246), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(8048), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(8068), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(44924), StringTable.v5O(44940), (ITypeDefinition)null, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(1380), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(45028), StringTable.v5O(45042), (ITypeDefinition)null, new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(45080), StringTable.v5O(45092), this.GetComplexType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(45140), StringTable.v5O(45156), (ITypeDefinition)null, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(1766), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(45282), StringTable.v5O(45298), (ITypeDefinition)null, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(44698), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(1380), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(45392), StringTable.v5O(45402), this.GetModuleType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(44698), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(45502), StringTable.v5O(45518), (ITypeDefinition)null, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(1380), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(10180), StringTable.v5O(45614), (ITypeDefinition)null, new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(45654), StringTable.v5O(45666), (ITypeDefinition)null, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(2944), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(7430), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(10180), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(46206), StringTable.v5O(46230), this.GetComplexType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(46622), StringTable.v5O(46638), this.GetComplexType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(46872), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(46886), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(44580), StringTable.v5O(46906), this.GetBoolType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(47106), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(4222), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(8698), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(47116), StringTable.v5O(47132), this.GetComplexType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(8048), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(8068), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(47476), StringTable.v5O(47496), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(47662), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(4222), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(8698), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(47678), StringTable.v5O(47702), this.GetComplexType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(47994), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(48012), StringTable.v5O(48024), this.GetBoolType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(47106), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(4222), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(8698), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(43740), StringTable.v5O(56186), true, false, this.GetComplexType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(56308), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(5818), StringTable.v5O(56324), this.GetFunctionType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(8688), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(56502), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(44698), StringTable.v5O(48024), this.GetBoolType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(47106), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(4222), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(8698), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(48284), StringTable.v5O(48302), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(48534), StringTable.v5O(48552), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(49046), StringTable.v5O(49064), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(49520), StringTable.v5O(49538), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(50282), StringTable.v5O(50300), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(50542), StringTable.v5O(50560), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(50768), StringTable.v5O(50786), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(51036), StringTable.v5O(51048), this.GetComplexType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(1766), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(51332), StringTable.v5O(51346), this.GetComplexType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(46872), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(46886), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(51614), StringTable.v5O(51628), this.GetComplexType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(51794), StringTable.v5O(51810), this.GetComplexType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(51934), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(51948), StringTable.v5O(51970), false, true, this.GetModuleType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(1580), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(3124), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(8492), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(52028), StringTable.v5O(52050), this.Tuple, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(8688), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(53022), StringTable.v5O(53040), this.GetComplexType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(53216), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(53226), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(44580), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(53236), StringTable.v5O(53250), this.GetBoolType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(47106), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(4222), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(8698), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(53390), StringTable.v5O(53250), this.GetBoolType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(47106), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(4222), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(8698), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(52392), StringTable.v5O(57318), this.GetComplexType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(52668), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(52684), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(52690), StringTable.v5O(57592), this.GetComplexType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(47662), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(52684), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(53406), StringTable.v5O(53420), this.GetComplexType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(46872), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(46886), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(53690), StringTable.v5O(53714), this.Tuple, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(8688), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(54054), StringTable.v5O(54070), this.GetFloatType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(8688), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(54230), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(54250), StringTable.v5O(54266), this.GetComplexType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(51934), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(54392), StringTable.v5O(54070), this.GetFloatType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(8688), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(54230), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(54406), StringTable.v5O(54430), this.GetFloatType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(54574), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(54594), StringTable.v5O(54618), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(52668), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(4222), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(8698), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(54788), StringTable.v5O(54802), this.GetComplexType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(51934), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(54952), StringTable.v5O(54972), this.GetComplexType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(55160), StringTable.v5O(55174), this.GetComplexType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(55440), StringTable.v5O(55462), this.GetComplexType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(7138), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(55634), StringTable.v5O(55648), this.GetComplexType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(55814), StringTable.v5O(55828), this.GetComplexType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(46872), ParameterKind2.Normal) })
            }.Union(this.CreateMissingMethods(this.GetComplexType(),
                StringTable.v5O(12554), StringTable.v5O(57922), StringTable.v5O(40878), StringTable.v5O(12526), StringTable.v5O(12082), StringTable.v5O(12426), StringTable.v5O(12108), StringTable.v5O(41062),
                StringTable.v5O(11890), StringTable.v5O(11834), StringTable.v5O(11938), StringTable.v5O(12020), StringTable.v5O(734), StringTable.v5O(11922), StringTable.v5O(11954), StringTable.v5O(13166),
                StringTable.v5O(13206), StringTable.v5O(676), StringTable.v5O(12478), StringTable.v5O(11874), StringTable.v5O(12348), StringTable.v5O(12366), StringTable.v5O(11858), StringTable.v5O(12590),
                StringTable.v5O(11906), StringTable.v5O(11738), StringTable.v5O(13898), StringTable.v5O(13922), StringTable.v5O(11774), StringTable.v5O(12886), StringTable.v5O(12056), StringTable.v5O(12400),
                StringTable.v5O(13978), StringTable.v5O(11794), StringTable.v5O(14002)));
        }

        /// <summary>
        /// Six explicit entries: two typed with the slice type, one each with the function, integer
        /// and float types, and one with no type. The 5818 entry repeats text key 56324 from the
        /// integer and complex factories.
        /// </summary>
        private IEnumerable<ReflectionFunctionDefinition> GetSliceMethods()
        {
            // Twenty-nine names. This is the only list naming keys 13712 and 13734, whose branches
            // give the module type.
            return new ReflectionFunctionDefinition[]
            {
                new ReflectionFunctionDefinition(StringTable.v5O(676), StringTable.v5O(57944), this.GetSliceType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(2236), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(58068), StringTable.v5O(58080), this.GetSliceType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(4944), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(58170), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(5818), StringTable.v5O(56324), this.GetFunctionType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(8688), ParameterKind2.Optional), new ParameterDefinition(StringTable.v5O(56502), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(58184), StringTable.v5O(58202), (ITypeDefinition)null, new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(58332), StringTable.v5O(58350), this.GetIntegerType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(58446), StringTable.v5O(58462), this.GetFloatType(), new IParameterDefinition[] { ParameterDefinition.Standard })
            }.Union(this.CreateMissingMethods(this.GetSliceType(),
                StringTable.v5O(40878), StringTable.v5O(12082), StringTable.v5O(12426), StringTable.v5O(12108), StringTable.v5O(41062), StringTable.v5O(13712), StringTable.v5O(11890), StringTable.v5O(13734),
                StringTable.v5O(11834), StringTable.v5O(11938), StringTable.v5O(12020), StringTable.v5O(734), StringTable.v5O(11922), StringTable.v5O(11954), StringTable.v5O(676), StringTable.v5O(11874),
                StringTable.v5O(12348), StringTable.v5O(12366), StringTable.v5O(11858), StringTable.v5O(11906), StringTable.v5O(11738), StringTable.v5O(13898), StringTable.v5O(13922), StringTable.v5O(11774),
                StringTable.v5O(12056), StringTable.v5O(12400), StringTable.v5O(13978), StringTable.v5O(11794), StringTable.v5O(14002)));
        }

        /// <summary>
        /// Eighteen explicit entries. The first nine, from 676 to 59646, reappear with the same
        /// keys in GetExceptionMethods, where the exception type replaces the class type and the
        /// 676 text differs. The rest, several with a null type slot and a Normal parameter from
        /// 59856 or 14912, appear only here.
        /// </summary>
        private IEnumerable<ReflectionFunctionDefinition> GetClassMethods()
        {
            // Thirty-nine names, including 13186, 13402, 13422 and 13442, which no other list
            // requests.
            return new ReflectionFunctionDefinition[]
            {
                new ReflectionFunctionDefinition(StringTable.v5O(676), StringTable.v5O(58570), this.GetClassType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(1766), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(45080), StringTable.v5O(45092), this.GetClassType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(58718), StringTable.v5O(58742), this.GetClassType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(58884), StringTable.v5O(58912), this.GetClassType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(59044), StringTable.v5O(59068), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(59196), StringTable.v5O(59216), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(59324), StringTable.v5O(59348), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(59456), StringTable.v5O(59500), this.GetClassType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(59646), StringTable.v5O(59660), this.GetClassType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(59782), StringTable.v5O(59792), (ITypeDefinition)null, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(59856), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(45028), StringTable.v5O(59868), (ITypeDefinition)null, new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(59938), StringTable.v5O(59976), (ITypeDefinition)null, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(60080), StringTable.v5O(60098), (ITypeDefinition)null, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(59856), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(60206), StringTable.v5O(60248), (ITypeDefinition)null, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(45392), StringTable.v5O(60382), this.GetModuleType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(45502), StringTable.v5O(60490), (ITypeDefinition)null, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(59856), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(60564), StringTable.v5O(60622), (ITypeDefinition)null, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(60776), StringTable.v5O(60792), (ITypeDefinition)null, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) })
            }.Union(this.CreateMissingMethods(this.GetClassType(),
                StringTable.v5O(12794), StringTable.v5O(40878), StringTable.v5O(696), StringTable.v5O(12526), StringTable.v5O(12082), StringTable.v5O(12108), StringTable.v5O(41062), StringTable.v5O(11890),
                StringTable.v5O(11834), StringTable.v5O(11938), StringTable.v5O(12020), StringTable.v5O(11922), StringTable.v5O(11954), StringTable.v5O(13402), StringTable.v5O(676), StringTable.v5O(13442),
                StringTable.v5O(13186), StringTable.v5O(12478), StringTable.v5O(13422), StringTable.v5O(11874), StringTable.v5O(12348), StringTable.v5O(12366), StringTable.v5O(11858), StringTable.v5O(11906),
                StringTable.v5O(11738), StringTable.v5O(12830), StringTable.v5O(13108), StringTable.v5O(13898), StringTable.v5O(13922), StringTable.v5O(11774), StringTable.v5O(13148), StringTable.v5O(12866),
                StringTable.v5O(13128), StringTable.v5O(12056), StringTable.v5O(13978), StringTable.v5O(11794), StringTable.v5O(12572), StringTable.v5O(14002), StringTable.v5O(12812)));
        }

        /// <summary>
        /// The nine entries it shares with GetClassMethods are typed with the exception type where
        /// the class factory uses the class type. The exception is the 676 entry, which has its own
        /// text key, 60892.
        /// </summary>
        private IEnumerable<ReflectionFunctionDefinition> GetExceptionMethods()
        {
            // The names are the class list without 13186, 13402, 13422 and 13442: thirty-five in
            // all.
            return new ReflectionFunctionDefinition[]
            {
                new ReflectionFunctionDefinition(StringTable.v5O(676), StringTable.v5O(60892), this.GetExceptionType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(1766), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(45080), StringTable.v5O(45092), this.GetExceptionType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(58718), StringTable.v5O(58742), this.GetExceptionType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(58884), StringTable.v5O(58912), this.GetExceptionType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(59044), StringTable.v5O(59068), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(59196), StringTable.v5O(59216), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(59324), StringTable.v5O(59348), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(59456), StringTable.v5O(59500), this.GetExceptionType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(59646), StringTable.v5O(59660), this.GetExceptionType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Normal) })
            }.Union(this.CreateMissingMethods(this.GetExceptionType(),
                StringTable.v5O(12794), StringTable.v5O(40878), StringTable.v5O(696), StringTable.v5O(12526), StringTable.v5O(12082), StringTable.v5O(12108), StringTable.v5O(41062), StringTable.v5O(11890),
                StringTable.v5O(11834), StringTable.v5O(11938), StringTable.v5O(12020), StringTable.v5O(11922), StringTable.v5O(11954), StringTable.v5O(676), StringTable.v5O(12478), StringTable.v5O(11874),
                StringTable.v5O(12348), StringTable.v5O(12366), StringTable.v5O(11858), StringTable.v5O(11906), StringTable.v5O(11738), StringTable.v5O(12830), StringTable.v5O(13108), StringTable.v5O(13898),
                StringTable.v5O(13922), StringTable.v5O(11774), StringTable.v5O(13148), StringTable.v5O(12866), StringTable.v5O(13128), StringTable.v5O(12056), StringTable.v5O(13978), StringTable.v5O(11794),
                StringTable.v5O(12572), StringTable.v5O(14002), StringTable.v5O(12812)));
        }

        /// <summary>
        /// Twenty explicit entries. Two 676 overloads share text 61052 and both end in the
        /// Dictionary marker; the second adds an Optional 48266 parameter before it. There is a
        /// two-boolean entry under 61184, and thirteen entries are typed with the module type.
        /// </summary>
        private IEnumerable<ReflectionFunctionDefinition> GetStringMethods()
        {
            // Thirty-two names. Key 12452 appears in this list only.
            return new ReflectionFunctionDefinition[]
            {
                new ReflectionFunctionDefinition(StringTable.v5O(676), StringTable.v5O(61052), this.GetStringType(), new IParameterDefinition[] { ParameterDefinition.Standard, ParameterDefinition.Dictionary }),
                new ReflectionFunctionDefinition(StringTable.v5O(676), StringTable.v5O(61052), this.GetStringType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(48266), ParameterKind2.Optional), ParameterDefinition.Dictionary }),
                new ReflectionFunctionDefinition(StringTable.v5O(45028), StringTable.v5O(61106), (ITypeDefinition)null, new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(45080), StringTable.v5O(45092), this.GetStringType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(61184), StringTable.v5O(61204), true, false, this.GetStringType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(9518), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(1380), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(61350), StringTable.v5O(61360), this.GetModuleType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(7430), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(5272), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(61510), StringTable.v5O(61528), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(7430), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(61630), StringTable.v5O(61644), this.GetModuleType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(61770), StringTable.v5O(61792), this.GetModuleType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(61916), StringTable.v5O(61936), this.GetModuleType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(62032), StringTable.v5O(62056), this.GetModuleType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(62156), StringTable.v5O(62168), this.GetModuleType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(45392), StringTable.v5O(62266), this.GetModuleType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(7430), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(5272), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(62440), StringTable.v5O(62458), this.GetModuleType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(62600), StringTable.v5O(62624), this.GetModuleType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(7430), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(5272), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(60776), StringTable.v5O(62862), (ITypeDefinition)null, new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(14912), ParameterKind2.Optional) }),
                new ReflectionFunctionDefinition(StringTable.v5O(63040), StringTable.v5O(63056), this.GetModuleType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(63158), StringTable.v5O(63180), this.GetModuleType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(63310), StringTable.v5O(63330), this.GetModuleType(), new IParameterDefinition[] { ParameterDefinition.Standard }),
                new ReflectionFunctionDefinition(StringTable.v5O(63420), StringTable.v5O(63444), this.GetModuleType(), new IParameterDefinition[] { ParameterDefinition.Standard })
            }.Union(this.CreateMissingMethods(this.GetStringType(),
                StringTable.v5O(40878), StringTable.v5O(696), StringTable.v5O(12526), StringTable.v5O(12082), StringTable.v5O(12426), StringTable.v5O(12108), StringTable.v5O(41062), StringTable.v5O(11890),
                StringTable.v5O(11834), StringTable.v5O(11938), StringTable.v5O(12020), StringTable.v5O(734), StringTable.v5O(11922), StringTable.v5O(11954), StringTable.v5O(676), StringTable.v5O(12478),
                StringTable.v5O(11874), StringTable.v5O(12348), StringTable.v5O(12366), StringTable.v5O(11858), StringTable.v5O(12452), StringTable.v5O(11906), StringTable.v5O(11738), StringTable.v5O(13898),
                StringTable.v5O(13922), StringTable.v5O(11774), StringTable.v5O(12498), StringTable.v5O(12056), StringTable.v5O(12400), StringTable.v5O(13978), StringTable.v5O(11794), StringTable.v5O(14002)));
        }

        /// <summary>
        /// Three explicit entries: two 676 overloads typed with the sequence type, and a
        /// float-typed entry under 63654. The first overload takes a Normal parameter keyed 2236;
        /// the second takes three, the last keyed 40716.
        /// </summary>
        private IEnumerable<ReflectionFunctionDefinition> GetSequenceMethods()
        {
            // Forty-one names. Every field key of the sequence type and of the module type is
            // among them. This is the only list with keys 12252, 12290, 12328, 13952 and 14038.
            return new ReflectionFunctionDefinition[]
            {
                new ReflectionFunctionDefinition(StringTable.v5O(676), StringTable.v5O(63538), this.GetSequenceType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(2236), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(676), StringTable.v5O(63600), this.GetSequenceType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(3494), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(24918), ParameterKind2.Normal), new ParameterDefinition(StringTable.v5O(40716), ParameterKind2.Normal) }),
                new ReflectionFunctionDefinition(StringTable.v5O(63654), StringTable.v5O(63664), this.GetFloatType(), new IParameterDefinition[] { ParameterDefinition.Standard })
            }.Union(this.CreateMissingMethods(this.GetSequenceType(),
                StringTable.v5O(41620), StringTable.v5O(41662), StringTable.v5O(41682), StringTable.v5O(41844), StringTable.v5O(12328), StringTable.v5O(40878), StringTable.v5O(12082), StringTable.v5O(40944),
                StringTable.v5O(41874), StringTable.v5O(12108), StringTable.v5O(41062), StringTable.v5O(11890), StringTable.v5O(41906), StringTable.v5O(11834), StringTable.v5O(11938), StringTable.v5O(12020),
                StringTable.v5O(11922), StringTable.v5O(11954), StringTable.v5O(676), StringTable.v5O(12252), StringTable.v5O(41928), StringTable.v5O(11874), StringTable.v5O(11858), StringTable.v5O(41146),
                StringTable.v5O(41956), StringTable.v5O(41974), StringTable.v5O(11906), StringTable.v5O(11738), StringTable.v5O(13952), StringTable.v5O(42028), StringTable.v5O(13898), StringTable.v5O(13922),
                StringTable.v5O(11774), StringTable.v5O(12056), StringTable.v5O(13978), StringTable.v5O(11794), StringTable.v5O(12290), StringTable.v5O(14038), StringTable.v5O(14002), StringTable.v5O(42056),
                StringTable.v5O(42096)));
        }

        /// <summary>
        /// One explicit entry, key 676 with an Optional 1580 parameter, typed with the object type.
        /// The object type's base is the bool type, so CreateMissingMethods checks each name
        /// against the bool type's Methods first and then further up. A name the bool type already
        /// has is not regenerated here.
        /// </summary>
        private IEnumerable<ReflectionFunctionDefinition> GetObjectMethods()
        {
            // The sixty-one names are GetBoolMethods' list without keys 12608 and 12906.
            return new ReflectionFunctionDefinition[]
            {
                new ReflectionFunctionDefinition(StringTable.v5O(676), StringTable.v5O(63796), this.GetObjectType(), new IParameterDefinition[] { ParameterDefinition.Standard, new ParameterDefinition(StringTable.v5O(1580), ParameterKind2.Optional) })
            }.Union(this.CreateMissingMethods(this.GetObjectType(),
                StringTable.v5O(13496), StringTable.v5O(12554), StringTable.v5O(12794), StringTable.v5O(11974), StringTable.v5O(13692), StringTable.v5O(40878), StringTable.v5O(12082), StringTable.v5O(12108),
                StringTable.v5O(12704), StringTable.v5O(41062), StringTable.v5O(11890), StringTable.v5O(13582), StringTable.v5O(13670), StringTable.v5O(12658), StringTable.v5O(11834), StringTable.v5O(11938),
                StringTable.v5O(12020), StringTable.v5O(13866), StringTable.v5O(11922), StringTable.v5O(11954), StringTable.v5O(13604), StringTable.v5O(676), StringTable.v5O(13564), StringTable.v5O(13514),
                StringTable.v5O(11874), StringTable.v5O(12746), StringTable.v5O(11858), StringTable.v5O(12686), StringTable.v5O(12590), StringTable.v5O(11906), StringTable.v5O(13460), StringTable.v5O(11738),
                StringTable.v5O(12830), StringTable.v5O(13478), StringTable.v5O(12728), StringTable.v5O(12846), StringTable.v5O(13108), StringTable.v5O(13010), StringTable.v5O(13898), StringTable.v5O(13922),
                StringTable.v5O(11774), StringTable.v5O(12960), StringTable.v5O(13056), StringTable.v5O(12990), StringTable.v5O(12886), StringTable.v5O(13148), StringTable.v5O(13626), StringTable.v5O(13036),
                StringTable.v5O(13082), StringTable.v5O(12770), StringTable.v5O(12866), StringTable.v5O(12932), StringTable.v5O(13128), StringTable.v5O(12056), StringTable.v5O(13978), StringTable.v5O(11794),
                StringTable.v5O(12572), StringTable.v5O(14002), StringTable.v5O(12632), StringTable.v5O(13648), StringTable.v5O(12812)));
        }
    }
}
