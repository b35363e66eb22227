using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Melmevo.DataSource;
using Melmevo.DataSource.Can;
// ReSharper disable EventExceptionNotDocumented

namespace Melmevo.WPF.Controls.CAN.Signal
{
    /// <summary>
    /// Provides and edits data regarding adjustment to a CAN signal's byte field.
    /// </summary>
    public partial class DataFieldRegion
    {
        /// <summary>
        /// The start bit property
        /// </summary>
        public static readonly DependencyProperty StartBitProperty = DependencyProperty.Register("StartBit", typeof(int), typeof(DataFieldRegion), new PropertyMetadata(0, StartBitChanged));

        /// <summary>
        /// The length property
        /// </summary>
        public static readonly DependencyProperty LengthProperty = DependencyProperty.Register("Length", typeof(int), typeof(DataFieldRegion), new PropertyMetadata(LengthChanged));

        /// <summary>
        /// The data length code property
        /// </summary>
        public static readonly DependencyProperty DataLengthCodeProperty = DependencyProperty.Register("DataLengthCode", typeof(byte), typeof(DataFieldRegion), new PropertyMetadata((byte)8, DataLengthCodeChanged));

        /// <summary>
        /// The read only property
        /// </summary>
        public static readonly DependencyProperty IsLengthReadOnlyProperty = DependencyProperty.Register("IsLengthReadOnly", typeof(bool), typeof(DataFieldRegion));

        /// <summary>
        /// The byte order property
        /// </summary>
        public static readonly DependencyProperty AllowedByteOrdersProperty = DependencyProperty.Register("AllowedByteOrders", typeof(ObservableCollection<ByteOrder>), typeof(DataFieldRegion), new PropertyMetadata(new ObservableCollection<ByteOrder>(Enum.GetValues(typeof(ByteOrder)).Cast<ByteOrder>().ToList())));

        /// <summary>
        /// The selected byte order property
        /// </summary>
        public static readonly DependencyProperty SelectedByteOrderProperty = DependencyProperty.Register("SelectedByteOrder", typeof(ByteOrder), typeof(DataFieldRegion), new PropertyMetadata(SelectedByteOrderChanged));

        /// <summary>
        /// A single validator instance serves every bit-layout calculation for this control.
        /// </summary>
        private readonly DataFieldValidator dataFieldValidator;

        private int maximumStartBit;

        private int minimumStartBit;

        private int maximumLength;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataFieldRegion"/> class.
        /// </summary>
        public DataFieldRegion()
        {
            dataFieldValidator = new DataFieldValidator();
            // Each control gets its own allowed byte order collection instead of the shared default.
            SetCurrentValue(AllowedByteOrdersProperty, new ObservableCollection<ByteOrder>(Enum.GetValues(typeof(ByteOrder)).Cast<ByteOrder>().ToList()));
            // The default data length code is 8 bytes, so the initial maximum length is 8 * 8 = 64
            // bits. This runs before InitializeComponent so that XAML bindings see the value.
            maximumLength = DataLengthCode * 8;
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the start bit.
        /// </summary>
        /// <value>
        /// The start bit.
        /// </value>
        public int StartBit
        {
            get => (int)GetValue(StartBitProperty);
            set => SetValue(StartBitProperty, value);
        }

        /// <summary>
        /// Start bit has changed.
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void StartBitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Start bit correction applies only to Motorola. Intel start bits are accepted as they
            // are set.
            if (!(d is DataFieldRegion dataFieldRegion) || dataFieldRegion.SelectedByteOrder == ByteOrder.Intel)
            {
                return;
            }

            int newStartBit = (int)e.NewValue;

            // A start bit that is already valid for the current length and frame size is kept
            // unchanged.
            if (dataFieldRegion.dataFieldValidator.IsStateValid(dataFieldRegion.DataLengthCode, dataFieldRegion.Length, dataFieldRegion.SelectedByteOrder, newStartBit))
            {
                return;
            }

            int oldStartBit = (int)e.OldValue;
            // Setting StartBit here re-enters this callback with the corrected value. That nested
            // call returns once the validator accepts the new value.
            dataFieldRegion.StartBit = dataFieldRegion.dataFieldValidator.MotorolaSkipInvalidBlock(oldStartBit, newStartBit, dataFieldRegion.Length);
        }

