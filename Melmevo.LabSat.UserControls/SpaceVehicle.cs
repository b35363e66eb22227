using System.ComponentModel;

namespace Melmevo.LabSat.UserControls
{
    /// <summary>One satellite as the GPS display shows it; entries are updated in place, so each change is notified.</summary>
    public class SpaceVehicle : INotifyPropertyChanged
    {
        private int elevation;
        private int azimuth;
        private int snr;
        private bool usedInSolution;

        public event PropertyChangedEventHandler PropertyChanged;

        public int Prn { get; set; }

        public int Elevation { get { return elevation; } set { elevation = value; OnPropertyChanged("Elevation"); } }

        public int Azimuth { get { return azimuth; } set { azimuth = value; OnPropertyChanged("Azimuth"); } }

        public int Snr { get { return snr; } set { snr = value; OnPropertyChanged("Snr"); } }

        public bool UsedInSolution { get { return usedInSolution; } set { usedInSolution = value; OnPropertyChanged("UsedInSolution"); } }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
