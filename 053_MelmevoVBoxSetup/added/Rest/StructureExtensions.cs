using Melmevo.Core;

namespace Melmevo.VBox.Setup
{
    internal static class StructureExtensions
    {
        /// <summary>The structure's bytes as the unit's memory holds it.</summary>
        internal static byte[] StructureToByteArray<T>(this T structure) where T : struct => StructureFunctions.StructureToByteArray(structure);
    }
}
