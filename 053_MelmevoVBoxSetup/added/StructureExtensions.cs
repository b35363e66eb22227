using Melmevo.Core;

namespace Melmevo.VBox.Setup
{
    public static class StructureExtensions
    {
        /// <summary>The structure's bytes as the unit's memory holds it.</summary>
        public static byte[] StructureToByteArray<T>(this T structure) where T : struct => StructureFunctions.StructureToByteArray(structure);
    }
}
