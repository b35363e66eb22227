namespace Melmevo.VBOXTestSuite.PluginBase.Map
{
    public partial class OutlineFile
    {
        /// <summary>
        /// The name the outline is known by on the map: its caption (the name of the file it was read from).
        /// </summary>
        public string Name => this.Caption;
    }
}
