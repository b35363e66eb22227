using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// A <see cref="UserControl"/> that displays the specified bits of the specified unsigned value.
    /// </summary>
    public partial class ByteBox : UserControl
    {
        /// <summary>
        /// The mask of bits the signal occupies, as 64 bits. Byte 0 (the least significant byte) is
        /// shown in bitBox0.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(
                "Value", typeof(ulong), typeof(ByteBox), new FrameworkPropertyMetadata(
                    0UL, /* Default */
                    FrameworkPropertyMetadataOptions.None,
                    OnValuePropertyChanged)
                    );

        /// <summary>
        /// Coercion runs before validation of the result, so CoerceStartBitProperty only ever
        /// returns values in 0 to 63.
        /// </summary>
        public static readonly DependencyProperty StartBitProperty =
            DependencyProperty.Register(
                "StartBit", typeof(int), typeof(ByteBox), new FrameworkPropertyMetadata(
                    0, /* Default */
                    OnStartBitPropertyChanged, CoerceStartBitProperty),
                ValidateStartBit
                    );

        public static readonly DependencyProperty DataLengthProperty =
            DependencyProperty.Register(
                "DataLength", typeof(int), typeof(ByteBox), new FrameworkPropertyMetadata(
                    1, /* Default */
                    FrameworkPropertyMetadataOptions.None,
                    OnDataLengthPropertyChanged), ValidateDataLength
                    );

        /// <summary>
        /// The number of message bytes in use. Bytes from index DLC onward are disabled, and the
        /// converters grey them out.
        /// </summary>
        public static readonly DependencyProperty DLCProperty =
            DependencyProperty.Register(
                "DLC", typeof(int), typeof(ByteBox), new FrameworkPropertyMetadata(
                    8, /* Default */
                    FrameworkPropertyMetadataOptions.None,
                    OnDLCPropertyChanged), ValidateDLC
                    );

        public static readonly DependencyProperty ByteOrderProperty =
            DependencyProperty.Register(
                "ByteOrder", typeof(ByteOrder), typeof(ByteBox), new FrameworkPropertyMetadata(
                    ByteOrder.Motorola, /* Default */
                    FrameworkPropertyMetadataOptions.None,
                    OnByteOrderPropertyChanged)
                    );

        public static readonly DependencyProperty DataFormatProperty =
            DependencyProperty.Register(
                "DataFormat", typeof(DataFormat), typeof(ByteBox),
                new FrameworkPropertyMetadata(
                    DataFormat.Signed,/* Default */
                    FrameworkPropertyMetadataOptions.None,
                    OnDataFormatPropertyChanged));

        private readonly BitBox[] bitBoxes;

        public ByteBox()
        {
            this.InitializeComponent();

            this.bitBoxes = new BitBox[] { this.bitBox0, this.bitBox1, this.bitBox2, this.bitBox3, this.bitBox4, this.bitBox5, this.bitBox6, this.bitBox7 };

            // The property callbacks may not have run with the final values before loading, so the
            // mask is rebuilt once from StartBit, DataLength and ByteOrder when the control loads.
            this.Loaded += (s, e) => this.Value = this.ComputeValue();
        }

        /// <summary>
        /// Gets or sets the value whose bits bits are displayed.
        /// </summary>
        [System.ComponentModel.Category("Data")]
        [System.ComponentModel.Description("The value whose bits are displayed.")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public ulong Value
        {
            get
            {
                return (ulong)this.GetValue(ValueProperty);
            }
            set
            {
                this.SetValue(ValueProperty, value);
            }
        }
        /// <summary>
        /// Handles changes to the <see cref="ValueProperty"/> property.
        /// </summary>
        /// <param name="dependencyObject">The <see cref="DependencyObject"/> on which the property has changed value.</param>
        /// <param name="e">Event data that is issued by any event that tracks changes to the <i>effective</i> value of this property.</param>
        private static void OnValuePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            ByteBox byteBox = dependencyObject as ByteBox;
            if (byteBox == null || !(e.NewValue is ulong))
            {
                return;
            }

            ulong value = (ulong)e.NewValue;
            // Indexes the bytes from least significant to most, so bytes[i] feeds bitBoxes[i]. On
            // a big-endian host the array is reversed first to keep that mapping.
            var bytes = BitConverter.GetBytes(value);

            if (!BitConverter.IsLittleEndian)
            {
                bytes = ReverseBytes(bytes);
            }

            for (int i = 0; i < bytes.Length; i++)
            {
                byteBox.bitBoxes[i].Value = bytes[i];
            }
        }

        /// <summary>
        /// Gets or sets the 0-based bit index at which the data starts.
        /// </summary>
        [System.ComponentModel.Category("Data")]
        [System.ComponentModel.Description("0-based bit index at which the data starts")]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        [System.ComponentModel.Browsable(true)]
        public int StartBit
        {
            get
            {
                return (int)this.GetValue(StartBitProperty);
            }
            set
            {
                this.SetValue(StartBitProperty, value);
            }
        }

        /// <summary>
        /// Validates the specified value.
        /// </summary>
        /// <param name="value">The value to validate.</param>
        /// <returns><see langword="true"/> if value is valid.</returns>
        public static bool ValidateStartBit(object value)
        {
            if (value is int)
            {
                int numValue = (int)value;
                if (numValue >= 0 && numValue <= 63)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Handles changes to the <see cref="StartBitProperty"/> property.
        /// </summary>
        /// <param name="dependencyObject">The <see cref="DependencyObject"/> on which the property has changed value.</param>
        /// <param name="e">Event data that is issued by any event that tracks changes to the <i>effective</i> value of this property.</param>
        private static void OnStartBitPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            ByteBox byteBox = dependencyObject as ByteBox;
            if (byteBox == null || !(e.NewValue is int))
            {
                return;
            }

            byteBox.Value = byteBox.ComputeValue();
        }

        /// <summary>
        /// Keeps StartBit in a position where DataLength bits still fit. For Intel the position is
        /// mirrored within its byte and compared with DataLength. For Motorola it is capped at 64 -
        /// DataLength; for example DataLength 8 caps StartBit at 56.
        /// </summary>
        private static object CoerceStartBitProperty(DependencyObject dependencyObject, object value)
        {
            var byteBox = dependencyObject as ByteBox;
            if (byteBox == null || !(value is int))
            {
                return 0;
            }

            int startBit = (int)value;

            if (byteBox.ByteOrder == ByteOrder.Intel)
            {
                int normalStartBit = ReverseBits(startBit);

                // Moving down or staying put with Intel order: if the signal would overrun,
                // StartBit snaps to the mirrored last bit of DataLength. If that is not below the
                // current StartBit, it stays where it was.
                if (startBit <= byteBox.StartBit)
                {
                    if (normalStartBit < byteBox.DataLength)
                    { // data does not fit
                        int normalEndBit = byteBox.DataLength - 1;

                        int revEndBit = ReverseBits(normalEndBit);
                        if (revEndBit < byteBox.StartBit)
                        {
                            startBit = revEndBit;
                        }
                        else
                        {
                            startBit = byteBox.StartBit;
                        }
                    }
                }
                else // startBit > byteBox.StartBit
                {
                    // Moving up with Intel order into a spot that is too short: StartBit jumps to
                    // the mirrored top bit of the next byte. In the last byte there is no next
                    // byte, so the current StartBit is kept.
                    if (normalStartBit < byteBox.DataLength - 1)
                    {
                        // For example, normalStartBit 3 lies in byte 0, so it jumps to byte 1:
                        // normal bit 15, which mirrors to 8.
                        int byteIndex = normalStartBit / 8 + 1;

                        if (byteIndex < byteBox.bitBoxes.Length)
                        {
                            normalStartBit = 8 * byteIndex + 7;
                            startBit = ReverseBits(normalStartBit);
                        }
                        else
                        {
                            startBit = byteBox.StartBit;
                        }
                    }
                }
            }
            else
            {
                var maxValue = 64 - byteBox.DataLength;
                if (startBit > maxValue)
                {
                    startBit = maxValue;
                }
            }

            // When coercion changed the requested value, StartBit is set again on a later
            // dispatcher pass. Bindings that pushed the rejected value then read back the coerced
            // one. This is skipped before loading.
            if (startBit != (int)value && byteBox.IsLoaded)
            {
                var action = new Action(() => byteBox.StartBit = byteBox.StartBit);
                Dispatcher.CurrentDispatcher.BeginInvoke(action);
            }

            return startBit;
        }

        /// <summary>
        /// Gets or sets the number of data bits.
        /// </summary>
        [System.ComponentModel.Description("Number of data bits")]
        [System.ComponentModel.Category("Data")]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        [System.ComponentModel.Browsable(true)]
        public int DataLength
        {
            get
            {
                return (int)this.GetValue(DataLengthProperty);
            }
            set
            {
                this.SetValue(DataLengthProperty, value);
            }
        }

        /// <summary>
        /// Validates the specified value.
        /// </summary>
        /// <param name="value">The value to validate.</param>
        /// <returns><see langword="true"/> if value is valid.</returns>
        public static bool ValidateDataLength(object value)
        {
            if (value is int)
            {
                int numValue = (int)value;
                if (numValue >= 1 && numValue <= 64)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Handles changes to the <see cref="DataLengthProperty"/> property.
        /// </summary>
        /// <param name="dependencyObject">The <see cref="DependencyObject"/> on which the property has changed value.</param>
        /// <param name="e">Event data that is issued by any event that tracks changes to the <i>effective</i> value of this property.</param>
        private static void OnDataLengthPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            ByteBox byteBox = dependencyObject as ByteBox;
            if (byteBox == null || !(e.NewValue is int))
            {
                return;
            }

            // Clamps StartBit so StartBit + DataLength stays below 64, in the byte-swapped
            // numbering for Intel. For example, length 8 at position 60 moves to 56. StartBit is
            // set before Value so that ComputeValue sees the clamped position.
            int dataLength = (int)e.NewValue;

            int startBit = byteBox.StartBit;

            if (byteBox.ByteOrder == ByteOrder.Intel)
            {
                startBit = ReverseBytes(startBit);
            }

            if (startBit + dataLength >= 64)
            {
                startBit = 64 - dataLength;
            }

            if (byteBox.ByteOrder == ByteOrder.Intel)
            {
                startBit = ReverseBytes(startBit);
            }

            byteBox.StartBit = startBit;
            byteBox.Value = byteBox.ComputeValue();
        }

        /// <summary>
        /// Gets or sets the Data Length Code - number of bytes of data.
        /// </summary>
        [System.ComponentModel.Description("Data Length Code - number of bytes of data (1-8)")]
        [System.ComponentModel.Category("Data")]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        [System.ComponentModel.Browsable(true)]
        public int DLC
        {
            get
            {
                return (int)this.GetValue(DLCProperty);
            }
            set
            {
                this.SetValue(DLCProperty, value);
            }
        }

        /// <summary>
        /// Validates the specified value.
        /// </summary>
        /// <param name="value">The value to validate.</param>
        /// <returns><see langword="true"/> if value is valid.</returns>
        public static bool ValidateDLC(object value)
        {
            if (value is int)
            {
                int numValue = (int)value;
                if (numValue >= 1 && numValue <= 8)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Handles changes to the <see cref="DLCProperty"/> property.
        /// </summary>
        /// <param name="dependencyObject">The <see cref="DependencyObject"/> on which the property has changed value.</param>
        /// <param name="e">Event data that is issued by any event that tracks changes to the <i>effective</i> value of this property.</param>
        private static void OnDLCPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            ByteBox byteBox = dependencyObject as ByteBox;
            if (byteBox == null || !(e.NewValue is int))
            {
                return;
            }

            int dlc = (int)e.NewValue;

            // Entries can be null only if this runs before the constructor has filled bitBoxes.
            for (int i = 0; i < byteBox.bitBoxes.Length; i++)
            {
                var bitBox = byteBox.bitBoxes[i];

                if (bitBox != null)
                {
                    bitBox.IsEnabled = i < dlc;
                }
            }
        }

        /// <summary>
        /// Gets or sets the byte order: little-endian (Intel) or big-endian (Motorola).
        /// </summary>
        [System.ComponentModel.Category("Data")]
        [System.ComponentModel.Description("Byte order: little-endian (Intel) or big-endian (Motorola)")]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        [System.ComponentModel.Browsable(true)]
        public ByteOrder ByteOrder
        {
            get
            {
                return (ByteOrder)this.GetValue(ByteOrderProperty);
            }
            set
            {
                this.SetValue(ByteOrderProperty, value);
            }
        }
        /// <summary>
        /// Handles changes to the <see cref="ByteOrderProperty"/> property.
        /// </summary>
        /// <param name="dependencyObject">The <see cref="DependencyObject"/> on which the property has changed value.</param>
        /// <param name="e">Event data that is issued by any event that tracks changes to the <i>effective</i> value of this property.</param>
        private static void OnByteOrderPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            ByteBox byteBox = dependencyObject as ByteBox;
            if (byteBox == null || !(e.NewValue is ByteOrder))
            {
                return;
            }

            // With Intel order, a StartBit whose mirrored position is below DataLength is moved to
            // the mirror of DataLength - 1.
            int startBit = byteBox.StartBit;

            if (byteBox.ByteOrder == ByteOrder.Intel)
            {
                int normalStartBit = ReverseBits(startBit);

                if (normalStartBit < byteBox.DataLength)
                {
                    startBit = ReverseBits(byteBox.DataLength - 1);
                }
            }

            // StartBit and Value are applied later on the dispatcher, after this change has
            // finished. Coercion of StartBit then reads the new ByteOrder.
            var action = new Action(() =>
            {
                byteBox.StartBit = startBit;
                byteBox.Value = byteBox.ComputeValue();
            });

            Dispatcher.CurrentDispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// Gets or sets the numeric data type.
        /// </summary>
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Numeric data type")]
        [System.ComponentModel.Category("Data")]
        public DataFormat DataFormat
        {
            get
            {
                return (DataFormat)this.GetValue(DataFormatProperty);
            }
            set
            {
                this.SetValue(DataFormatProperty, value);
            }
        }
        private static void OnDataFormatPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            ByteBox byteBox = dependencyObject as ByteBox;
            if (byteBox == null || !(e.NewValue is DataFormat))
            {
                return;
            }

            DataFormat dataFormat = (DataFormat)e.NewValue;

            // The float formats force a fixed width of 32 or 64 bits. The other formats keep the
            // current DataLength.
            switch (dataFormat)
            {
                case DataFormat.Float32:
                    byteBox.DataLength = 32;
                    break;
                case DataFormat.Float64:
                    byteBox.DataLength = 64;
                    break;
            }

            byteBox.Value = byteBox.ComputeValue();
        }

        /// <summary>
        /// Computes the <see cref="Value"/> property.
        /// </summary>
        /// <returns>The <see cref="Value"/> property.</returns>
        private ulong ComputeValue()
        {
            int startBit = this.StartBit;

            // For Intel order StartBit is first mapped with the int overload of ReverseBytes. The
            // mask is built in that numbering, and the byte array is reversed back at the end.
            if (this.ByteOrder == ByteOrder.Intel)
            {
                startBit = ReverseBytes(startBit);
            }

            int endBit = startBit + this.DataLength - 1;

            byte[] bytes = new byte[8];

            int startByte = startBit / 8;
            int endByte = endBit / 8;

            for (int i = startByte; i <= endByte; i++)
            {
                if (i == startByte)
                {
                    // In the start byte the set bits run to bit 7 when the signal continues into
                    // later bytes, and to endBit % 8 otherwise.
                    bytes[i] = this.SetBits(startBit % 8, endByte > startByte ? 7 : endBit % 8);
                }
                else if (i == endByte)
                {
                    bytes[i] = this.SetBits(0, endBit % 8);
                }
                else
                {
                    bytes[i] = 0xFF;
                }
            }

            if (this.ByteOrder == ByteOrder.Intel)
            {
                bytes = ReverseBytes(bytes);
            }

            // BitConverter reads bytes[0] as the least significant byte on a little-endian host.
            return BitConverter.ToUInt64(bytes, 0);
        }

        /// <summary>
        /// Returns a byte with bits startBitIndex through endBitIndex set, both ends included. For
        /// example, (2, 5) gives 0x3C, and an empty range gives 0.
        /// </summary>
        private byte SetBits(int startBitIndex, int endBitIndex)
        {
            byte value = 0;

            for (int i = startBitIndex; i <= endBitIndex; i++)
            {
                value |= (byte)(1 << i);
            }

            return value;
        }

        /// <summary>
        /// Reverses the <paramref name="bytes"/> array by swapping its values, one by one, starting from the outer elements, towards the center of the array.
        /// </summary>
        /// <param name="bytes">A zero-indexed array whose elements are to be reversed.</param>
        /// <returns>The specified <paramref name="bytes"/> array, with its values in reverse order.</returns>
        private static byte[] ReverseBytes(byte[] bytes)
        {
            byte tmp;
            int startIndex = bytes.Length - 1;

            for (int i = 0; i < bytes.Length / 2; i++)
            {
                tmp = bytes[i];
                bytes[i] = bytes[startIndex];
                bytes[startIndex] = tmp;

                startIndex--;
            }
            return bytes;
        }

        /// <summary>
        /// Moves the bit to byte 7 - byteIndex and keeps its position inside the byte. For example,
        /// 10 (byte 1, bit 2) becomes 50 (byte 6, bit 2). Applying it twice gives back the input.
        /// </summary>
        private static int ReverseBytes(int startBit)
        {
            // Calculate bit position within start byte
            int bitPositionWithinIndividualByte = startBit % 8;

            // Start with the most significant bit of start byte
            int startByte = startBit / 8;

            // Convert from big endian to little endian byte ordering
            startByte = 7 - startByte;

            // Calculate start bit in network bit ordering
            int normalStartBit = (8 * startByte) + bitPositionWithinIndividualByte;

            return normalStartBit;
        }

        /// <summary>
        /// Mirrors the bit within its own byte. For example, 10 (byte 1, bit 2) becomes 13 (byte 1,
        /// bit 5). Applying it twice gives back the input.
        /// </summary>
        private static int ReverseBits(int startBit)
        {
            int byteIndex = startBit / 8;
            int bitIndexWithinIndividualByte = startBit % 8;

            int reversedBit = 8 * byteIndex + 7 - bitIndexWithinIndividualByte;

            return reversedBit;
        }
    }
}
