using RealMethodImplOptions = System.Runtime.CompilerServices.MethodImplOptions;

namespace Melmevo.Gnss.SatGen.Net48
{
    /// <summary>
    /// The method options the files name. net48's MethodImplOptions has no AggressiveOptimization; the
    /// project file maps the name MethodImplOptions to this class, which gives that option as no flag
    /// (the runtime's default optimisation) and the others as they are.
    /// </summary>
    internal static class MethodImplOptions
    {
        internal const RealMethodImplOptions AggressiveOptimization = 0;

        internal const RealMethodImplOptions AggressiveInlining = RealMethodImplOptions.AggressiveInlining;

        internal const RealMethodImplOptions Synchronized = RealMethodImplOptions.Synchronized;
    }
}
