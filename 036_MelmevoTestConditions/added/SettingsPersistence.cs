using System.ComponentModel;

namespace Melmevo.TestConditions
{
    /// <summary>
    /// These settings hold their values in memory only, for the life of the program: there is no stored
    /// copy to save to or to upgrade from. Their setters raise no change notice.
    /// </summary>
    public partial class CentrelineDeviationSettings
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public bool CallUpgrade => false;

        public void Save()
        {
        }
    }

    /// <inheritdoc cref="CentrelineDeviationSettings"/>
    public partial class CorrectedDistanceSettings
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public bool CallUpgrade => false;

        public void Save()
        {
        }
    }
}
