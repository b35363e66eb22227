// Stand-in for the QuaneniaSoftware.Shared.Wpf library (QuaneniaSoftware.Windows.DocumentManagement): one
// entry of a recent-documents list.
using System;

namespace QuaneniaSoftware.Windows.DocumentManagement
{
    public interface IDocumentReference
    {
        Uri Location { get; set; }

        string Name { get; set; }

        DateTime LastOpenedDateTime { get; set; }
    }
}
