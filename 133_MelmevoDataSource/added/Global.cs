using System.Collections.ObjectModel;

namespace Melmevo.DataSource
{
    /// <summary>
    /// Settings shared by the whole program: the track's splits and the width of their gates.
    /// </summary>
    public class Global
    {
        private Global()
        {
        }

        public static Global Instance { get; } = new Global();

        public ObservableCollection<SplitPoint> Splits { get; set; } = new ObservableCollection<SplitPoint>();

        public DistanceMetres GateWidthMetres { get; set; }
    }
}
