/*
 * Holds a file's name, full path, length and the path of its name-ordered predecessor.
 */
namespace Melmevo.LabSat.Implementation
{
    internal class FilePart
    {
        public string Filename { get; set; }
        public string Fullname { get; set; }
        public string PreviousFileName { get; set; }
        public long Size { get; set; }
    }
}
