using Melmevo.WPF.Controls.CAN.Controls.Explorer;

namespace Melmevo.WPF.Controls.CAN.Extensions
{
    public static class TreeNodePathExtensions
    {
        /// <summary>
        /// The names from the file node down to the end node, without a root name in front.
        /// </summary>
        public static string[] GetPathArrayTo(this TreeNodeModel startingPointTreeNodeModel, TreeNodeModel endPointTreeNodeModel) =>
            startingPointTreeNodeModel.GetPathArrayTo(endPointTreeNodeModel, null);
    }
}