        /// <summary>
        /// Gets or sets the length.
        /// </summary>
        /// <value>
        /// The length.
        /// </value>
        public int Length
        {
            get => (int)GetValue(LengthProperty);
            set => SetValue(LengthProperty, value);
        }

        /// <summary>
        /// Length has changed.
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void LengthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The incoming length and the current start bit are fitted together, so shrinking the
            // frame room can move the start bit as well as clamp the length.
            if (!(d is DataFieldRegion dataFieldRegion))
            {
                return;
            }

            (int newSignalLength, int signalStartbit) = dataFieldRegion.dataFieldValidator.MakeSignalFit(
                dataFieldRegion.DataLengthCode,
                (int)e.NewValue,
                dataFieldRegion.SelectedByteOrder,
                dataFieldRegion.StartBit);

            if (newSignalLength != dataFieldRegion.Length)
            {
                // Setting Length re-enters this callback. The guard avoids the write when the
                // fitted length already matches.
                dataFieldRegion.Length = newSignalLength;
            }

            if (signalStartbit != dataFieldRegion.StartBit)
            {
                dataFieldRegion.StartBit = signalStartbit;
            }

            // The bounds are refreshed last, after Length and StartBit have settled.
            dataFieldRegion.UpdateStartBitBounds(dataFieldRegion.SelectedByteOrder, dataFieldRegion.DataLengthCode, newSignalLength);
        }

        /// <summary>
        /// Gets or sets the data length code.
        /// </summary>
        /// <value>
        /// The data length code.
        /// </value>
        public byte DataLengthCode
        {
            get => (byte)GetValue(DataLengthCodeProperty);
            set => SetValue(DataLengthCodeProperty, value);
        }

