using System.ComponentModel;
using Melmevo.Utilities;
using Melmevo.WPF.Utilities;

namespace VBOXTestSuite.Dialogs.ChannelManager
{
    /// <summary>
    /// The channel manager's window (the new CAN mapper the host opens with Shift+Q): it starts on
    /// the main screen, and its pages (the CAN data mapper's views) pass one to the next with a
    /// transition.
    /// </summary>
    [DialogView(typeof(ChannelManagerMainWindow))]
    public class NewCanMapperViewModel : INotifyPropertyChanged
    {
        private ChannelManagerScreenMode screenMode = ChannelManagerScreenMode.Main;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The screen the channel manager shows.</summary>
        public ChannelManagerScreenMode ScreenMode
        {
            get => this.screenMode;
            set
            {
                if (this.screenMode != value)
                {
                    this.screenMode = value;
                    this.PropertyChanged.Raise(this, nameof(this.ScreenMode));
                }
            }
        }
    }
}
