/*
 * Shows a 64-bit CAN payload as eight BitBox children, one per byte, and keeps it in step with an
 * edited ICanSignal. The signal's start bit, length, byte order, format, DLC and identifier live
 * here as dependency properties. Their change handlers recompute Value, a mask with the signal's
 * bits set, which is split into bytes for the BitBoxes. They also queue a dispatcher write-back of
 * all settings into CanSignal, while changes raised by CanSignal flow the other way through its
 * PropertyChanged event. A second signal, ReservedSignal, yields ReservedValue, and Error flags
 * any overlap of the two masks, while the suppressCoercion flag keeps each direction from echoing
 * into the other.
 */
using Melmevo.DataSource;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ByteOrder = Melmevo.DataSource.ByteOrder;

namespace Melmevo.WPF.Controls.CAN.Controls.Composite.BinaryVisualisations
{
    /// <summary>
    /// Interaction logic for ByteBox.xaml
    /// </summary>
    public partial class ByteBox : UserControl
    {
        // Public Value Property Identification
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(ulong), typeof(ByteBox),
                new FrameworkPropertyMetadata((ulong)0, FrameworkPropertyMetadataOptions.None,
                   new PropertyChangedCallback(OnValuePropertyChanged)));

        // Public Reserved Value Property Identification
        public static readonly DependencyProperty ReservedValueProperty =
            DependencyProperty.Register(nameof(ReservedValue), typeof(ulong), typeof(ByteBox),
               new FrameworkPropertyMetadata((ulong)0, FrameworkPropertyMetadataOptions.None,
                  new PropertyChangedCallback(OnReservedValuePropertyChanged)));

        // Public CanSignal Property Identification
        public static readonly DependencyProperty CanSignalProperty =
            DependencyProperty.Register(nameof(CanSignal), typeof(ICanSignal), typeof(ByteBox),
               new FrameworkPropertyMetadata((ICanSignal)null, FrameworkPropertyMetadataOptions.None,
                  new PropertyChangedCallback(OnCanSignalPropertyChanged)));

        // Public Reserved Signal Property Identification
        public static readonly DependencyProperty ReservedSignalProperty =
            DependencyProperty.Register(nameof(ReservedSignal), typeof(ICanSignal), typeof(ByteBox),
               new FrameworkPropertyMetadata((ICanSignal)null, FrameworkPropertyMetadataOptions.None,
                  new PropertyChangedCallback(OnReservedSignalPropertyChanged)));

