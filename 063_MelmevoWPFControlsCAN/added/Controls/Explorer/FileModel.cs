namespace Melmevo.WPF.Controls.CAN.Controls.Explorer
{
    /// <summary>
    /// A loaded DBC or reference file (or the user's own signals) in the explorer tree.
    /// </summary>
    public class FileModel : TreeNodeModel
    {
        public string Path { get; set; }

        /// <summary>Gets or sets whether the file holds vehicle database signals.</summary>
        public bool IsVehicle { get; set; }
    }
}
