using System.ComponentModel;
using System.Runtime.Serialization;

namespace Melmevo.VBOXTestSuite.PluginBase.Settings
{
    /// <summary>
    /// A map area that the user marked for a test, saved with the plug-in's settings under the
    /// key of its AreaCategoryInfo.
    /// </summary>
    [DataContract]
    public partial class AreaSettings : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
