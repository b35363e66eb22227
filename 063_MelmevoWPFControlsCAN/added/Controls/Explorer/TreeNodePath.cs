using System.Collections.Generic;

namespace Melmevo.WPF.Controls.CAN.Controls.Explorer
{
    /// <summary>
    /// The names from a file node down to a target node, as found by a tree search.
    /// </summary>
    public class TreeNodePath
    {
        public List<string> Path { get; set; } = new List<string>();

        /// <summary>Gets or sets whether the target was found.</summary>
        public bool Found { get; set; }

        /// <summary>Gets or sets whether the path reached the file node and is complete.</summary>
        public bool Done { get; set; }
    }
}