        // Public StartBit Property Identification
        public static readonly DependencyProperty StartBitProperty =
            DependencyProperty.Register(nameof(StartBit), typeof(int), typeof(ByteBox),
               new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                  new PropertyChangedCallback(OnStartBitPropertyChanged),
                  new CoerceValueCallback(CoerceStartBitProperty)), new ValidateValueCallback(ValidateStartBit));

        // Public DataLength Property Identification
        public static readonly DependencyProperty DataLengthProperty =
            DependencyProperty.Register(nameof(DataLength), typeof(int), typeof(ByteBox),
               new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                  new PropertyChangedCallback(OnDataLengthPropertyChanged)), new ValidateValueCallback(ValidateDataLength));

        // Public Data Length Code Property Identification
        public static readonly DependencyProperty DLCProperty =
            DependencyProperty.Register(nameof(DLC), typeof(int), typeof(ByteBox),
               new FrameworkPropertyMetadata(8, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                  new PropertyChangedCallback(OnDLCPropertyChanged)), new ValidateValueCallback(ValidateDLC));

        // Public CanSignal ByteOrder Property Identification
        public static readonly DependencyProperty ByteOrderProperty =
            DependencyProperty.Register(nameof(ByteOrder), typeof(ByteOrder), typeof(ByteBox),
               new FrameworkPropertyMetadata(ByteOrder.BigEndian, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                  new PropertyChangedCallback(OnByteOrderPropertyChanged)));

        // Public CanSignal DataFormat Property Identification
        public static readonly DependencyProperty DataFormatProperty =
            DependencyProperty.Register(nameof(DataFormat), typeof(DataFormat), typeof(ByteBox),
               new FrameworkPropertyMetadata(DataFormat.UnsignedInteger, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                  new PropertyChangedCallback(OnDataFormatPropertyChanged)));

        // Public Identifier Property Identification
        public static readonly DependencyProperty IdentifierProperty =
            DependencyProperty.Register(nameof(Identifier), typeof(int), typeof(ByteBox),
               new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                  new PropertyChangedCallback(OnIdentifierPropertyChanged),
                  new CoerceValueCallback(CoerceIdentifierProperty)), new ValidateValueCallback(ValidateIdentifier));

        // Public IsExtended Property Identification
        public static readonly DependencyProperty IsExtendedProperty =
            DependencyProperty.Register(nameof(IsExtended), typeof(bool), typeof(ByteBox),
               new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    new PropertyChangedCallback(OnIsExtendedPropertyChanged)));

        // IsExternalCanInputModule Property Identification
        public static readonly DependencyProperty IsExternalCanInputModuleProperty =
            DependencyProperty.Register(nameof(IsExternalCanInputModule), typeof(bool), typeof(ByteBox),
               new FrameworkPropertyMetadata(false,
                    new PropertyChangedCallback(OnIsExternalCanInputModulePropertyChanged)));

        // ByteEnableMask Property Identification
        public static readonly DependencyProperty ByteEnableMaskProperty =
            DependencyProperty.Register(nameof(ByteEnableMask), typeof(byte), typeof(ByteBox),
               new FrameworkPropertyMetadata((byte)255, FrameworkPropertyMetadataOptions.None,
                    new PropertyChangedCallback(OnByteEnableMaskPropertyChanged)));

        // ByteVisibilityMask Property Identification
        public static readonly DependencyProperty ByteVisibilityMaskProperty =
            DependencyProperty.Register(nameof(ByteVisibilityMask), typeof(byte), typeof(ByteBox),
               new FrameworkPropertyMetadata((byte)255, FrameworkPropertyMetadataOptions.None,
                    new PropertyChangedCallback(OnByteVisibilityMaskPropertyChanged)));

        // Public Error Property Identification
        public static readonly DependencyProperty ErrorProperty =
            DependencyProperty.Register(nameof(Error), typeof(bool), typeof(ByteBox),
               new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Child BitBoxes in byte order: index i shows byte i of Value and of ReservedValue,
        /// counting from the least significant byte, and its enabled or visible state is driven by
        /// bit i of ByteEnableMask and ByteVisibilityMask and by whether i is below DLC.
        /// </summary>
        private readonly BitBox[] bitBoxes;

        /// <summary>
        /// Re-entrancy guard for batched copies. While true, most property-changed handlers return
        /// at once and the StartBit and Identifier coercions pass values through unchanged, so a
        /// run of assignments copied from or to a signal triggers no recomputation or write-back
        /// midway. Code that sets it saves the earlier value and restores that value afterwards
        /// rather than clearing it, so a nested use keeps the outer state.
        /// </summary>
        private bool suppressCoercion;

        /// <summary>
        /// Default constructor. Initialize the component.
        /// </summary>
        public ByteBox()
        {
            // Must run before the array below is built, because it creates the named bitBox0 to
            // bitBox7 elements; before this call those fields are null.
            InitializeComponent();

            // The order of this array fixes which byte each box shows, so bitBox0 always receives
            // the least significant byte.
            bitBoxes = new BitBox[] { bitBox0, bitBox1, bitBox2, bitBox3, bitBox4, bitBox5, bitBox6, bitBox7 };

            // The initial Value and ReservedValue are computed once the control has loaded, after
            // properties from markup and bindings have been applied; the handler then detaches
            // itself.
            Loaded += OnLoaded;
        }

        /// <summary>
        /// The value whose bits are displayed.
        /// </summary>
        [Description("The value whose bits are displayed.")]
        [Category("Data")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public ulong Value
        {
            get => (ulong)GetValue(ValueProperty);
            // Goes through the dependency property system, so OnValuePropertyChanged runs only
            // when the new value differs from the current one.
            set => SetValue(ValueProperty, value);
        }

        // Public Value Property Changed Event Handler
        private static void OnValuePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // Skipped while suppressCoercion is set, so during a batched copy the BitBoxes and
            // Error keep their previous state until a Value change arrives after the flag has been
            // restored.
            if (!(dependencyObject is ByteBox byteBox) || !(e.NewValue is ulong value) || byteBox.suppressCoercion)
            {
                return;
            }
            // GetBytes returns eight bytes in machine order; reversing them on a big-endian
            // machine makes bytes[0] the least significant byte on every platform, matching the
            // bitBoxes order.
            var bytes = BitConverter.GetBytes(value);
            if (!BitConverter.IsLittleEndian)
            {
                bytes = ReverseBytes(bytes);
            }

            for (int i = 0; i < bytes.Length; i++)
            {
                // Example: Value 0x0FF0 gives bitBoxes[0] the byte 0xF0, bitBoxes[1] the byte 0x0F
                // and zero to the other six boxes.
                byteBox.bitBoxes[i].Value = bytes[i];
            }

            // Each change of Value also queues a write-back of the current settings into
            // CanSignal, if one is attached.
            byteBox.BeginInvokeWriteSignalProperties();
            // Error is true when any bit is set in both masks: Value 0x0FF0 and ReservedValue
            // 0x0100 share bit 8, so Error becomes true, while 0x00F0 against 0x0100 gives false.
            byteBox.Error = (byteBox.Value & byteBox.ReservedValue) != 0;
        }

        /// <summary>
        /// Writes the control's properties back to the edited CAN signal on the dispatcher.
        /// </summary>
        private void BeginInvokeWriteSignalProperties()
        {
            // while editing in UMT we can update the CanSignal directly
            if (CanSignal != null)
            {
                // Queued on the dispatcher of the calling thread instead of running inline, so the
                // write-back happens after the current chain of property callbacks and coercions
                // has finished and copies their final values; several queued calls each write
                // whatever values are current when they run.
                Dispatcher.CurrentDispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        // CanSignal is read again because it may have been replaced or cleared
                        // between queuing and running.
                        if (CanSignal != null)
                        {
                            var tempSuppress = suppressCoercion;
                            // Set while writing so the PropertyChanged events these assignments
                            // raise on the signal are ignored by OnCanSignalChanged instead of
                            // being copied straight back into the control.
                            suppressCoercion = true;
                            // The byte casts cannot lose data for values that passed validation:
                            // DLC is 1 to 8, StartBit 0 to 63 and DataLength 1 to 64.
                            CanSignal.DataLengthCode = (byte)DLC;
                            CanSignal.DataFormat = DataFormat;
                            CanSignal.ByteOrder = ByteOrder;
                            CanSignal.StartBit = (byte)StartBit;
                            CanSignal.Length = (byte)DataLength;
                            CanSignal.IsExtended = IsExtended;
                            CanSignal.Identifier = Identifier;
                            suppressCoercion = tempSuppress;
                        }
                    }));
            }
        }

        /// <summary>
        /// The value whose bits are displayed as reserved.
        /// </summary>
        [Description("The value whose bits are displayed as reserved.")]
        [Category("Data")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public ulong ReservedValue
        {
            get => (ulong)GetValue(ReservedValueProperty);
            set => SetValue(ReservedValueProperty, value);
        }

        // Public Reserved Value Property Changed Event Handler
        private static void OnReservedValuePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // Same guard and byte split as OnValuePropertyChanged, but feeding the reserved bits
            // of each BitBox; unlike a Value change, this queues no write-back to CanSignal.
            if (!(dependencyObject is ByteBox byteBox) || !(e.NewValue is ulong value) || byteBox.suppressCoercion)
            {
                return;
            }

            var bytes = BitConverter.GetBytes(value);

            if (!BitConverter.IsLittleEndian)
            {
                bytes = ReverseBytes(bytes);
            }

            for (int i = 0; i < bytes.Length; i++)
            {
                byteBox.bitBoxes[i].ReservedValue = bytes[i];
            }

            // Recomputed here as well, so Error follows a change on either side of the overlap
            // test.
            byteBox.Error = (byteBox.Value & byteBox.ReservedValue) != 0;
        }

        /// <summary>
        /// The edited CAN signal.
        /// </summary>
        [Description("The edited CAN signal.")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public ICanSignal CanSignal
        {
            get => (ICanSignal)GetValue(CanSignalProperty);
            set => SetValue(CanSignalProperty, value);
        }

        // Public CanSignal Property Changed Event Handler
        private static void OnCanSignalPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (!(dependencyObject is ByteBox byteBox))
            {
                return;
            }

            // The handler is removed from the previous signal first, so a replaced signal no
            // longer drives this control.
            if (e.OldValue is INotifyPropertyChanged npcOld)
            {
                npcOld.PropertyChanged -= byteBox.OnCanSignalChanged;
            }

            // When the signal is cleared the control keeps its current properties and Value;
            // nothing is reset.
            if (!(e.NewValue is ICanSignal signal))
            {
                return;
            }

            if (signal is INotifyPropertyChanged npc)
            {
                // Changes are followed only for signals that implement INotifyPropertyChanged; any
                // other signal is read once below and afterwards only written to.
                npc.PropertyChanged += byteBox.OnCanSignalChanged;
            }

            // Copies every signal property into the control as one batch and recomputes Value.
            byteBox.ReadCanSignalProperties(signal);
        }

        /// <summary>
        /// Mirrors one changed CanSignal property into the matching control property. The copy runs
        /// with suppressCoercion set, so the control's own handlers neither adjust related
        /// properties nor write back. DLC still updates the enabled BitBoxes, because that part of
        /// its handler ignores the flag. Property names not handled below are ignored.
        /// </summary>
        private void OnCanSignalChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Ignores events raised while this control is writing to the signal itself or copying
            // a batch.
            if (!suppressCoercion)
            {
                var tempSuppress = suppressCoercion;
                suppressCoercion = true;
                // Only the changes that move the signal's bits (format, byte order, start bit,
                // length) need Value recomputed; DLC, identifier and the extended flag leave the
                // mask as it is.
                bool coerceStartBitDataLength = false;
                if (string.Equals(e.PropertyName, nameof(CanSignal.DataLengthCode), StringComparison.Ordinal))
                {
                    DLC = CanSignal.DataLengthCode;
                }
                else if (string.Equals(e.PropertyName, nameof(CanSignal.DataFormat), StringComparison.Ordinal))
                {
                    DataFormat = CanSignal.DataFormat;
                    coerceStartBitDataLength = true;
                }
                else if (string.Equals(e.PropertyName, nameof(CanSignal.ByteOrder), StringComparison.Ordinal))
                {
                    ByteOrder = CanSignal.ByteOrder;
                    coerceStartBitDataLength = true;
                }
                else if (string.Equals(e.PropertyName, nameof(CanSignal.StartBit), StringComparison.Ordinal))
                {
                    // Taken exactly as the signal reports it, because with the flag set the
                    // StartBit coercion returns the value unchanged.
                    StartBit = CanSignal.StartBit;
                    coerceStartBitDataLength = true;
                }
                else if (string.Equals(e.PropertyName, nameof(CanSignal.Length), StringComparison.Ordinal))
                {
                    DataLength = CanSignal.Length;
                    coerceStartBitDataLength = true;
                }
                else if (string.Equals(e.PropertyName, nameof(CanSignal.IsExtended), StringComparison.Ordinal))
                {
                    IsExtended = CanSignal.IsExtended;
                }
                else if (string.Equals(e.PropertyName, nameof(CanSignal.Identifier), StringComparison.Ordinal))
                {
                    Identifier = CanSignal.Identifier;
                }
                // Restored before the recompute so OnValuePropertyChanged is not skipped and then
                // refreshes the BitBoxes and Error and queues a write-back.
                suppressCoercion = tempSuppress;

                if (coerceStartBitDataLength)
                {
                    // Example: a little-endian signal changed to start bit 8 with length 4 yields
                    // 0x0F00.
                    ulong value = (ulong)(CanSignal != null ? ComputeValue() : 0);
                    SetCurrentValue(ValueProperty, value);
                }
            }
        }

        /// <summary>
        /// Copies all properties of a newly attached signal into the control as one batch. With the
        /// flag set, coercion is bypassed, so the signal's start bit and identifier are taken as
        /// they are, although the validation ranges still apply. Returns without doing anything if
        /// a batch is already running.
        /// </summary>
        private void ReadCanSignalProperties(ICanSignal signal)
        {
            if (suppressCoercion)
            {
                return;
            }
            var tempSuppress = suppressCoercion;
            suppressCoercion = true;

            if (signal != null)
            {
                DLC = signal.DataLengthCode;
                DataFormat = signal.DataFormat;
                ByteOrder = signal.ByteOrder;
                StartBit = signal.StartBit;
                DataLength = signal.Length;
                IsExtended = signal.IsExtended;
                Identifier = signal.Identifier;
            }
            // The flag is restored before Value is set so OnValuePropertyChanged runs, updating
            // the BitBoxes and Error.
            suppressCoercion = tempSuppress;

            // Value comes from the copied start bit, length and byte order, and is zero when no
            // signal is attached.
            ulong value = (ulong)(CanSignal != null ? ComputeValue() : 0);
            SetCurrentValue(ValueProperty, value);
        }

        /// <summary>
        /// The edited Reserved signal.
        /// </summary>
        [Description("The edited Reserved signal.")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public ICanSignal ReservedSignal
        {
            get => (ICanSignal)GetValue(ReservedSignalProperty);
            set => SetValue(ReservedSignalProperty, value);
        }

        // Public ReservedSignal Property Changed Event Handler
        private static void OnReservedSignalPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (!(dependencyObject is ByteBox byteBox))
            {
                return;
            }

            // Detaches from the old reserved signal before looking at the new one.
            if (e.OldValue is INotifyPropertyChanged npcOld)
            {
                npcOld.PropertyChanged -= byteBox.OnReservedSignalChanged;
            }

            if (!(e.NewValue is ICanSignal signal))
            {
                // Clearing the reserved signal clears all reserved bits.
                byteBox.ReservedValue = 0;
            }
            else
            {
                if (signal is INotifyPropertyChanged npc)
                {
                    npc.PropertyChanged += byteBox.OnReservedSignalChanged;
                }

                // Only the reserved signal's start bit, length and byte order are used here. The
                // assignment uses SetValue rather than SetCurrentValue, so the result becomes
                // ReservedValue's local value.
                byteBox.ReservedValue = ComputeValue(signal.StartBit, signal.Length, signal.ByteOrder);
            }
        }

        /// <summary>
        /// Reacts to changes on the reserved signal. Its DLC, data format and byte order are copied
        /// onto this control's own properties under suppressCoercion, the same properties that
        /// describe CanSignal. Start bit and length only cause the reserved mask to be recomputed,
        /// and no write-back to CanSignal is queued here.
        /// </summary>
        private void OnReservedSignalChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!suppressCoercion)
            {
                var tempSuppress = suppressCoercion;
                suppressCoercion = true;
                bool reservedValueChange = false;
                // If the event arrives after ReservedSignal has been cleared, the else branch
                // resets the reserved mask to zero.
                if (ReservedSignal != null)
                {
                    if (string.Equals(e.PropertyName, nameof(ReservedSignal.DataLengthCode), StringComparison.Ordinal))
                    {
                        DLC = ReservedSignal.DataLengthCode;
                    }
                    else if (string.Equals(e.PropertyName, nameof(ReservedSignal.DataFormat), StringComparison.Ordinal))
                    {
                        DataFormat = ReservedSignal.DataFormat;
                        reservedValueChange = true;
                    }
                    else if (string.Equals(e.PropertyName, nameof(ReservedSignal.ByteOrder), StringComparison.Ordinal))
                    {
                        ByteOrder = ReservedSignal.ByteOrder;
                        reservedValueChange = true;
                    }
                    else if (string.Equals(e.PropertyName, nameof(ReservedSignal.StartBit), StringComparison.Ordinal) ||
                             string.Equals(e.PropertyName, nameof(ReservedSignal.Length), StringComparison.Ordinal))
                    {
                        reservedValueChange = true;
                    }
                }
                else
                {
                    reservedValueChange = true;
                }
                // Restored before SetCurrentValue so OnReservedValuePropertyChanged is not
                // skipped.
                suppressCoercion = tempSuppress;

                if (reservedValueChange)
                {
                    // Example: reserved start bit 0 with length 4 in little-endian order gives
                    // 0x0F.
                    ulong value = (ulong)(ReservedSignal != null ? ComputeValue((int)ReservedSignal.StartBit, (int)ReservedSignal.Length, ReservedSignal.ByteOrder) : 0);
                    SetCurrentValue(ReservedValueProperty, value);
                }
            }
        }

        /// <summary>
        /// 0-based bit index at which the data starts
        /// </summary>
        [Description("0-based bit index at which the data starts")]
        [Category("Data")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int StartBit
        {
            get => (int)GetValue(StartBitProperty);
            set => SetValue(StartBitProperty, value);
        }

        // Public StartBit Property Validation
        public static bool ValidateStartBit(object value) => value is int startBit && startBit >= 0 && startBit <= 63;

        // Public StartBit Property Changed Event Handler
        private static void OnStartBitPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs _)
        {
            // Skipped during batches. Otherwise the coerced start bit moves the mask, so Value is
            // recomputed from it and the new settings are queued for write-back.
            if (!(dependencyObject is ByteBox byteBox && _.NewValue is int) || byteBox.suppressCoercion)
            {
                return;
            }

            byteBox.SetCurrentValue(ValueProperty, byteBox.ComputeValue());
            byteBox.BeginInvokeWriteSignalProperties();
        }

        // Public StartBit Property Coercion Event Handler
        private static object CoerceStartBitProperty(DependencyObject dependencyObject, object _)
        {
            // A value that is not an int on a ByteBox coerces to 0.
            if (!(dependencyObject is ByteBox byteBox &&
                _ is int startBit))
            {
                return 0;
            }
            else if (byteBox.suppressCoercion)
            {
                // During batches the value copied from a signal is kept as given.
                return startBit;
            }

            // Coerce the start bit to valid values depending on the Data Length and result does not overflow.
            if (byteBox.ByteOrder == ByteOrder.BigEndian)
            {
                // Big-endian: the proposal is mirrored within its byte, so bit b of byte n becomes
                // 8n+7-b, and the mirrored index is compared with DataLength.
                int reversedStartBit = ReverseBits(startBit);
                // Moving up: the proposal is above the current StartBit.
                if (startBit > byteBox.StartBit)
                {
                    // Example with DataLength 16 and current StartBit 3: a proposal of 4 mirrors
                    // to 3, which is below 15. The next byte index is then 1, giving mirrored bit
                    // 15, and mirroring back yields 8, so the start bit jumps to bit 0 of the next
                    // byte.
                    if (reversedStartBit < byteBox.DataLength - 1)
                    {
                        // Change the current proposed start bit value to the furthest byte boundary that gives the correct byte length.
                        int reversedSbitNewlb = reversedStartBit / 8 + 1;
                        if (reversedSbitNewlb < byteBox.bitBoxes.Length)
                        {
                            reversedStartBit = (8 * reversedSbitNewlb) + 7;
                            startBit = ReverseBits(reversedStartBit);
                        }
                        else
                        {
                            // No further byte exists because the index reached 8, so the current
                            // start bit is kept.
                            startBit = byteBox.StartBit;
                        }
                    }
                }
                else
                {
                    // Moving down or staying put. If the mirrored proposal is below DataLength,
                    // the result is DataLength-1 mirrored, or the current StartBit when that
                    // mirrored value is not lower than it.
                    if (reversedStartBit < byteBox.DataLength)
                    {
                        int dlMinOne = byteBox.DataLength - 1;
                        // Example with DataLength 12 and current StartBit 20: a proposal of 3
                        // mirrors to 4, which is below 12. Then 11 mirrors to 12, which is below
                        // 20, so the coerced start bit is 12.
                        int reversedDlMinOne = ReverseBits(dlMinOne);

                        // Coerce the start bit if it would cause the top endian bit to extend past the first bit (little).
                        if (reversedDlMinOne < byteBox.StartBit)
                        {
                            startBit = reversedDlMinOne;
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
                // Little-endian: the start bit is capped so start plus length fits in 64 bits;
                // with DataLength 16 a proposal of 60 becomes 48.
                int maxStartBit = 64 - byteBox.DataLength;
                if (startBit > maxStartBit)
                {
                    startBit = maxStartBit;
                }
            }

            // Only when coercion changed the proposal and the control is loaded, StartBit is
            // assigned its own coerced value again once the dispatcher gets to it, after the
            // current set has completed.
            if (startBit != (int)_ && byteBox.IsLoaded)
            {
                Action action = () => { byteBox.StartBit = byteBox.StartBit; };
                Dispatcher.CurrentDispatcher.BeginInvoke(action);
            }

            return startBit;
        }

        /// <summary>
        /// Number of data bits
        /// </summary>
        [Description("Number of data bits")]
        [Category("Data")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int DataLength
        {
            get => (int)GetValue(DataLengthProperty);
            set => SetValue(DataLengthProperty, value);
        }

        // Public DataLength Property Validation
        public static bool ValidateDataLength(object value) => value is int dataLength && dataLength >= 1 && dataLength <= 64;

        // Public DataLength Property Changed Event Handler
        private static void OnDataLengthPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // Skipped during batches. Otherwise the start bit is pulled back so the new length
            // still fits.
            if (!(dependencyObject is ByteBox byteBox && e.NewValue is int value) || byteBox.suppressCoercion)
            {
                return;
            }

            // For big-endian the start bit is first moved to the mirrored byte, so byte n becomes
            // 7-n with the bit offset kept. This lets the fit test work on an ascending index, and
            // the result is mirrored back afterwards.
            int directionSafeStart = byteBox.StartBit;
            if (byteBox.ByteOrder == ByteOrder.BigEndian)
            {
                directionSafeStart = ReverseBytes(directionSafeStart);
            }

            // Little-endian example: StartBit 60 with a new length of 8 gives 68, so the start
            // becomes 56. Big-endian example: StartBit 4 with length 16 maps to 60, is cut to 48
            // and maps back to 8.
            if (directionSafeStart + value >= 64)
            {
                directionSafeStart = 64 - value;
            }

            if (byteBox.ByteOrder == ByteOrder.BigEndian)
            {
                directionSafeStart = ReverseBytes(directionSafeStart);
            }

            // Assigned with SetValue, so this passes through CoerceStartBitProperty and, if the
            // value changes, OnStartBitPropertyChanged.
            byteBox.StartBit = directionSafeStart;
            // Recomputed here as well because StartBit's own handler does not run when its value
            // stays the same.
            byteBox.SetCurrentValue(ValueProperty, byteBox.ComputeValue());
            byteBox.BeginInvokeWriteSignalProperties();
        }

        /// <summary>
        /// Data Length Code - number of bytes of data (1-8)
        /// </summary>
        [Description("Data Length Code - number of bytes of data (1-8)")]
        [Category("Data")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int DLC
        {
            get => (int)GetValue(DLCProperty);
            set => SetValue(DLCProperty, value);
        }

        // Public DLC Property Validation
        public static bool ValidateDLC(object value) => value is int dlc && dlc >= 1 && dlc <= 8;

        // Public DLC Property Changed Event Handler
        private static void OnDLCPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // Unlike most handlers, the enabling loop also runs during batches, so a DLC copied
            // from a signal still updates the boxes.
            if (!(dependencyObject is ByteBox byteBox && e.NewValue is int value))
            {
                return;
            }

            for (int i = 0; i < byteBox.bitBoxes.Length; i++)
            {
                BitBox bb = byteBox.bitBoxes[i];
                if (bb != null)
                {
                    // Boxes below DLC are enabled, so DLC 3 enables bitBoxes 0 to 2 and disables 3
                    // to 7. This overwrites whatever ByteEnableMask last set, and a later
                    // ByteEnableMask change overwrites this in turn.
                    bb.IsEnabled = i < value;
                }
            }
            if (!byteBox.suppressCoercion)
            {
                // Only the write-back respects the guard.
                byteBox.BeginInvokeWriteSignalProperties();
            }
        }

        /// <summary>
        /// Byte order: little-endian (Intel) or big-endian (Motorola)
        /// </summary>
        [Description("Byte order: little-endian (Intel) or big-endian (Motorola)")]
        [Category("Data")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public ByteOrder ByteOrder
        {
            get => (ByteOrder)GetValue(ByteOrderProperty);
            set => SetValue(ByteOrderProperty, value);
        }

        // Public ByteOrder Property Changed Event Handler
        private static void OnByteOrderPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // Skipped during batches.
            if (!(dependencyObject is ByteBox byteBox && e.NewValue is ByteOrder value) || byteBox.suppressCoercion)
            {
                return;
            }

            int startBit = byteBox.StartBit;
            // ByteOrder already holds the new value here. When it is big-endian and the mirrored
            // start bit is below DataLength, the start bit is replaced by DataLength-1 mirrored:
            // StartBit 0 with DataLength 12 mirrors to 7, which is below 12, so the new start is
            // 12.
            if (byteBox.ByteOrder == ByteOrder.BigEndian)
            {
                int reversedStartBit = ReverseBits(startBit);
                if (reversedStartBit < byteBox.DataLength)
                {
                    startBit = ReverseBits(byteBox.DataLength - 1);
                }
            }

            // The start bit, Value and write-back are applied later on the dispatcher, after this
            // change notification has finished. For little-endian the current start bit is simply
            // reassigned.
            Action action = () =>
            {
                //adjust start bit to fit new endianness
                byteBox.StartBit = startBit;
                byteBox.SetCurrentValue(ValueProperty, byteBox.ComputeValue());
                byteBox.BeginInvokeWriteSignalProperties();
            };

            Dispatcher.CurrentDispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// Numeric data type
        /// </summary>
        [Description("Numeric data type")]
        [Category("Data")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public DataFormat DataFormat
        {
            get => (DataFormat)GetValue(DataFormatProperty);
            set => SetValue(DataFormatProperty, value);
        }

        // Public DataFormat Property Changed Event Handler
        private static void OnDataFormatPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (!(dependencyObject is ByteBox byteBox && e.NewValue is DataFormat dataFormat) || byteBox.suppressCoercion)
            {
                return;
            }

            // Single and Double force the length to 32 and 64 bits. The assignment runs
            // DataLength's own handler, which moves the start bit to fit, while other formats keep
            // the current length.
            if (dataFormat == DataFormat.Single)
            {
                byteBox.DataLength = 32;
            }
            else if (dataFormat == DataFormat.Double)
            {
                byteBox.DataLength = 64;
            }

            // Recomputed for every format, including formats that leave DataLength as it was.
            byteBox.SetCurrentValue(ValueProperty, byteBox.ComputeValue());
            byteBox.BeginInvokeWriteSignalProperties();
        }

        /// <summary>
        /// CAN signal identifier (either 11-bit or 29-bit)
        /// </summary>
        [Description("CAN signal identifier (either 11-bit or 29-bit)")]
        [Category("Data")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int Identifier
        {
            get => (int)GetValue(IdentifierProperty);
            set => SetValue(IdentifierProperty, value);
        }

        // Public Identifier Property Validation
        public static bool ValidateIdentifier(object value) => value is int identifier && identifier >= 0 && identifier <= 536870911;

        // Public Identifier Property Coercion Event Handler
        private static object CoerceIdentifierProperty(DependencyObject dependencyObject, object _)
        {
            // Returns 0 for a value that is not an int on a ByteBox, and during batches keeps the
            // identifier as copied.
            if (!(dependencyObject is ByteBox byteBox && _ is int passedIdentifier))
            {
                return 0;
            }
            else if (byteBox.suppressCoercion)
            {
                return passedIdentifier;
            }
            // Extended identifiers or the external module allow up to 536870911, the largest
            // 29-bit value. Standard identifiers are capped at 2047, the largest 11-bit value, so
            // 3000 becomes 2047 unless IsExtended or IsExternalCanInputModule is true.
            if (passedIdentifier < 0)
            {
                passedIdentifier = 0;
            }
            else if ((byteBox.IsExtended || byteBox.IsExternalCanInputModule) && passedIdentifier > 536870911)
            {
                passedIdentifier = 536870911;
            }
            else if (!byteBox.IsExtended && !byteBox.IsExternalCanInputModule && passedIdentifier > 2047)
            {
                passedIdentifier = 2047;
            }

            return passedIdentifier;
        }

        // Public Identifier Property Changed Event Handler
        private static void OnIdentifierPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // The identifier affects no bits, so outside batches only a write-back is queued.
            if (!(dependencyObject is ByteBox byteBox) || byteBox.suppressCoercion)
            {
                return;
            }
            byteBox.BeginInvokeWriteSignalProperties();
        }

        /// <summary>
        /// True for extended 29-bit format of the CAN signal identifier and false for standard 11-bit format
        /// </summary>
        [Description("True for extended 29-bit format of the CAN signal identifier and false for standard 11-bit format")]
        [Category("Data")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsExtended
        {
            get => (bool)GetValue(IsExtendedProperty);
            set => SetValue(IsExtendedProperty, value);
        }

        // Public IsExtended Property Changed Event Handler
        private static void OnIsExtendedPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (!(dependencyObject is ByteBox byteBox && e.NewValue is bool isExtended) || byteBox.suppressCoercion)
            {
                return;
            }

            // Coercion runs only when Identifier itself is set, so switching off the extended
            // format clamps an existing identifier here, turning 4000 into 2047.
            if (!isExtended && !byteBox.IsExternalCanInputModule && byteBox.Identifier > 2047)
            {
                byteBox.Identifier = 2047;
            }

            // Queued even when the identifier was not clamped, so the new format reaches
            // CanSignal.
            byteBox.BeginInvokeWriteSignalProperties();
        }

        /// <summary>
        /// True for external CAN02 module
        /// </summary>
        [Description("True for external CAN02 module")]
        [Category("Data")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsExternalCanInputModule
        {
            get => (bool)GetValue(IsExternalCanInputModuleProperty);
            set => SetValue(IsExternalCanInputModuleProperty, value);
        }

        /// <summary>
        /// Same clamp as for IsExtended: when neither the extended format nor the external module
        /// is selected, an identifier above 2047 is cut to 2047. The settings are then queued for
        /// write-back, and nothing happens during batches.
        /// </summary>
        private static void OnIsExternalCanInputModulePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (!(dependencyObject is ByteBox byteBox && e.NewValue is bool isExternal && !byteBox.suppressCoercion))
            {
                return;
            }
            if (!(byteBox.IsExtended || isExternal) && byteBox.Identifier > 2047)
            {
                byteBox.Identifier = 2047;
            }
            byteBox.BeginInvokeWriteSignalProperties();
        }

        /// <summary>
        /// 8-bit mask controlling the enabled state of the displayed 8 BitBoxes.  Setting a bit causes the corresponding byte to be enabled.  Least significant bit controls the leftmost BitBox.
        /// </summary>
        [Description("8-bit mask controlling the enabled state of the displayed 8 BitBoxes.  Setting a bit causes the corresponding byte to be enabled.  Least significant bit controls the leftmost BitBox.")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public byte ByteEnableMask
        {
            get => (byte)GetValue(ByteEnableMaskProperty);
            set => SetValue(ByteEnableMaskProperty, value);
        }

        // Public ByteEnableMask Property Changed Handler
        private static void OnByteEnableMaskPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (!(dependencyObject is ByteBox byteBox))
            {
                return;
            }

            // Bit i of the mask enables bitBoxes[i], and the shifting bit walks from 0x01 up to
            // 0x80 across the eight boxes. For example, 0x05 enables boxes 0 and 2 and disables
            // the rest.
            byte mask = (byte)e.NewValue;
            byte bitEnable = 0x01;
            foreach (BitBox bb in byteBox.bitBoxes)
            {
                if (bb != null)
                {
                    bb.IsEnabled = (mask & bitEnable) > 0;
                }
                bitEnable <<= 1;
            }
        }

        /// <summary>
        /// 8-bit mask controlling visiblity of the 8 displayed BitBoxes.  Setting a bit causes the corresponding byte to be displayed.  Least significant bit controls the leftmost BitBox.
        /// </summary>
        [Description("8-bit mask controlling visiblity of the 8 displayed BitBoxes.  Setting a bit causes the corresponding byte to be displayed.  Least significant bit controls the leftmost BitBox.")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public byte ByteVisibilityMask
        {
            get => (byte)GetValue(ByteVisibilityMaskProperty);
            set => SetValue(ByteVisibilityMaskProperty, value);
        }

        // Public ByteVisibilityMask Property Changed Handler
        private static void OnByteVisibilityMaskPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (!(dependencyObject is ByteBox byteBox))
            {
                return;
            }

            // Same walk as the enable mask. Cleared bits give Hidden rather than Collapsed, so
            // hidden boxes still occupy their layout space: 0xF0 hides boxes 0 to 3 and leaves
            // their gaps.
            byte mask = (byte)e.NewValue;
            byte bitVisible = 0x01;
            foreach (BitBox bb in byteBox.bitBoxes)
            {
                if (bb != null)
                {
                    bb.Visibility = (mask & bitVisible) > 0 ? Visibility.Visible : Visibility.Hidden;
                }
                bitVisible <<= 1;
            }
        }

        /// <summary>
        /// Error, set to true when the edited signal overlaps the reserved bits
        /// </summary>
        [Description("Error, set to true when the edited signal overlaps the reserved bits")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool Error
        {
            get => (bool)GetValue(ErrorProperty);
            set => SetValue(ErrorProperty, value);
        }

        // On control Loaded event handler
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Removed first so later Loaded events, such as after the control is re-attached to a
            // visual tree, do not recompute again.
            Loaded -= OnLoaded;

            // Computed from the current start bit, length and byte order even when no CanSignal is
            // attached, whereas ReadCanSignalProperties yields 0 without a signal.
            ulong value = ComputeValue();
            SetCurrentValue(ValueProperty, value);

            // ReservedValue becomes zero when there is no reserved signal.
            value = (ulong)(ReservedSignal != null ? ComputeValue((int)ReservedSignal.StartBit, (int)ReservedSignal.Length, ReservedSignal.ByteOrder) : 0);
            SetCurrentValue(ReservedValueProperty, value);
        }

        /// <summary>
        /// Compute the value at the position defined by start bit and length
        /// </summary>
        /// <returns></returns>
        private ulong ComputeValue()
        {
            // Uses the control's own settings; the reserved mask calls the three-argument overload
            // directly with ReservedSignal's values.
            return ComputeValue(StartBit, DataLength, ByteOrder);
        }

        /// <summary>
        /// Compute the value at the specified position / length / byte order.
        /// </summary>
        /// <param name="startBit"></param>
        /// <param name="dataLength"></param>
        /// <param name="byteOrder"></param>
        /// <returns></returns>
        private static ulong ComputeValue(int startBit, int dataLength, ByteOrder byteOrder)
        {
            // Builds a mask with dataLength bits set. The bits are laid out in eight bytes, with
            // index 0 as the least significant byte, and the array is converted to the returned
            // ulong at the end.
            try
            {
                if (byteOrder == ByteOrder.BigEndian)
                {
                    // For big-endian the start byte is mirrored, so byte n becomes 7-n, and the
                    // finished array is reversed below, which makes the signal extend toward lower
                    // byte indexes. Example: big-endian start 8 with length 16 maps to 48, fills
                    // bytes 6 and 7, and ends as bytes 1 and 0, giving 0xFFFF; little-endian gives
                    // 0xFFFF00.
                    startBit = ReverseBytes(startBit);
                }

                int endBit = startBit + dataLength - 1;    //bit index, [0, 63]
                byte[] arrayValue = new byte[8];
                int minIndex = startBit / 8;     //start byte index, [0, 7]
                int maxIndex = endBit / 8;      //end byte index, [0, 7]
                // The first byte gets bits from startBit%8 up to 7, or up to endBit%8 when the
                // signal stays in one byte. The last byte gets bits 0 to endBit%8 and bytes in
                // between are all ones, so little-endian start 4 with length 8 gives 0xF0 and
                // 0x0F, that is 0x0FF0.
                for (int i = minIndex; i <= maxIndex; i++)
                {
                    // Byte indexes beyond 7 are skipped, so bits that would run past the eighth
                    // byte are left out of the mask rather than wrapping around.
                    if (i < arrayValue.Length)
                    {
                        if (i == minIndex)
                        {
                            arrayValue[i] = SetBits(startBit % 8, maxIndex > minIndex ? 7 : endBit % 8);
                        }
                        else if (i == maxIndex)
                        {
                            arrayValue[i] = SetBits(0, endBit % 8);
                        }
                        else
                        {
                            arrayValue[i] = 0xff;
                        }
                    }
                }
                if (byteOrder == ByteOrder.BigEndian)
                {
                    arrayValue = ReverseBytes(arrayValue);
                }

                return BitConverter.ToUInt64(arrayValue, 0);
            }
            catch
            {
                // Any exception yields an empty mask of 0.
                return 0;
            }
        }

        /// <summary>
        /// Returns a byte in which all the bits between startBitIndex and endBitIndex (inclusive) are set.
        /// </summary>
        /// <param name="startBitIndex"></param>
        /// <param name="endBitIndex"></param>
        /// <returns></returns>
        private static byte SetBits(int startBitIndex, int endBitIndex)
        {
            // Example: SetBits(4, 7) is 0xF0 and SetBits(0, 3) is 0x0F; when startBitIndex exceeds
            // endBitIndex the loop does not run and 0 is returned.
            byte byteValue = 0;
            for (int i = startBitIndex; i <= endBitIndex; i++)
            {
                byteValue |= (byte)(0x01 << i);
            }
            return byteValue;
        }

        /// <summary>
        /// Returns the passed array with the bytes logically reversed (little to big endian)
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        private static byte[] ReverseBytes(byte[] bytes)
        {
            byte temp;
            int j = bytes.Length - 1;
            // Swaps the ends inward in place, four swaps for eight bytes. The argument array
            // itself is changed and then returned.
            for (int i = 0; i < bytes.Length / 2; i++)
            {
                temp = bytes[i];
                bytes[i] = bytes[j];
                bytes[j] = temp;
                j--;
            }
            return bytes;
        }

        /// <summary>
        /// Returns the passed start bit meaning the value would be the same after using <see cref="ComputeValue(int, int, ByteOrder)"/> in either big or little endian.
        /// </summary>
        /// <param name="startBit"></param>
        /// <returns></returns>
        private static int ReverseBytes(int startBit)
        {
            // Mirrors the byte index and keeps the bit offset, so bit b of byte n becomes bit b of
            // byte 7-n: 10 (byte 1, bit 2) becomes 50. Applying it twice returns the input, which
            // the big-endian paths use to map back.
            int byteOffset = startBit % 8; // bit index within the byte
            int byteIndex = startBit / 8; // the array index
            byteIndex = 7 - byteIndex; // the reverse array index
            return (8 * byteIndex) + byteOffset;
        }

        /// <summary>
        /// Reverses the bits within the defined bytes of a particular start bit index.
        /// </summary>
        /// <param name="startBit"></param>
        /// <returns></returns>
        private static int ReverseBits(int startBit)
        {
            // Mirrors the bit within its byte and keeps the byte, so bit b of byte n becomes
            // 8n+7-b: 3 becomes 4 and 11 becomes 12. It is also its own inverse, which
            // CoerceStartBitProperty uses to map back.
            int startIndex = startBit / 8; // the array index
            int bitIndex = startBit % 8; // the bit index within that byte
            int reversedStartBit = 8 * startIndex + 7 - bitIndex; // get the reversed bit index
            return reversedStartBit;
        }

        /// <summary>
        /// Arranges the UI by filling the space with bitboxes in multiple of 8
        /// </summary>
        /// <param name="arrangeBounds"></param>
        /// <returns></returns>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // Automatically resize all bitboxes within a bytebox to fit the control boundaries in multi's of 8
            var bitBoxArrangeWidth = (arrangeBounds.Width - 44D) / 64D;//worked out by hand
            // Calculate number of 8-bit bit boxes that will fit in the bounds
            var maxByteBoxes = Math.Max(0.0D, Math.Floor(bitBoxArrangeWidth - 1.0D));
            // Calculate the exact width that the 8 bit bit boxes will need to be
            var maxByteBoxesWidth = (maxByteBoxes + 1.0D) * 64D + 44.0D;
            // Give the found width to the bit boxes
            foreach (BitBox bitbox in this.bitBoxes)
            {
                // Worked through: an arrange width of 300 gives (300-44)/64 = 4, so maxByteBoxes
                // is 3 and the returned width is (3+1)*64+44 = 300. A width of 310 also gives 3
                // and returns 300, and a width of 100 floors to a negative number clamped to 0,
                // returning 108. Every BitBox receives the same count as its BitWidth.
                bitbox.BitWidth = maxByteBoxes;
            }
            // Tell the parent the new maximum width required by the bytebox
            return base.ArrangeOverride(new Size(maxByteBoxesWidth, arrangeBounds.Height));
        }
    }
}
