using Melmevo.Core;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The module's structures (its layout, the output definitions, single values) as the unit's
    /// memory holds them; the same helper as the set-up core's, which is internal to that assembly.
    /// </summary>
    internal static class StructureExtensions
    {
        /// <summary>The structure's bytes as the unit's memory holds it.</summary>
        internal static byte[] StructureToByteArray<T>(this T structure) where T : struct => StructureFunctions.StructureToByteArray(structure);
    }
}
