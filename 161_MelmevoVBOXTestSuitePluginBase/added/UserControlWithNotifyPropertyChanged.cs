using System.ComponentModel;
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// A view that tells of its property changes and holds the session data its parts show (the
    /// brake test's session data view binds its boxes' holder to the SessionData of this ancestor).
    /// </summary>
    public class UserControlWithNotifyPropertyChanged : UserControl, INotifyPropertyChanged
    {
        private object sessionData;

        public event PropertyChangedEventHandler PropertyChanged;

        public object SessionData
        {
            get => sessionData;
            set
            {
                if (sessionData != value)
                {
                    sessionData = value;
                    OnPropertyChanged(nameof(SessionData));
                }
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
