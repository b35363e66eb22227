using System;
using System.IO;
using System.Xml.Linq;

namespace Melmevo.Utilities
{
    /// <summary>
    /// A log provider that keeps each exception the log is given as an XML file (type, message,
    /// stack trace and inner exceptions) in a folder, from where it can be sent in later.
    /// </summary>
    public class ExceptionSerialization
    {
        /// <summary>
        /// Seconds after start-up at which the program sends in the kept reports (set by 148's App; the
        /// sending service is the maker's and is not in the tree, so the reports stay in their folder).
        /// </summary>
        public int AutoUploadAfterSeconds { get; set; }

        public void Serialize(Exception exception, string folder)
        {
            Directory.CreateDirectory(folder);
            ToXml(exception).Save(Path.Combine(folder, $"Exception {DateTime.Now:yyyyMMdd HHmmss fff} {Guid.NewGuid():N}.xml"));
        }

        private static XElement ToXml(Exception exception)
        {
            return new XElement("Exception",
                new XAttribute("Type", exception.GetType().FullName),
                new XElement("Message", exception.Message),
                new XElement("StackTrace", exception.StackTrace ?? string.Empty),
                exception.InnerException == null ? null : ToXml(exception.InnerException));
        }
    }
}
