namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The message that a settings file was loaded into the module (the setup UIs return to their
    /// first page on it): the file's name.
    /// </summary>
    public class RcfLoadedParam
    {
        public RcfLoadedParam(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }
    }
}