        /// <summary>
        /// Data length code is changed.
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        private static void DataLengthCodeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is DataFieldRegion dataFieldRegion))
            {
                return;
            }

            byte newDataLengthCode = (byte)e.NewValue;
            // The maximum length is bytes times 8; for example, a data length code of 4 gives 32
            // bits.
            dataFieldRegion.MaximumLength = newDataLengthCode * 8;

            (int newSignalLength, int signalStartbit) = dataFieldRegion.dataFieldValidator.MakeSignalFit(
                newDataLengthCode,
                dataFieldRegion.Length,
                dataFieldRegion.SelectedByteOrder,
                dataFieldRegion.StartBit);

            // Here the bounds are updated before Length and StartBit are written back.
            // UpdateStartBitBounds reads the current Length property rather than newSignalLength.
            dataFieldRegion.UpdateStartBitBounds(dataFieldRegion.SelectedByteOrder, dataFieldRegion.DataLengthCode, newSignalLength);

            if (newSignalLength != dataFieldRegion.Length)
            {
                dataFieldRegion.Length = newSignalLength;
            }

            if (signalStartbit != dataFieldRegion.StartBit)
            {
                dataFieldRegion.StartBit = signalStartbit;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether length is read only.
        /// </summary>
        /// <value>
        /// <c>true</c> if length is read only; otherwise, <c>false</c>.
        /// </value>
        public bool IsLengthReadOnly
        {
            get => (bool)GetValue(IsLengthReadOnlyProperty);
            set => SetValue(IsLengthReadOnlyProperty, value);
        }

        /// <summary>
        /// Gets or sets the byte order.
        /// </summary>
        /// <value>
        /// The byte order.
        /// </value>
        public ObservableCollection<ByteOrder> AllowedByteOrders
        {
            get => (ObservableCollection<ByteOrder>)GetValue(AllowedByteOrdersProperty);
            set => SetValue(AllowedByteOrdersProperty, value);
        }

        /// <summary>
        /// Gets or sets the byte order.
        /// </summary>
        /// <value>
        /// The byte order.
        /// </value>
        public ByteOrder SelectedByteOrder
        {
            get => (ByteOrder)GetValue(SelectedByteOrderProperty);
            set => SetValue(SelectedByteOrderProperty, value);
        }

        /// <summary>
        /// Selected byte order has changed.
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void SelectedByteOrderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The signal is refitted against the new byte order, because the valid start bit range
            // differs between Intel and Motorola.
            if (!(d is DataFieldRegion dataFieldRegion) || !(e.NewValue is ByteOrder newByteOrder))
            {
                return;
            }

            (int newSignalLength, int signalStartbit) = dataFieldRegion.dataFieldValidator.MakeSignalFit(
                dataFieldRegion.DataLengthCode, 
                dataFieldRegion.Length, 
                newByteOrder, 
                dataFieldRegion.StartBit);

            // SelectedByteOrder already holds the new value when this callback runs, so it matches
            // newByteOrder.
            dataFieldRegion.UpdateStartBitBounds(dataFieldRegion.SelectedByteOrder, dataFieldRegion.DataLengthCode, newSignalLength);

            if (newSignalLength != dataFieldRegion.Length)
            {
                dataFieldRegion.Length = newSignalLength;
            }

            if (signalStartbit != dataFieldRegion.StartBit)
            {
                dataFieldRegion.StartBit = signalStartbit;
            }
        }

        /// <summary>
        /// Gets or sets the minimum start bit.
        /// </summary>
        /// <value>
        /// The minimum start bit.
        /// </value>
        public int MinimumStartBit
        {
            get => minimumStartBit;
            set
            {
                // These are plain CLR properties that notify through OnPropertyChanged, not
                // dependency properties, so the XAML bound to them relies on that notification.
                minimumStartBit = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the maximum start bit.
        /// </summary>
        /// <value>
        /// The maximum start bit.
        /// </value>
        public int MaximumStartBit
        {
            get => maximumStartBit;
            set
            {
                maximumStartBit = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This upper bound for the length editor is in bits and always equals DataLengthCode * 8.
        /// </summary>
        public int MaximumLength
        {
            get => maximumLength;
            set
            {
                maximumLength = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Updates the start bit bounds.
        /// </summary>
        /// <param name="byteOrder">The byte order.</param>
        /// <param name="dataLengthCode">The data length code.</param>
        /// <param name="signalLength">Length of the signal.</param>
        private void UpdateStartBitBounds(ByteOrder byteOrder, byte dataLengthCode, int signalLength)
        {
            // Intel start bits begin at 0. Motorola bounds depend on the length, because that
            // layout counts from the start bit in the other direction. Any other byte order leaves
            // the bounds unchanged.
            if (byteOrder == ByteOrder.Intel)
            {
                MinimumStartBit = 0;
                // The bounds are computed from the current DataLengthCode and Length properties,
                // not from the parameters passed in.
                MaximumStartBit = dataFieldValidator.IntelRightMostStartBit(DataLengthCode, Length);
            }
            else if (byteOrder == ByteOrder.Motorola)
            {
                MinimumStartBit = dataFieldValidator.MotorolaMinimumStartBit(Length);
                MaximumStartBit = dataFieldValidator.MotorolaMaximumStartBit(DataLengthCode, Length);
            }
        }

        /// <summary>
        /// Determines whether all logical children are valid.
        /// </summary>
        /// <returns><c>true</c> if all children are valid, <c>false</c> otherwise.</returns>
        protected override bool AreAllLogicalChildrenValid() => ByteOrderHost.IsValid &&
                                                                StartBitHost.IsValid &&
                                                                LengthHost.IsValid;
    } // End of class.
} // End of namespace.
