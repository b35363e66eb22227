/*
 * Status view model for the proxy: a gauge colour that follows whether the port is open, and a
 * sending flag. DataSent sets the flag, and a timer clears it 1.5 seconds after the last call.
 */
using Caliburn.Micro;
using System.ComponentModel.Composition;
using System.Threading;
using System.Windows.Media;

namespace Melmevo.LabSat.Plugins.SerialProxy.ViewModels
{
    [Export]
    [HasInterdependentProperties]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class SerialProxyPluginViewModel : PropertyChangedBase
    {
        private Timer timer;
        private bool isOpen;
        private bool isSendingData;
        private bool isError;

        public SerialProxyPluginViewModel()
        {
            // The single-argument Timer starts with no due time, so it fires only after DataSent
            // arms it.
            timer = new Timer(o =>
            {
                // DataSent sets a 1500 ms period, so the callback stops the timer here; without
                // this it would keep firing every 1.5 seconds.
                timer.Change(Timeout.Infinite, Timeout.Infinite);
                IsSendingData = false;
            });

            IsOpen = false;
        }

        public SerialProxyPlugin Plugin { get; set; }

        public bool IsOpen
        {
            get {return isOpen;}
            set
            {
                isOpen = value;
                NotifyOfPropertyChange(() => IsOpen);
            }
        }

        /// <summary>
        /// The attribute makes a change to IsOpen also raise a change for GaugeColour, so the gauge
        /// turns red or green.
        /// </summary>
        [NotifyOnChangeOf("IsOpen")]
        public System.Windows.Media.Color GaugeColour
        {
            get
            {
                if (!IsOpen)
                {
                    return Colors.Red;
                }
                else
                {
                    return Colors.Green;
                }
            }
        }

        public bool IsSendingData
        {
            get { return isSendingData; }
            set
            {
                isSendingData = value;
                NotifyOfPropertyChange(() => IsSendingData);
            }
        }

        public bool IsError
        {
            get
            {
                return isError;
            }
            set
            {
                isError = value;
                NotifyOfPropertyChange(() => IsError);
            }
        }

        public void DataSent()
        {
            // Each call pushes the deadline 1500 ms later. The flag stays true while sends come
            // less than 1.5 s apart and clears 1.5 s after the last one.
            this.timer.Change(1500, 1500);
            IsSendingData = true;
        }
    }
}
