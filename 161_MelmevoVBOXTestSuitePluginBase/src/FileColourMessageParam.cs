/*
 * Pairs a file name with a WPF colour in one value type.
 */
using System.Windows.Media;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public struct FileColourMessageParam
    {
        /// <summary>
        /// Because this is a struct with settable properties, setting a property on a copy leaves
        /// the original unchanged.
        /// </summary>
        public string FileName { get; set; }
        public Color FileColour { get; set; }
        
        public FileColourMessageParam(string fileName, Color fileColour)
        {
            FileName = fileName;
            FileColour = fileColour;
        }
    }
}
