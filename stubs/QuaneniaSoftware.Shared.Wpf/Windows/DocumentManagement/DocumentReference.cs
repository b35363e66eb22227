// Stand-in for the QuaneniaSoftware.Shared.Wpf library (QuaneniaSoftware.Windows.DocumentManagement): a
// recent-documents entry.
using System;

namespace QuaneniaSoftware.Windows.DocumentManagement
{
    public class DocumentReference : IDocumentReference
    {
        public DocumentReference()
        {
        }

        public DocumentReference(Uri location)
        {
            Location = location;
            Name = System.IO.Path.GetFileName(location.IsAbsoluteUri ? location.LocalPath : location.OriginalString);
        }

        public Uri Location { get; set; }

        public string Name { get; set; }

        public DateTime LastOpenedDateTime { get; set; }
    }
}
