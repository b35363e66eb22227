/*
 * Keeps split position records in an observable collection, so listeners receive change events
 * when items are added or removed.
 */
using System.Collections.ObjectModel;


namespace Melmevo.DataTypes
{
    public class Splits : ObservableCollection<splitPositionInformation>
    {
        public Splits()
            : base()
        {
        }

    }
}
