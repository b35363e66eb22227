// Stand-in for PresentationFramework's ListCollectionView (see the project file).
using System.Collections;

namespace System.Windows.Data
{
    public class ListCollectionView
    {
        public ListCollectionView(IList list) => SourceCollection = list;

        public IEnumerable SourceCollection { get; }
    }
}
