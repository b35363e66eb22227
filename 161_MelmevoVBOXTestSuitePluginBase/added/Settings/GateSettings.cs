using System.ComponentModel;
using System.Runtime.Serialization;

namespace Melmevo.VBOXTestSuite.PluginBase.Settings
{
    /// <summary>
    /// A gate that the user captured for a test: a line across the track, saved with the
    /// plug-in's settings under the key of its GateInfo.
    /// </summary>
    [DataContract]
    public partial class GateSettings : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
