namespace Melmevo.VBoxFileProcessor
{
    /// <summary>
    /// The class keeping name of file and the guid of the plugin which processed it. Used for describing extra files merged with VBO file in <see cref="FilePluginMetaDataBase"/> derived class.
    /// </summary>
    public class AdditionalFileInformation
    {
        /// <summary>
        /// Gets or sets the name of the file
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the ID of the plugin used to add the file
        /// </summary>
        public string SourcePluginID { get; set; }
    }
}
