/*
 * Holds one outgoing CAN entry for data binding: its identifiers, up to two data signals and a
 * visibility value. Each setter stores a value and raises its change notice only when the new
 * value differs, so assigning the same value again leaves bound views untouched.
 */
using System.Windows;
using Melmevo.DataSource;
using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    public class OutgoingChannel: BasePropertyChanged
    {
        #region Home

        private OutgoingId id;
        public OutgoingId ID
        {
            get
            {
                return id;
            }
            set
            {
                if (id != value)
                {
                    id = value;
                    RaisePropertyChanged("ID");
                }
            }
        }

        private CanFullSignal dataZeroToThree;
        public CanFullSignal Data0_3
        {
            get
            {
                return dataZeroToThree;
            }
            set
            {
                if (dataZeroToThree != value)
                {
                    dataZeroToThree = value;
                    RaisePropertyChanged("Data0_3");
                }
            }
        }

        private CanFullSignal dataFourToSeven;
        public CanFullSignal Data4_7
        {
            get
            {
                return dataFourToSeven;
            }
            set
            {
                if (dataFourToSeven != value)
                {
                    dataFourToSeven = value;
                    RaisePropertyChanged("Data4_7");
                }
            }
        }

        /// <summary>
        /// Computed on each read from Data4_7 with no backing field of its own, so it is true
        /// exactly while a second signal is assigned.
        /// </summary>
        public bool IsMultipleData
        {
            get
            {
                return Data4_7 != null;
            }
        }

        /// <summary>
        /// Kept as a WPF Visibility rather than a bool so a view can bind an element's Visibility
        /// to it without a converter.
        /// </summary>
        private Visibility isUserPolled;
        public Visibility IsUserPolled
        {
            get
            {
                return isUserPolled;
            }
            set
            {
                if (isUserPolled != value)
                {
                    isUserPolled = value;
                    RaisePropertyChanged("IsUserPolled");
                }
            }
        }
        #endregion // Home
    }
}
