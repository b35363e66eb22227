/*
 * Pairs a session title with a Point in a mutable value type that has public fields.
 */
using System.Diagnostics.CodeAnalysis;
using Melmevo.Core;
using Melmevo.Maths;
using Melmevo.VBOXTestSuite.LateralAquaplaneTest;
using Melmevo.VBOXTestSuite.PluginBase;
using System.Runtime.CompilerServices;

namespace Melmevo.VBOXTestSuite.LateralAquaplaneTest
{
    public struct SessionPoint
    {
        /// <summary>
        /// Null in a default instance of the struct.
        /// </summary>
        public string SessionTitle;
        public Point Point;
    }
}
