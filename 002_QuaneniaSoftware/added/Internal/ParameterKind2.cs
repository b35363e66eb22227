// The kind of a reflected parameter. The walker and the built-in table name the kinds in two ways; names of one kind share a value, so IsTuple/IsDictionary/IsOptional read what either side set.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Internal
{
    internal enum ParameterKind2
    {
        /// <summary>A kind text that the package cache does not know.</summary>
        None = 0,
        Normal = 1,
        Positional = Normal,
        Required = Normal,
        Optional = 2,
        /// <summary>A <c>*args</c> parameter.</summary>
        Tuple = 3,
        List = Tuple,
        ArgumentList = Tuple,
        /// <summary>A <c>**kwargs</c> parameter.</summary>
        Dictionary = 4,
        KeywordDict = Dictionary,
        KeywordArgumentList = Dictionary,
        /// <summary>A bare <c>*</c> or <c>/</c> between parameters.</summary>
        Separator = 5,
    }
}
