/*
 * Status state for the serial proxy panel. It shows whether the port is open, as a green or red
 * gauge, and whether data was sent recently. A one-shot timer clears the sending flag 1.5 seconds
 * after the last send.
 */
namespace Melmevo.LabSat.Plugins.SerialProxy.ViewModels
{
    using System.ComponentModel.Composition;
    using System.Threading;
    using System.Windows.Media;
    using Caliburn.Micro;

    /// <summary>
    /// NonShared gives each importer its own instance.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [HasInterdependentProperties]
    [Export]
    public class SerialProxyPluginViewModel : PropertyChangedBase
    {
        private Timer timer;
        private bool isOpen;
        private bool isSendingData;
        private bool isError;

        public SerialProxyPluginViewModel()
        {
            // The timer starts stopped. When it fires on a pool thread, it disables itself and
            // clears the sending flag.
            this.timer = new Timer(o =>
            {
                this.timer.Change(Timeout.Infinite, Timeout.Infinite);
                this.IsSendingData = false;
            });

            this.IsOpen = false;
        }

        public SerialProxyPlugin Plugin { get; set; }

        public bool IsOpen
        {
            get { return this.isOpen; }
            set
            {
                this.isOpen = value;
                this.NotifyOfPropertyChange(() => this.IsOpen);
            }
        }

        /// <summary>
        /// Re-raised whenever IsOpen changes: green when open, red otherwise.
        /// </summary>
        [NotifyOnChangeOf("IsOpen")]
        public Color GaugeColour
        {
            get { return this.IsOpen ? Colors.Green : Colors.Red; }
        }

        public bool IsSendingData
        {
            get { return this.isSendingData; }
            set
            {
                this.isSendingData = value;
                this.NotifyOfPropertyChange(() => this.IsSendingData);
            }
        }

        public bool IsError
        {
            get { return this.isError; }
            set
            {
                this.isError = value;
                this.NotifyOfPropertyChange(() => this.IsError);
            }
        }

        public void DataSent()
        {
            // Each send pushes the timer back to 1500 ms. With steady traffic the flag stays on,
            // and it turns off 1.5 s after the last send.
            this.timer.Change(1500, 1500);
            this.IsSendingData = true;
        }
    }
}
