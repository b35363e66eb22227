/*
 * Shows a CAN data field as a grid of bytes, marking the bits covered by an active signal and by a
 * reserved signal, and reports whether the two overlap. DataLengthCode is used as a byte count and
 * sizes ByteStates, with one DataFieldByte per byte, each subscribed so its IsValid changes reach
 * the control's validation. A change to the start bit, length or byte order of either signal turns
 * that signal into per-byte masks through UpdateSignalDisplayedValues and writes them into
 * ByteStates. ByteColumns drives the column and row labels, and ArrangeOverride picks a
 * whole-number bit width that fits the available width.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Melmevo.DataSource;

namespace Melmevo.WPF.Controls.CAN.BinaryVisualisations
{
    public partial class DataFieldVisualisation : ComponentControlBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Created on the first read of ByteStates, so code in this class uses the collection
        /// without a null check.
        /// </summary>
        private ObservableCollection<DataFieldByte> byteStates;
        /// <summary>
        /// Set by ArrangeOverride to a whole number that is never below 1.
        /// </summary>
        private double bitWidth;
        /// <summary>
        /// Matches the ByteColumns default of 8, because ByteColumnsChanged runs only when the
        /// value changes and never fills this list for the default.
        /// </summary>
        private List<int> topByteNumbers = new List<int>
        {
            0,
            1,
            2,
            3,
            4,
            5,
            6,
            7
        };
        /// <summary>
        /// A single row label, kept until DataLengthCode or ByteColumns changes and
        /// GenerateLeftByteLabelValues replaces it.
        /// </summary>
        private List<int> leftByteNumbers = new List<int> { 0 };
        /// <summary>
        /// ArrangeOverride counts the Left and Right values plus one for each byte column, so these
        /// defaults reserve 3 units per column.
        /// </summary>
        private Thickness byteVisualisationMargin = new Thickness(1, 2, 1, 2);

        public DataFieldVisualisation()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Used as a number of bytes; the default of 0 leaves ByteStates empty and makes
        /// ArrangeOverride skip its sizing.
        /// </summary>
        public static readonly DependencyProperty DataLengthCodeProperty =
            DependencyProperty.Register("DataLengthCode", typeof(int), typeof(DataFieldVisualisation),
                new PropertyMetadata(DataLengthCodeChanged));

        public int DataLengthCode
        {
            get => (int)GetValue(DataLengthCodeProperty);
            set => SetValue(DataLengthCodeProperty, value);
        }

        private static void DataLengthCodeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Equal values are skipped, so setting the same length rebuilds neither the masks nor
            // the labels.
            if (!(d is DataFieldVisualisation datafieldVisualisation) || (int)e.NewValue == (int)e.OldValue)
            {
                return;
            }

            int newValue = (int)e.NewValue;

            // Adds or removes one byte per pass until the count matches; both growing and
            // shrinking work at the end, so earlier bytes keep their objects and masks.
            while (datafieldVisualisation.ByteStates.Count != newValue)
            {
                if (datafieldVisualisation.ByteStates.Count < newValue)
                {
                    DataFieldByte newField = new DataFieldByte();
                    // Subscribed before the byte is added, so the new byte's validity changes are
                    // forwarded from the start.
                    newField.PropertyChanged += datafieldVisualisation.DatafieldByteOnPropertyChanged;
                    datafieldVisualisation.ByteStates.Add(newField);
                }
                else if (datafieldVisualisation.ByteStates.Count > newValue)
                {
                    datafieldVisualisation.ByteStates.Remove(datafieldVisualisation.ByteStates.Last());
                }
            }

            // New bytes start with zero masks, so both signals are recomputed; bits that fell
            // outside the old length now land in their bytes.
            datafieldVisualisation.UpdateActiveSignalDisplayedValues();
            datafieldVisualisation.UpdateReservedSignalDisplayedValues();

            // Row labels depend on the byte count, while column labels depend only on ByteColumns.
            datafieldVisualisation.GenerateLeftByteLabelValues(newValue, datafieldVisualisation.ByteColumns);
        }

        /// <summary>
        /// Forwards a byte's validity only when it differs from the control's IsValid; all other
        /// property changes of the byte are ignored.
        /// </summary>
        private void DatafieldByteOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!(sender is DataFieldByte dataFieldByte))
            {
                return;
            }

            if (!string.Equals(e.PropertyName, nameof(dataFieldByte.IsValid)))
            {
                return;
            }

            if (dataFieldByte.IsValid == IsValid)
            {
                return;
            }

            RaiseValidationValueChanged(dataFieldByte.IsValid);
        }

        private void UpdateActiveSignalDisplayedValues()
        {
            if (ByteStates == null)
            {
                return;
            }

            byte[] newSignalValues = UpdateSignalDisplayedValues(ActiveSignalStartBit, ActiveSignalLength,
                ActiveSignalByteOrder, ByteStates.Count());

            // Assigning each SignalValue makes that byte recheck its overlap with its reserved
            // mask.
            for (int i = 0; i < newSignalValues.Length && i < ByteStates.Count(); i++)
            {
                ByteStates[i].SignalValue = newSignalValues[i];
            }
        }

        /// <summary>
        /// Bit index counted upward from bit 0 of byte 0, with 8 bits per byte; changing it, the
        /// length or the byte order recomputes the active masks.
        /// </summary>
        public static readonly DependencyProperty ActiveSignalStartBitProperty =
            DependencyProperty.Register("ActiveSignalStartBit", typeof(int), typeof(DataFieldVisualisation),
                new PropertyMetadata(OnActiveSignalStartBitChanged));

        public int ActiveSignalStartBit
        {
            get => (int)GetValue(ActiveSignalStartBitProperty);
            set => SetValue(ActiveSignalStartBitProperty, value);
        }

        private static void OnActiveSignalStartBitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is DataFieldVisualisation dataFieldVisualisation) || !(e.NewValue is int))
            {
                return;
            }

            dataFieldVisualisation.UpdateActiveSignalDisplayedValues();
        }

        public static readonly DependencyProperty ActiveSignalLengthProperty =
            DependencyProperty.Register("ActiveSignalLength", typeof(int), typeof(DataFieldVisualisation),
                new PropertyMetadata(OnActiveSignalLengthBitChanged));

        public int ActiveSignalLength
        {
            get => (int)GetValue(ActiveSignalLengthProperty);
            set => SetValue(ActiveSignalLengthProperty, value);
        }

        private static void OnActiveSignalLengthBitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is DataFieldVisualisation dataFieldVisualisation) || !(e.NewValue is int))
            {
                return;
            }

            dataFieldVisualisation.UpdateActiveSignalDisplayedValues();
        }

        public static readonly DependencyProperty ActiveSignalByteOrderProperty =
            DependencyProperty.Register("ActiveSignalByteOrder", typeof(ByteOrder), typeof(DataFieldVisualisation),
                new PropertyMetadata(OnActiveSignalByteOrderChanged));

        public ByteOrder ActiveSignalByteOrder
        {
            get => (ByteOrder)GetValue(ActiveSignalByteOrderProperty);
            set => SetValue(ActiveSignalByteOrderProperty, value);
        }

        private static void OnActiveSignalByteOrderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is DataFieldVisualisation dataFieldVisualisation) || !(e.NewValue is ByteOrder))
            {
                return;
            }

            dataFieldVisualisation.UpdateActiveSignalDisplayedValues();
        }

        /// <summary>
        /// Same steps as UpdateActiveSignalDisplayedValues, but writes ReservedValue, so
        /// DataFieldByte compares the two masks byte by byte.
        /// </summary>
        private void UpdateReservedSignalDisplayedValues()
        {
            if (ByteStates == null)
            {
                return;
            }

            byte[] newSignalValues = UpdateSignalDisplayedValues(ReservedSignalStartBit, ReservedSignalLength,
                ReservedSignalByteOrder, ByteStates.Count());

            for (int i = 0; i < newSignalValues.Length && i < ByteStates.Count(); i++)
            {
                ByteStates[i].ReservedValue = newSignalValues[i];
            }
        }

        /// <summary>
        /// Counterpart of ActiveSignalStartBit for the reserved signal; this property, its length
        /// and its byte order refresh only the reserved masks.
        /// </summary>
        public static readonly DependencyProperty ReservedSignalStartBitProperty =
            DependencyProperty.Register("ReservedSignalStartBit", typeof(int), typeof(DataFieldVisualisation),
                new PropertyMetadata(OnReservedSignalStartBitChanged));

        public int ReservedSignalStartBit
        {
            get => (int)GetValue(ReservedSignalStartBitProperty);
            set => SetValue(ReservedSignalStartBitProperty, value);
        }

        private static void OnReservedSignalStartBitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is DataFieldVisualisation dataFieldVisualisation) || !(e.NewValue is int))
            {
                return;
            }

            dataFieldVisualisation.UpdateReservedSignalDisplayedValues();
        }

        public static readonly DependencyProperty ReservedSignalLengthProperty =
            DependencyProperty.Register("ReservedSignalLength", typeof(int), typeof(DataFieldVisualisation),
                new PropertyMetadata(OnReservedSignalLengthChanged));

        public int ReservedSignalLength
        {
            get => (int)GetValue(ReservedSignalLengthProperty);
            set => SetValue(ReservedSignalLengthProperty, value);
        }

        private static void OnReservedSignalLengthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is DataFieldVisualisation dataFieldVisualisation) || !(e.NewValue is int))
            {
                return;
            }

            dataFieldVisualisation.UpdateReservedSignalDisplayedValues();
        }


        public static readonly DependencyProperty ReservedSignalByteOrderProperty =
            DependencyProperty.Register("ReservedSignalByteOrder", typeof(ByteOrder), typeof(DataFieldVisualisation),
                new PropertyMetadata(OnReservedSignalByteOrderChanged));

        public ByteOrder ReservedSignalByteOrder
        {
            get => (ByteOrder)GetValue(ReservedSignalByteOrderProperty);
            set => SetValue(ReservedSignalByteOrderProperty, value);
        }

        private static void OnReservedSignalByteOrderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is DataFieldVisualisation dataFieldVisualisation) || !(e.NewValue is ByteOrder))
            {
                return;
            }

            dataFieldVisualisation.UpdateReservedSignalDisplayedValues();
        }

        /// <summary>
        /// Column labels become 0 to ByteColumns - 1, and row labels are rebuilt for the new column
        /// count; changing from 8 to 4 columns with 12 bytes gives rows 0, 32 and 64.
        /// </summary>
        private static void ByteColumnsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is DataFieldVisualisation dataFieldVisualisation))
            {
                return;
            }

            dataFieldVisualisation.GenerateTopByteLabelValues((int)e.NewValue);
            dataFieldVisualisation.GenerateLeftByteLabelValues(dataFieldVisualisation.DataLengthCode,
                (int)e.NewValue);
        }

        public static readonly DependencyProperty ByteColumnsProperty =
            DependencyProperty.Register("ByteColumns", typeof(int), typeof(DataFieldVisualisation),
                new PropertyMetadata(8, ByteColumnsChanged));

        public int ByteColumns
        {
            get => (int)GetValue(ByteColumnsProperty);
            set => SetValue(ByteColumnsProperty, value);
        }

        /// <summary>
        /// Has no change callback; nothing in this class reads it or DisplayLeftLabels.
        /// </summary>
        public static readonly DependencyProperty DisplayTopLabelsProperty =
            DependencyProperty.Register("DisplayTopLabels", typeof(bool), typeof(DataFieldVisualisation),
                new PropertyMetadata(true));

        public bool DisplayTopLabels
        {
            get => (bool)GetValue(DisplayTopLabelsProperty);
            set => SetValue(DisplayTopLabelsProperty, value);
        }

        public static readonly DependencyProperty DisplayLeftLabelsProperty =
            DependencyProperty.Register("DisplayLeftLabels", typeof(bool), typeof(DataFieldVisualisation),
                new PropertyMetadata(false));

        public bool DisplayLeftLabels
        {
            get => (bool)GetValue(DisplayLeftLabelsProperty);
            set => SetValue(DisplayLeftLabelsProperty, value);
        }

        public ObservableCollection<DataFieldByte> ByteStates
        {
            // The null-coalescing assignment creates a fresh empty collection if the setter stored
            // null.
            get => byteStates ?? (byteStates = new ObservableCollection<DataFieldByte>());
            // Assigning a collection raises no change notification and attaches no PropertyChanged
            // handler to its bytes.
            set => byteStates = value;
        }

        public double BitWidth
        {
            get => bitWidth;
            set
            {
                bitWidth = value;
                OnPropertyChanged(nameof(BitWidth));
            }
        }

        public List<int> TopByteNumbers
        {
            get => topByteNumbers;
            set
            {
                topByteNumbers = value;
                OnPropertyChanged(nameof(TopByteNumbers));
            }
        }

        public List<int> LeftByteNumbers
        {
            get => leftByteNumbers;
            set
            {
                leftByteNumbers = value;
                OnPropertyChanged(nameof(LeftByteNumbers));
            }
        }

        public Thickness ByteVisualisationMargin
        {
            get => byteVisualisationMargin;
            set
            {
                byteVisualisationMargin = value;
                OnPropertyChanged(nameof(ByteVisualisationMargin));
            }
        }

        /// <summary>
        /// Builds one mask byte per destination byte, with a bit set for every bit the signal
        /// covers. Bits run upward from the start bit, and each time they cross a byte boundary the
        /// next byte is the preceding one for BigEndian and the following one for any other
        /// ByteOrder. Example: start 12 and length 6 give byte 1 = 0xF0 and byte 2 = 0x03; with
        /// BigEndian the last two bits go to byte 0 instead, giving byte 0 = 0x03.
        /// </summary>
        private byte[] UpdateSignalDisplayedValues(int signalStartBit, int signalLength, ByteOrder signalByteOrder,
            int destinationCollectionCount)
        {
            // Any negative input yields an all-zero mask of max(0, count) bytes, so callers still
            // get an array they can index.
            if (destinationCollectionCount < 0 || signalStartBit < 0 || signalLength < 0)
            {
                return new byte[System.Math.Max(0, destinationCollectionCount)];
            }

            byte[] newSignalValues = new byte[destinationCollectionCount];
            // Start byte and the bit within it: start 12 gives byte 1, bit 4.
            int byteNumber = signalStartBit / 8;
            int signalLocationBit = signalStartBit % 8;

            for (int i = 0; i < signalLength; i++)
            {
                // Counted from the start bit's position, so passing bit 7 wraps to bit 0 and
                // raises the byte offset by one.
                int tempBitLocation = (i + signalLocationBit) % 8;
                int tempByteLocation = (signalLocationBit + i) / 8;
                int tempByteNumber = byteNumber + (signalByteOrder == ByteOrder.BigEndian ? -tempByteLocation : tempByteLocation);

                // Bits that run past either end of the field are dropped rather than wrapped.
                if (tempByteNumber >= 0 && tempByteNumber < newSignalValues.Length)
                {
                    newSignalValues[tempByteNumber] |= (byte)(1 << (byte)tempBitLocation);
                }
            }

            return newSignalValues;
        }

        /// <summary>
        /// Each byte column reserves its margins plus one unit, with 4 more overall, and
        /// ByteColumns * 8 bits share the rest. With 8 columns, a width of 700 and Column1 at 0,
        /// the reserve is 28, (700 - 28) / 64 - 1 = 9.5 floors to a BitWidth of 9, and the grid
        /// width is 10 * 64 + 28 = 668.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // With no bytes the grid width is left unchanged.
            if (DataLengthCode == 0)
            {
                return base.ArrangeOverride(arrangeBounds);
            }

            double horizontalSpaceForBits = ByteColumns * (ByteVisualisationMargin.Left +
                                                           ByteVisualisationMargin.Right + 1) + 4;

            // The floor keeps the grid no wider than the space left beside Column1; the minimum of
            // 1 can make it wider on narrow layouts.
            BitWidth = System.Math.Max(System.Math.Floor((arrangeBounds.Width - horizontalSpaceForBits -
                                                          Column1.ActualWidth) / (ByteColumns * 8) - 1), 1);
            double newGridWidth = (BitWidth + 1) * (ByteColumns * 8) + horizontalSpaceForBits;

            VisualisationControl.Width = new GridLength(newGridWidth);
            return base.ArrangeOverride(arrangeBounds);
        }

        /// <summary>
        /// Labels run from 0 to columnCount - 1, so 4 columns give 0, 1, 2 and 3.
        /// </summary>
        private void GenerateTopByteLabelValues(int columnCount)
        {
            TopByteNumbers = Enumerable.Range(0, columnCount).ToList();
        }

        private void GenerateLeftByteLabelValues(int dataLengthCode, int byteColumns)
        {
            // Zero columns would divide by zero below, so the previous row labels are kept.
            if (byteColumns == 0)
            {
                return;
            }

            // One label per row, as the first byte's bit offset. Example: 12 bytes in 8 columns
            // gives 2 rows labelled 0 and 64, because each row number is multiplied by the bits in a row.
            LeftByteNumbers = Enumerable.Range(0, dataLengthCode / byteColumns +
                                                  (dataLengthCode % byteColumns == 0 ? 0 : 1))
                .Select(x => x * byteColumns * 8).ToList();
        }

        /// <summary>
        /// True only when no byte has overlapping active and reserved bits, and also true when
        /// there are no bytes.
        /// </summary>
        protected override bool AreAllLogicalChildrenValid()
        {
            return ByteStates.All(x => x.IsValid);
        }
    }
}
