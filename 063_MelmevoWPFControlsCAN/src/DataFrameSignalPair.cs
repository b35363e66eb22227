using Melmevo.DataSource.Can;
using Melmevo.Utilities;
namespace Melmevo.WPF.Controls.CAN
{
    /// <summary>
    /// Represents a CAN frame, signal pair
    /// </summary>
    /// <seealso cref="BasePropertyChanged" />
    public class DataFrameSignalPair : BasePropertyChanged
    {
        /// <summary>
        /// The backing fields are written only through the properties, so every change raises
        /// PropertyChanged.
        /// </summary>
        private IDataFrame frame;
        private IDataSignal signal;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataFrameSignalPair"/> class.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="signal">The signal.</param>
        public DataFrameSignalPair(IDataFrame frame, IDataSignal signal)
        {
            // Assigning through the properties here raises PropertyChanged during construction,
            // before any listener can be attached.
            Frame = frame;
            Signal = signal;
        }

        /// <summary>
        /// Gets or sets the frame.
        /// </summary>
        /// <value>
        /// The frame.
        /// </value>
        public IDataFrame Frame
        {
            get => frame;
            set
            {
                // There is no equality check, so assigning the same frame still raises a
                // notification.
                frame = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the signal.
        /// </summary>
        /// <value>
        /// The signal.
        /// </value>
        public IDataSignal Signal
        {
            get => signal;
            set
            {
                signal = value;
                OnPropertyChanged();
            }
        }
    } // End of class.
} // End of namespace.
