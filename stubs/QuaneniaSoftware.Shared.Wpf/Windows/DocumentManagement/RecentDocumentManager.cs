// Stand-in for the QuaneniaSoftware.Shared.Wpf library (QuaneniaSoftware.Windows.DocumentManagement): the list of
// recently opened documents, newest first, kept to a maximum count and stored as XAML text.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Markup;

namespace QuaneniaSoftware.Windows.DocumentManagement
{
    public class RecentDocumentManager
    {
        public ObservableCollection<IDocumentReference> Documents { get; } = new ObservableCollection<IDocumentReference>();

        public int MaxDocumentCount { get; set; } = 100;

        public int MaxFilteredDocumentCount { get; set; } = 10;

        /// <summary>
        /// The newest documents, at most <see cref="MaxFilteredDocumentCount"/>.
        /// </summary>
        public IDocumentReference[] FilteredDocuments => Documents.Take(MaxFilteredDocumentCount).ToArray();

        public void NotifyDocumentOpened(Uri location)
        {
            IDocumentReference document = Documents.FirstOrDefault(d => d.Location == location) ?? new DocumentReference(location);
            Documents.Remove(document);
            document.LastOpenedDateTime = DateTime.Now;
            Documents.Insert(0, document);
            while (Documents.Count > MaxDocumentCount)
            {
                Documents.RemoveAt(Documents.Count - 1);
            }
        }

        /// <summary>
        /// The list as XAML text; <see cref="Deserialize"/> reads it back.
        /// </summary>
        public string Serialize() => XamlWriter.Save(new ArrayList(Documents.ToArray()));

        /// <summary>
        /// Replaces the list with the one in the XAML text; throws <see cref="XamlParseException"/> when the text
        /// is not such a list.
        /// </summary>
        public void Deserialize(string data)
        {
            if (!(XamlReader.Parse(data) is IEnumerable documents))
            {
                throw new XamlParseException("The text holds no document list.");
            }

            IDocumentReference[] read = documents.OfType<IDocumentReference>().Take(MaxDocumentCount).ToArray();
            Documents.Clear();
            foreach (IDocumentReference document in read)
            {
                Documents.Add(document);
            }
        }
    }
}
