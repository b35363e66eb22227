namespace Melmevo.VBOXTestSuite.PluginBase
{
    public abstract partial class PluginViewModelBase
    {
        /// <summary>
        /// Whether the map draws the sessions' regions (the runs) over their tracks; a plug-in
        /// whose runs cover the whole track (the TxPH test's load and dump cycles) turns it off.
        /// </summary>
        protected internal virtual bool RegionsShownOnMap => true;

        private string statusInfo;

        /// <summary>
        /// A status text of the plug-in (the TxPH test's moving average error once the sessions
        /// are scanned); null or empty for none.
        /// </summary>
        public string StatusInfo
        {
            get => statusInfo;
            set
            {
                if (statusInfo != value)
                {
                    statusInfo = value;
                    OnPropertyChanged(nameof(StatusInfo));
                }
            }
        }
    }
}
