/*
 * Backs a dialog that asks for a remote server address and port, starting from the last values
 * saved in the application settings. OK is enabled only with a non-empty address and a non-zero
 * port. It writes the values back to the settings when they differ, then passes true to the dialog
 * service's CloseDialog; Cancel passes false.
 */
using Melmevo.Core;
using Melmevo.Core.Win;
using System.ComponentModel;
using Melmevo.WPF.Utilities;
using Melmevo.Utilities;

namespace VBOXTestSuite.Dialogs
{
    [DialogView(typeof(ServerAndPortInputBox))]
    public class ServerAndPortInputBoxViewModel : INotifyPropertyChanged
    {
        #region Private Data
        private string ipAddress;
        private int portnumber;

        private Melmevo.Core.MelmevoCommand cancelCommand;
        private Melmevo.Core.MelmevoCommand okCommand;
        #endregion

        #region Constructors
        public ServerAndPortInputBoxViewModel()
        {
            //Load the previously used URL from the settings
            ipAddress = Properties.Settings.Default.LastRemoteServerUrlUsed;
            //Load the previously used port number from the settings
            portnumber = Properties.Settings.Default.LastRemoteServerPortNumberUsed;

            // A stored port of 0 is treated as unset and replaced by 27015, so a first run shows
            // that port instead of 0.
            if (portnumber == 0)
                portnumber = 27015;
        }
        #endregion

        #region Properties for Databinding
        public string IPAddress
        {
            get => ipAddress;
            set 
            {
                // Raising the event only on a real change keeps PropertyChanged quiet when the
                // binding writes back the same text.
                if(ipAddress != value)
                {
                    ipAddress = value;
                    PropertyChanged.Raise(this, nameof(IPAddress));
                }
            }
        }

        public int PortNumber
        {
            get => portnumber;
            set 
            {
                if(portnumber != value)
                {
                    portnumber = value;
                    PropertyChanged.Raise(this, nameof(PortNumber));
                }
            }
        }
        #endregion

        #region Command Properties
        public Melmevo.Core.MelmevoCommand CancelCommand
        {
            get
            {
                if (this.cancelCommand == null)
                {
                    this.cancelCommand = new Melmevo.Core.Win.MelmevoCommand(this.Cancel, this.CanCancel);
                }

                return this.cancelCommand;
            }
        }

        private bool CanCancel(object parameter)
        {
            return true;
        }

        private void Cancel(object parameter)
        {
            DialogService.MyInstance.CloseDialog(this, false);
        }

        public Melmevo.Core.MelmevoCommand OKCommand
        {
            get
            {
                if (this.okCommand == null)
                {
                    this.okCommand = new Melmevo.Core.Win.MelmevoCommand(this.OK, this.CanOK);
                }

                return this.okCommand;
            }
        }

        private bool CanOK(object parameter)
        {
            // Both values are read through the properties, so an empty address or a port of 0
            // disables OK; other port values are not range-checked here.
            return !string.IsNullOrEmpty(IPAddress) && PortNumber != 0;
        }

        private void OK(object parameter)
        {
            //Save the IP Address and port number to the settings (if the different from the previously used IP address and port number)
            if (Properties.Settings.Default.LastRemoteServerUrlUsed != ipAddress || Properties.Settings.Default.LastRemoteServerPortNumberUsed != portnumber)
            {
                Properties.Settings.Default.LastRemoteServerUrlUsed = ipAddress;
                Properties.Settings.Default.LastRemoteServerPortNumberUsed = portnumber;

                // Save persists the changed settings so the next dialog opens with them; it is
                // skipped when neither value changed.
                Properties.Settings.Default.Save();
            }

            // The dialog closes whether or not the settings were written.
            DialogService.MyInstance.CloseDialog(this, true);
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
