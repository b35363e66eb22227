using System.ComponentModel;
using System.Runtime.Serialization;

namespace Melmevo.VBOXTestSuite.PluginBase.Settings
{
    /// <summary>
    /// A pass/fail rule of a test on a channel's value.
    /// </summary>
    [DataContract]
    public partial class PassCondition : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
