using Melmevo.DataSource;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Melmevo.WPF.Controls.CAN
{
    /// <summary>
    /// UserControl to display an array of 8 BitBoxes, representing a CAN or CAN FD message data bytes.
    /// </summary>
    public partial class ByteBox : UserControl
    {
        private readonly BitBox[] bitBoxes;
        private bool suppressCoercion;

        /// <summary>
        /// Creates a new ByteBox control with 8 BitBoxes for displaying the binary value of a CAN or CAN FD message.
        /// </summary>
        public ByteBox()
        {
            this.InitializeComponent();

            this.bitBoxes = new BitBox[8]
            {
                this.bitBox0, this.bitBox1, this.bitBox2, this.bitBox3, this.bitBox4, this.bitBox5, this.bitBox6, this.bitBox7
            };
            
            this.Loaded += OnLoaded;
        }

        #region ByteBoxProperties
        /// <summary>
        /// Identifies the Value dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(ulong), typeof(ByteBox),
            new FrameworkPropertyMetadata((ulong)0, FrameworkPropertyMetadataOptions.None, OnValuePropertyChanged));

        /// <summary>
        /// Gets or sets the Value property. This property value is the binary value that is displayed by the UserControl.
        /// </summary>
        [Description("The value whose bits are displayed.")]
        [Category("Data")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public ulong Value
        {
            get { return (ulong)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// ValuePropertyChanged callback that updates the BitBoxes when the Value property changes.
        /// </summary>
        private static void OnValuePropertyChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            // Updates that happen while signal properties are being synchronised do not redraw the
            // bits or recompute Error.
            if ((dependencyObject as ByteBox) is ByteBox
                &&  e.NewValue is ulong value
                && !((ByteBox)dependencyObject).suppressCoercion)
            {
                // GetBytes returns 8 bytes, which matches the 8 BitBoxes one to one.
                byte[] bytes = BitConverter.GetBytes(value);
                if (!BitConverter.IsLittleEndian)
                {
                    // Ensure that the bytes are in the right order for Intel/Motorola
                    bytes = ReverseBytes(bytes);
                }
                
                // Update each BitBox with a data byte from the Value array
                for (int byteIndex = 0; byteIndex < bytes.Length; byteIndex++)
                {
                    ((ByteBox)dependencyObject).bitBoxes[byteIndex].Value = bytes[byteIndex];
                }

                ((ByteBox)dependencyObject).BeginInvokeWriteSignalProperties();
                ((ByteBox)dependencyObject).Error = (((ByteBox)dependencyObject).Value & ((ByteBox)dependencyObject).ReservedValue) != 0; ;
            }
        }

        private void BeginInvokeWriteSignalProperties()
        {
            if (this.CanSignal != null)
            {
                // Writing back to the signal is deferred so the current property-change and
                // coercion callbacks finish first. The signal is checked again because it may be
                // cleared before the dispatcher runs this.
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(delegate ()
                {
                    if (this.CanSignal != null)
                    {
                        // suppressCoercion stays set while writing, so PropertyChanged events
                        // raised by the signal do not feed back into this control. The previous
                        // flag value is restored, not cleared, so nested calls keep it set.
                        bool suppress = this.suppressCoercion;
                        this.suppressCoercion = true;
                        // The casts to byte assume DLC, StartBit and DataLength are already inside
                        // their validated ranges (1-8, 0-63, 1-64), so no truncation happens.
                        this.CanSignal.DataLengthCode = (byte)this.DLC;
                        this.CanSignal.DataFormat = this.DataFormat;
                        this.CanSignal.ByteOrder = this.ByteOrder;
                        this.CanSignal.StartBit = (byte)this.StartBit;
                        this.CanSignal.Length = (byte)this.DataLength;
                        this.CanSignal.IsExtended = this.IsExtended;
                        this.CanSignal.Identifier = this.Identifier;
                        this.suppressCoercion = suppress;
                    }
                }));
            }
        }

        /// <summary>
        /// Identifies the ReservedValue dependency property.
        /// </summary>
        public static readonly DependencyProperty ReservedValueProperty =
            DependencyProperty.Register("ReservedValue", typeof(ulong), typeof(ByteBox),
            new FrameworkPropertyMetadata((ulong)0, FrameworkPropertyMetadataOptions.None, OnReservedValuePropertyChanged));

        /// <summary>
        /// Gets or sets the ReservedValue property. This property value is the binary value that is displayed as reserved by the UserControl.
        /// </summary>
        [Description("The value whose bits are displayed as reserved.")]
        [Category("Data")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public ulong ReservedValue
        {
            get { return (ulong)GetValue(ReservedValueProperty); }
            set { SetValue(ReservedValueProperty, value); }
        }

        /// <summary>
        /// ReservedValuePropertyChanged callback that updates the BitBoxes when the ReservedValue property changes.
        /// </summary>
        private static void OnReservedValuePropertyChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            if ((dependencyObject as ByteBox) is ByteBox
                && e.NewValue is ulong value
                && !((ByteBox)dependencyObject).suppressCoercion)
            {
                byte[] bytes = BitConverter.GetBytes(value);
                if (!BitConverter.IsLittleEndian)
                {
                    // Ensure that the bytes are in the right order for Intel/Motorola
                    bytes = ReverseBytes(bytes);
                }

                // Update each BitBox with a data byte from the ReservedValue array
                for (int byteIndex = 0; byteIndex < bytes.Length; byteIndex++)
                {
                    ((ByteBox)dependencyObject).bitBoxes[byteIndex].ReservedValue = bytes[byteIndex];
                }

                ((ByteBox)dependencyObject).Error = (((ByteBox)dependencyObject).Value & ((ByteBox)dependencyObject).ReservedValue) != 0;
            }
        }

        /// <summary>
        /// Identifies the CanSignal dependency property.
        /// </summary>
        public static readonly DependencyProperty CanSignalProperty =
            DependencyProperty.Register("CanSignal", typeof(ICanSignal), typeof(ByteBox),
            new FrameworkPropertyMetadata((ICanSignal)null, FrameworkPropertyMetadataOptions.None, OnCanSignalPropertyChanged));

        /// <summary>
        /// Gets or sets the CanSignal property. This property value is the edited CAN signal.
        /// </summary>
        [Description("The edited CAN signal.")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public ICanSignal CanSignal
        {
            get { return (ICanSignal)GetValue(CanSignalProperty); }
            set { SetValue(CanSignalProperty, value); }
        }

        /// <summary>
        /// CanSignalPropertyChanged callback.
        /// </summary>
        private static void OnCanSignalPropertyChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            if (!((dependencyObject as ByteBox) is ByteBox byteBox))
            {
                return;
            }

            // Unsubscribing from the old signal stops a replaced signal from still driving this
            // control.
            if (e.OldValue is INotifyPropertyChanged oldSignal)
            {
                // Remove the event from the old signal.
                oldSignal.PropertyChanged -= byteBox.OnCanSignalChanged;
            }

            if (!(e.NewValue is ICanSignal newSignal))
            {
                return;
            }

            // Add an event to the new signal.
            (newSignal as INotifyPropertyChanged).PropertyChanged += byteBox.OnCanSignalChanged;

            // Update bitbox control.
            byteBox.ReadCanSignalProperties(newSignal);
        }

        /// <summary>
        /// CanSignal Property Changed event - used to update ByteBoxes when the CAN signal changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCanSignalChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!this.suppressCoercion)
            {
                // Flag set: assignments below are copies from the signal and must not be coerced
                // or written back to it.
                bool suppress = this.suppressCoercion;
                this.suppressCoercion = true;

                bool update = false;
                if (string.Equals(e.PropertyName, "DataLengthCode"))
                {
                    this.DLC = this.CanSignal.DataLengthCode;
                    this.UpdateByteBoxEnabledStates();
                }
                else if (string.Equals(e.PropertyName, "DataFormat"))
                {
                    this.DataFormat = this.CanSignal.DataFormat;
                    // Only changes that affect the selected bits force Value to be recomputed. DLC
                    // and identifier changes do not.
                    update = true;
                }
                else if (string.Equals(e.PropertyName, "ByteOrder"))
                {
                    this.ByteOrder = this.CanSignal.ByteOrder;
                    update = true;
                }
                else if (string.Equals(e.PropertyName, "StartBit"))
                {
                    this.StartBit = this.CanSignal.StartBit;
                    update = true;
                }
                else if (string.Equals(e.PropertyName, "Length"))
                {
                    this.DataLength = this.CanSignal.Length;
                    update = true;
                }
                else if (string.Equals(e.PropertyName, "IsExtended"))
                {
                    this.IsExtended = this.CanSignal.IsExtended;
                }
                else if (string.Equals(e.PropertyName, "Identifier"))
                {
                    this.Identifier = this.CanSignal.Identifier;
                }

                this.suppressCoercion = suppress;

                if (update)
                {
                    // The flag has already been restored, so SetCurrentValue runs the normal Value
                    // callback, which redraws and writes back asynchronously.
                    ulong value = (ulong)(this.CanSignal != null ? this.ComputeValue() : 0);
                    this.SetCurrentValue(ByteBox.ValueProperty, value);
                }
            }
        }

        /// <summary>
        /// Reads the ICanSignal properties and synchronises the controls properties with the underlying CanSignal properties.
        /// </summary>
        private void ReadCanSignalProperties(ICanSignal signal)
        {
            // Re-entrant calls during synchronisation are ignored.
            if (this.suppressCoercion)
            {
                return;
            }

            bool suppress = this.suppressCoercion;
            this.suppressCoercion = true;

            if (signal != null)
            {
                this.DLC = signal.DataLengthCode;
                this.UpdateByteBoxEnabledStates();
                this.DataFormat = signal.DataFormat;
                this.ByteOrder = signal.ByteOrder;
                this.StartBit = signal.StartBit;
                this.DataLength = signal.Length;
                this.IsExtended = signal.IsExtended;
                this.Identifier = signal.Identifier;
            }

            this.suppressCoercion = suppress;

            // Value is recomputed after the flag is restored, so the bit display follows the newly
            // read layout.
            ulong value = (ulong)(this.CanSignal != null ? this.ComputeValue() : 0);
            this.SetCurrentValue(ByteBox.ValueProperty, value);
        }

        /// <summary>
        /// Identifies the ReservedSignal dependency property.
        /// </summary>
        public static readonly DependencyProperty ReservedSignalProperty =
            DependencyProperty.Register("ReservedSignal", typeof(ICanSignal), typeof(ByteBox),
            new FrameworkPropertyMetadata((ICanSignal)null, FrameworkPropertyMetadataOptions.None, OnReservedSignalPropertyChanged));

        /// <summary>
        /// Gets or sets the ReservedSignal property. This property value is the reserved CAN signal.
        /// </summary>
        [Description("The edited Reserved signal.")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public ICanSignal ReservedSignal
        {
            get { return (ICanSignal)GetValue(ReservedSignalProperty); }
            set { SetValue(ReservedSignalProperty, value); }
        }

        /// <summary>
        /// ReservedSignalPropertyChanged callback.
        /// </summary>
        private static void OnReservedSignalPropertyChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            if (!((dependencyObject as ByteBox) is ByteBox byteBox))
            {
                return;
            }
                        
            if (e.OldValue is INotifyPropertyChanged oldSignal)
            {
                // Remove the event from the old signal.
                oldSignal.PropertyChanged -= byteBox.OnReservedSignalChanged;
            }

            if (!(e.NewValue is ICanSignal newSignal))
            {
                // When the reserved signal is cleared, the reserved mask is cleared and the Error
                // flag is recomputed.
                byteBox.ReservedValue = 0;
                return;
            }

            // Add an event to the new signal.
            (newSignal as INotifyPropertyChanged).PropertyChanged += byteBox.OnReservedSignalChanged;

            // Update bitbox control.
            byteBox.ReservedValue = ComputeValue((ushort)newSignal.StartBit, (ushort)newSignal.Length, newSignal.ByteOrder);
        }

        /// <summary>
        /// ReservedSignal Property Changed event - used to update ByteBoxes when the reserved signal changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnReservedSignalChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!this.suppressCoercion)
            {
                bool suppress = this.suppressCoercion;
                this.suppressCoercion = true;

                bool update = false;
                if (this.ReservedSignal != null)
                {
                    // Only the layout-related properties are mirrored from the reserved signal.
                    // Its start bit and length take effect through the recompute below.
                    if (string.Equals(e.PropertyName, "DataLengthCode"))
                    {
                        this.DLC = this.ReservedSignal.DataLengthCode;
                        this.UpdateByteBoxEnabledStates();
                    }
                    else if (string.Equals(e.PropertyName, "StartBit") || string.Equals(e.PropertyName, "Length"))
                    {
                        update = true;
                    }
                    else if (string.Equals(e.PropertyName, "DataFormat"))
                    {
                        this.DataFormat = this.ReservedSignal.DataFormat;
                        update = true;
                    }
                    else if (string.Equals(e.PropertyName, "ByteOrder"))
                    {
                        this.ByteOrder = this.ReservedSignal.ByteOrder;
                        update = true;
                    }
                }
                else
                {
                    // To clear the value updates will be required.
                    update = true;
                }

                this.suppressCoercion = suppress;

                if (update)
                {
                    // The reserved mask is computed with the reserved signal's own start bit,
                    // length and byte order, independent of the edited signal.
                    ulong reservedValue = (ulong)(this.ReservedSignal != null ? ComputeValue((ushort)this.ReservedSignal.StartBit, (ushort)this.ReservedSignal.Length, this.ReservedSignal.ByteOrder) : 0);
                    this.SetCurrentValue(ByteBox.ReservedValueProperty, reservedValue);
                }
            }
        }
        #endregion

        #region CAN SIGNAL PROPERTIES
        /// <summary>
        /// Identifies the StartBit dependency property.
        /// </summary>
        public static readonly DependencyProperty StartBitProperty =
            DependencyProperty.Register("StartBit", typeof(int), typeof(ByteBox),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnStartBitPropertyChanged, CoerceStartBitProperty), ValidateStartBit);

        /// <summary>
        /// Gets or sets the StartBit property. This property value is the bit index at which the CAN signal starts in the CAN message data (0-63).
        /// </summary>
        [Description("0-based bit index at which the data starts")]
        [Category("Data")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int StartBit
        {
            get { return (int)GetValue(StartBitProperty); }
            set { SetValue(StartBitProperty, value); }
        }

        /// <summary>
        /// StartBitProperty validation callback.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool ValidateStartBit(object value)
        {
            // Values outside 0-63 are rejected with an exception before coercion runs.
            return value is int && ((int)value >= 0) && ((int)value <= 63);
        }

        /// <summary>
        /// StartBitPropertyChanged callback.
        /// </summary>
        private static void OnStartBitPropertyChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            if((dependencyObject as ByteBox) is ByteBox byteBox)
                if (e.NewValue is int)
                    if(!byteBox.suppressCoercion)
                    {
                        byteBox.SetCurrentValue(ByteBox.ValueProperty, byteBox.ComputeValue());
                        byteBox.BeginInvokeWriteSignalProperties();
                    }
        }

        /// <summary>
        /// StartBitProperty coercion callback. This callback will cause the StartBit 
        /// to be coerced so that the DataLength number of bits fits within the 64 bit CAN message.
        /// </summary>
        private static object CoerceStartBitProperty(DependencyObject dependencyObject,
            object value)
        {
            int newValue;

            // Non-ByteBox targets or non-int values are coerced to 0.
            if ((dependencyObject as ByteBox) is ByteBox byteBox && value is int)
            {
                newValue = (int)value;
            }
            else
            {
                return 0;
            }

            // While properties are being copied from or to the signal, values pass through
            // unchanged, so loaded settings are never rearranged.
            if (byteBox.suppressCoercion)
            {
                return newValue;
            }

            if (byteBox.ByteOrder == ByteOrder.LittleEndian)
            {
                // The bit order is flipped for start bit when using a little endian (Intel) signal layout.

                // Get the LESB, add the length and ensure that it is within the bits of each byte.
                int reverseBit = ReverseBits(newValue);

                bool byteOverflow = false;
                // Moving the start bit down or keeping it in little-endian layout: if the bits
                // mirrored below it within its byte cannot hold DataLength bits, snap to the
                // lowest start bit that can (ReverseBits(DataLength - 1)), or else keep the
                // current start bit.
                if (newValue <= byteBox.StartBit)
                {
                    if (reverseBit < byteBox.DataLength)
                    {
                        int reverseEnd = ReverseBits(byteBox.DataLength - 1);
                        // Example with DataLength 10: reverseEnd = ReverseBits(9) = 14. Any
                        // current start bit above 14 counts as overflow and is replaced by 14.
                        byteOverflow = reverseEnd < byteBox.StartBit;

                        if(byteOverflow)
                        {
                            newValue = reverseEnd;
                        }
                        else
                        {
                            newValue = byteBox.StartBit;
                        }
                    }
                }
                else if (newValue > byteBox.StartBit)
                {
                    // Moving the start bit up in little-endian layout: if the remaining bits
                    // cannot hold the signal, jump to bit 7 of the next byte in mirrored order. If
                    // no next byte exists, keep the current start bit.
                    if (reverseBit < byteBox.DataLength - 1)
                    {
                        int reverseByteIndex = reverseBit / 8 + 1;

                        if (reverseByteIndex < byteBox.bitBoxes.Length)
                        {
                            reverseBit = 8 * reverseByteIndex + 7;
                            newValue = ReverseBits(reverseBit);
                        }
                        else
                        {
                            // Keep the old start bit.
                            newValue = byteBox.StartBit;
                        }
                    }
                }
            }
            else
            {
                // Big-endian signals grow upward from the start bit, so the start bit is capped at
                // 64 - DataLength. Example: length 16 allows start bits up to 48.
                int maxStartBit = 64 - byteBox.DataLength;
                if (newValue > maxStartBit)
                    newValue = maxStartBit;
            }

            // A value changed during coercion is re-applied asynchronously. This lets the two-way
            // binding and the CanSignal see the coerced start bit and not the requested one.
            if (newValue != (int)value && byteBox.IsLoaded)
            {
                // Take care not to update the property during callbacks.
                // Updating the property from these callbacks can cause the property
                // value to not update the subsequent bound property values because
                // the Coerce callback stops. This meeans that the UI is updated but
                // the underlying CanSignal is not.
                Action action = new Action(() => { byteBox.StartBit = byteBox.StartBit; });
                Dispatcher.CurrentDispatcher.BeginInvoke(action);
            }

            return newValue;
        }

        /// <summary>
        /// Identifies the DataLength dependency property.
        /// </summary>
        public static readonly DependencyProperty DataLengthProperty =
            DependencyProperty.Register("DataLength", typeof(int), typeof(ByteBox),
            new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnDataLengthPropertyChanged), ValidateDataLength);

        /// <summary>
        /// Gets or sets the DataLength property. This property value is the number of data bits in the CAN signal.
        /// </summary>
        [Description("Number of data bits")]
        [Category("Data")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int DataLength
        {
            get { return (int)GetValue(DataLengthProperty); }
            set { SetValue(DataLengthProperty, value); }
        }

        /// <summary>
        /// DataLength validation callback.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool ValidateDataLength(object value)
        {
            return value is int && ((int)value >= 1) && ((int)value <= 64);
        }

        /// <summary>
        /// DataLengthPropertyChanged callback.
        /// </summary>
        private static void OnDataLengthPropertyChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            if ((dependencyObject as ByteBox) is ByteBox byteBox 
                && e.NewValue is int 
                && !((ByteBox)dependencyObject).suppressCoercion)
            {
                // Reset StartBit if it's incompatible with the new DataLength.
                int newDataLength = (int)e.NewValue;
                int newStartBit = byteBox.StartBit;
                if(byteBox.ByteOrder == ByteOrder.LittleEndian)
                {
                    // The start bit is mirrored into the byte-reversed layout before the length
                    // check and mirrored back afterwards. ReverseBytes(int) is its own inverse.
                    newStartBit = ReverseBytes(newStartBit);
                }

                // The check uses >= 64, so a signal that ends exactly on bit 63 is still moved:
                // start 48 with length 16 becomes 48 again. Only larger sums actually move it.
                if ((newStartBit + newDataLength) >= 64)
                {
                    newStartBit = 64 - newDataLength;
                }

                if (byteBox.ByteOrder == ByteOrder.LittleEndian)
                {
                    newStartBit = ReverseBytes(newStartBit);
                }

                // This is set through the CLR setter, so StartBit coercion and its change callback
                // run. That callback recomputes Value as well.
                byteBox.StartBit = newStartBit;

                byteBox.SetCurrentValue(ByteBox.ValueProperty, byteBox.ComputeValue());
                byteBox.BeginInvokeWriteSignalProperties();
            }
        }

        /// <summary>
        /// Identifies the DLC dependency property.
        /// </summary>
        public static readonly DependencyProperty DLCProperty =
            DependencyProperty.Register("DLC", typeof(int), typeof(ByteBox),
            new FrameworkPropertyMetadata(8, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnDLCPropertyChanged), ValidateDLC);

        /// <summary>
        /// Gets or sets the DLC (Data Length Code) property. This property value represents 
        /// the bytes of data to be displayed on the form, as CAN signals can only fill one or more bytes (1 to 8). 
        /// Allowable values are 1 to 8 bytes.
        /// </summary>
        [Description("Data Length Code - number of bytes of data (1-8)")]
        [Category("Data")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int DLC
        {
            get { return (int)GetValue(DLCProperty); }
            set { SetValue(DLCProperty, value); }
        }

        /// <summary>
        /// DLC validation callback.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool ValidateDLC(object value)
        {
            return value is int && ((int)value >= 1) && ((int)value <= 8);
        }

        /// <summary>
        /// DLCPropertyChanged callback.
        /// </summary>
        private static void OnDLCPropertyChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            if ((dependencyObject as ByteBox) is ByteBox byteBox
                && e.NewValue is int
                && !((ByteBox)dependencyObject).suppressCoercion)
            {
                byteBox.UpdateByteBoxEnabledStates();

                byteBox.BeginInvokeWriteSignalProperties();
            }
        }

        /// <summary>
        /// Identifies the ByteOrder dependency property.
        /// </summary>
        public static readonly DependencyProperty ByteOrderProperty =
            DependencyProperty.Register("ByteOrder", typeof(ByteOrder), typeof(ByteBox),
            new FrameworkPropertyMetadata(ByteOrder.LittleEndian, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnByteOrderPropertyChanged));

        /// <summary>
        /// Gets or sets the ByteOrder property. This property value determines whether the ByteBoxes should be displayed in
        /// Intel or Motorola (or both) formats.
        /// </summary>
        [Description("Byte order: little-endian (Intel) or big-endian (Motorola)")]
        [Category("Data")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public ByteOrder ByteOrder
        {
            get { return (ByteOrder)GetValue(ByteOrderProperty); }
            set { SetValue(ByteOrderProperty, value); }
        }

        /// <summary>
        /// ByteOrderPropertyChanged callback.
        /// </summary>
        private static void OnByteOrderPropertyChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            ByteBox byteBox = (dependencyObject as ByteBox);
            if (byteBox != null
                && e.NewValue is ByteOrder byteOrder
                && !byteBox.suppressCoercion)
            {
                int newStartBit = byteBox.StartBit;
                // Ensure that the data fits within the byte boundaries.
                int reverseBit = ReverseBits(newStartBit);
                // Only little-endian layout is adjusted. When the bits mirrored below the start
                // bit in its byte are fewer than DataLength, the start bit snaps to
                // ReverseBits(DataLength - 1).
                if(byteBox.ByteOrder == ByteOrder.LittleEndian &&
                    reverseBit < byteBox.DataLength )
                {
                    newStartBit = ReverseBits(byteBox.DataLength - 1);
                }

                // The callback function to be invoked when operation finished
                Action action = new Action(() => {
                    byteBox.StartBit = newStartBit;
                    byteBox.SetCurrentValue(ByteBox.ValueProperty, byteBox.ComputeValue());
                    byteBox.BeginInvokeWriteSignalProperties();
                });

                // Perform the update through a Dispatcher so that
                // the Coerce callbacks can complete.
                Dispatcher.CurrentDispatcher.BeginInvoke(action);
            }
        }

        /// <summary>
        /// Identifies the DataFormat dependency property.
        /// </summary>
        public static readonly DependencyProperty DataFormatProperty =
            DependencyProperty.Register("DataFormat", typeof(DataFormat), typeof(ByteBox),
            new FrameworkPropertyMetadata(DataFormat.Unsigned, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnDataFormatPropertyChanged));

        /// <summary>
        /// Gets or sets the DataFormat property. This property value represents the numeric data type associated with the CAN signal.
        /// </summary>
        [Description("Numeric data type")]
        [Category("Data")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public DataFormat DataFormat
        {
            get { return (DataFormat)GetValue(DataFormatProperty); }
            set { SetValue(DataFormatProperty, value); }
        }

        /// <summary>
        /// DataFormatPropertyChanged callback.
        /// </summary>
        private static void OnDataFormatPropertyChanged(DependencyObject dependencyObject,
                    DependencyPropertyChangedEventArgs e)
        {
            if ((dependencyObject as ByteBox) is ByteBox byteBox && e.NewValue is DataFormat dataFormat
                && !((ByteBox)dependencyObject).suppressCoercion)
            {
                // Prompt update of other properties when format is set from the combobox.
                if(dataFormat == DataFormat.IEEE754_Float32)
                {
                    // Float formats force a fixed bit length. This runs the DataLength callback,
                    // which may move the start bit.
                    byteBox.DataLength = 32;
                }
                else if(dataFormat == DataFormat.IEEE754_Float64)
                {
                    byteBox.DataLength = 64;
                }

                byteBox.SetCurrentValue(ByteBox.ValueProperty, byteBox.ComputeValue());
                byteBox.BeginInvokeWriteSignalProperties();
            }
        }

        /// <summary>
        /// Identifies the Identifier dependency property.
        /// </summary>
        public static readonly DependencyProperty IdentifierProperty =
            DependencyProperty.Register("Identifier", typeof(int), typeof(ByteBox),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIdentifierPropertyChanged, CoerceIdentifierProperty), ValidateIdentifier);

        /// <summary>
        /// Gets or sets the Identifier property. This property value is the unique CAN signal identifier.
        /// </summary>
        [Description("CAN signal identifier (either 11-bit or 29-bit)")]
        [Category("Data")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int Identifier
        {
            get { return (int)GetValue(IdentifierProperty); }
            set { SetValue(IdentifierProperty, value); }
        }

        /// <summary>
        /// Identifier validation callback.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool ValidateIdentifier(object value)
        {
            return value is int && ((int)value >= 0) && ((int)value <= 0x1FFFFFFF);
        }

        /// <summary>
        /// IdentifierProperty coercion callback. This callback will cause the Identifier 
        /// to be coerced bsased on whether the IsExtended and IsExternalCanInputModules properties indicate
        /// 11 or 29 bit precision.
        /// </summary>
        private static object CoerceIdentifierProperty(DependencyObject dependencyObject,
            object value)
        {
            ByteBox byteBox;
            int newValue;

            if ((dependencyObject as ByteBox) is ByteBox && value is int value1)
            {
                byteBox = (ByteBox)dependencyObject;
                newValue = value1;
            }
            else
            {
                return 0;
            }

            if (byteBox.suppressCoercion)
            {
                return newValue;
            }

            // Values below zero are already rejected by ValidateIdentifier, so this branch only
            // matters if validation changes.
            if (newValue < 0)
            {
                newValue = 0;
            }
            else
            {
                // Note: Identifier is a 29 bit field unless it is either an 11 bit identifier.
                if (byteBox.IsExtended || byteBox.IsExternalCanInputModule)
                {
                    // 11 bit maximum (2047) or 29 bit maximum (0x1FFFFFFF)
                    if (newValue > 0x1FFFFFFF)
                    {
                        newValue = 0x1FFFFFFF;
                    }
                }
                if (!byteBox.IsExtended && !byteBox.IsExternalCanInputModule)
                {
                    // 11 bit maximum (2047) or 29 bit maximum (0x1FFFFFFF)
                    if (newValue > 2047)
                    {
                        newValue = 2047;
                    }
                }
            }

            return newValue;
        }
        /// <summary>
        /// IdentifierPropertyChanged callback.
        /// </summary>
        private static void OnIdentifierPropertyChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            if ((dependencyObject as ByteBox) is ByteBox byteBox
                && e.NewValue is int
                && !byteBox.suppressCoercion)
            {
                byteBox.BeginInvokeWriteSignalProperties();
            }
        }

        /// <summary>
        /// Identifies the IsExtended dependency property.
        /// </summary>
        public static readonly DependencyProperty IsExtendedProperty =
            DependencyProperty.Register("IsExtended", typeof(bool), typeof(ByteBox),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsExtendedPropertyChanged));

        /// <summary>
        /// Gets or sets the IsExtended property. True indicates CAN signal extended identifier 
        /// format is used (29-bit), otherwise standard identifier format is used (11-bit).
        /// </summary>
        [Description("True for extended 29-bit format of the CAN signal identifier and false for standard 11-bit format")]
        [Category("Data")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsExtended
        {
            get { return (bool)GetValue(IsExtendedProperty); }
            set { SetValue(IsExtendedProperty, value); }
        }

        /// <summary>
        /// IsExtendedPropertyChanged callback.
        /// </summary>
        private static void OnIsExtendedPropertyChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            if ((dependencyObject as ByteBox) is ByteBox byteBox
                && e.NewValue is bool isExtended
                && !((ByteBox)dependencyObject).suppressCoercion)
            {
                // Force identifier to redraw if 11 bit identifier and it is greater than 
                // the maximum of 2047.
                if (!isExtended && !byteBox.IsExternalCanInputModule
                    && byteBox.Identifier > 2047)
                {
                    // Setting Identifier here goes through coercion, which enforces the same 2047
                    // limit.
                    byteBox.Identifier = 2047;
                }

                byteBox.BeginInvokeWriteSignalProperties();
            }
        }

        /// <summary>
        /// Identifies the IsExternalCanInputModule dependency property.
        /// </summary>
        public static readonly DependencyProperty IsExternalCanInputModuleProperty =
            DependencyProperty.Register("IsExternalCanInputModule", typeof(bool), typeof(ByteBox),
            new FrameworkPropertyMetadata(false, OnIsExternalCanInputModulePropertyChanged));

        /// <summary>
        /// Gets or sets the IsExternalCanInputModule property. True = a CAN02 input module is connected, so 
        /// a 29-bit identifier is allowed.
        /// </summary>
        [Description("True for external CAN02 module")]
        [Category("Data")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsExternalCanInputModule
        {
            get { return (bool)GetValue(IsExternalCanInputModuleProperty); }
            set { SetValue(IsExternalCanInputModuleProperty, value); }
        }

        /// <summary>
        /// IsExternalCanInputModulePropertyChanged callback.
        /// </summary>
        private static void OnIsExternalCanInputModulePropertyChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            if ((dependencyObject as ByteBox) is ByteBox byteBox
                && e.NewValue is bool isExternalCanInputModule
                && !((ByteBox)dependencyObject).suppressCoercion)
            {
                // Force identifier to redraw if 11 bit identifier and it is greater than 
                // the maximum of 2047.
                if (!byteBox.IsExtended && !isExternalCanInputModule
                    && byteBox.Identifier > 2047)
                {
                    byteBox.Identifier = 2047;
                }

                byteBox.BeginInvokeWriteSignalProperties();
            }
        }

        #endregion

        #region CONTROL PROPERTIES

        /// <summary>
        /// Identifies the ByteEnableMask dependency property.
        /// </summary>
        public static readonly DependencyProperty ByteEnableMaskProperty =
            DependencyProperty.Register("ByteEnableMask", typeof(byte), typeof(ByteBox), 
                new FrameworkPropertyMetadata((byte)0xFF, FrameworkPropertyMetadataOptions.None, OnByteEnableMaskPropertyChanged));

        /// <summary>
        /// Gets or sets the ByteEnable mask. This property controls the enabled state of the Byte0 through Byte7
        /// bit text boxes. Setting a bit to 1 will make the corresponding byte enabled, with the least significant
        /// bit representing Byte0, while the most significant bit represents Byte7.
        /// </summary>
        [Description("8-bit mask controlling the enabled state of the displayed 8 BitBoxes.  Setting a bit causes the corresponding byte to be enabled.  Least significant bit controls the leftmost BitBox.")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public byte ByteEnableMask
        {
            get { return (byte)GetValue(ByteEnableMaskProperty); }
            set { SetValue(ByteEnableMaskProperty, value); }
        }

        /// <summary>
        /// ByteEnableMask change callback.
        /// </summary>
        private static void OnByteEnableMaskPropertyChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            ByteBox byteBox = (dependencyObject as ByteBox);
            if (byteBox == null)
                return;

            // Bit n of the mask controls bitBoxes[n], starting from the least significant bit.
            byte maskValue = (byte)e.NewValue;

            byte mask = 0x01;
            foreach (BitBox bitBox in byteBox.bitBoxes)
            {
                if (bitBox != null)
                {
                    bitBox.IsEnabled = ((maskValue & mask) > 0);
                }

                mask <<= 1;
            }
        }

        /// <summary>
        /// Identifies the ByteVisibilityMask dependency property.
        /// </summary>
        public static readonly DependencyProperty ByteVisibilityMaskProperty =
            DependencyProperty.Register("ByteVisibilityMask", typeof(byte), typeof(ByteBox),
                new FrameworkPropertyMetadata((byte)0xFF, FrameworkPropertyMetadataOptions.None, OnByteVisibilityMaskPropertyChanged));

        /// <summary>
        /// Gets or sets the ByteVisibility mask. This property controls the visibility of the Byte0 through Byte7
        /// byte increment/decrement boxes. Setting a bit to 1 will make the corresponding byte visible, while
        /// setting a bit to 0 will hide the Byte box. The least significant
        /// bit represents Byte0, while most significant bit represents Byte[NumberofByteBoxes-1].
        /// </summary>
        [Description("8-bit mask controlling visiblity of the 8 displayed BitBoxes.  Setting a bit causes the corresponding byte to be displayed.  Least significant bit controls the leftmost BitBox.")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public byte ByteVisibilityMask
        {
            get { return (byte)GetValue(ByteVisibilityMaskProperty); }
            set { SetValue(ByteVisibilityMaskProperty, value); }
        }

        /// <summary>
        /// Byte Visibility mask change callback.
        /// </summary>
        private static void OnByteVisibilityMaskPropertyChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            ByteBox byteBox = (dependencyObject as ByteBox);
            if (byteBox == null)
                return;

            byte maskValue = (byte)e.NewValue;

            byte mask = 0x01;
            foreach (BitBox bitBox in byteBox.bitBoxes)
            {
                if (bitBox != null)
                {
                    // Hidden, not Collapsed, so hidden bytes keep their space and the grid layout
                    // does not shift.
                    bitBox.Visibility = ((maskValue & mask) > 0) ? Visibility.Visible : Visibility.Hidden;
                }

                mask <<= 1;
            }
        }

        /// <summary>
        /// Identifies the Error dependency property.
        /// </summary>
        public static readonly DependencyProperty ErrorProperty =
            DependencyProperty.Register("Error", typeof(bool), typeof(ByteBox),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Gets or sets the Error property. Value is set to true to indicate that the 
        /// edited signal overlaps the reserved field.
        /// </summary>
        [Description("Error, set to true when the edited signal overlaps the reserved bits")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool Error
        {
            get { return (bool)GetValue(ErrorProperty); }
            set { SetValue(ErrorProperty, value); }
        }
        #endregion

        #region EVENT HANDLERS
        /// <summary>
        /// Loaded event handler. Performs the update of the UserControl value at time of being loaded. 
        /// This removes any startup delay when the calculation 
        /// is only performed when the Value Of the control changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The handler detaches itself, so the initial computation runs once even if the
            // control is loaded again.
            Loaded -= OnLoaded;

            // Value and ReservedValue are recomputed from the current properties at load time, so
            // the display is correct before any property changes.
            this.SetCurrentValue(ByteBox.ValueProperty, this.ComputeValue());

            ulong reservedValue = (ulong)(this.ReservedSignal != null ? ComputeValue((ushort)this.ReservedSignal.StartBit, (ushort)this.ReservedSignal.Length, this.ReservedSignal.ByteOrder) : 0);
            this.SetCurrentValue(ByteBox.ReservedValueProperty, reservedValue);
        }

        #endregion

        #region HELPER FUNCTIONS
        /// <summary>
        /// Calculates the binary value for the ByteBox given the current StartBit, Data Length and ByteOrder properties.
        /// </summary>
        /// <returns>The binary value of the selected bits</returns>
        private ulong ComputeValue()
        {
            return ComputeValue((ushort)this.StartBit, (ushort)this.DataLength, this.ByteOrder);
        }

        // DLC enables the first DLC byte boxes and disables the rest. ByteEnableMask writes the
        // same IsEnabled flags, so whichever changed last wins.
        private void UpdateByteBoxEnabledStates()
        {
            for (int index = 0; index < this.bitBoxes.Length; index++)
            {
                if (this.bitBoxes[index] != null)
                {
                    this.bitBoxes[index].IsEnabled = index < this.DLC;
                }
            }
        }

        /// <summary>
        /// Calculates the binary value for the ByteBox given the input start bit, data length and ByteOrder properties.
        /// </summary>
        /// <param name="startBit">CAN signal start bit index.</param>
        /// <param name="dataLength">CAN signal data length in bits.</param>
        /// <param name="byteOrder">CAN signal byte order.</param>
        /// <returns>The binary value of the bits.</returns>
        private static ulong ComputeValue(int startBit, int dataLength, ByteOrder byteOrder)
        {
            // Any exception while building the mask is swallowed and yields 0, so a bad start bit
            // or length shows an empty selection rather than failing the binding.
            try
            {
                if (byteOrder == ByteOrder.LittleEndian)
                {
                    // Little-endian start bits are mirrored by byte index only (bit 16 becomes 48,
                    // bit 3 becomes 59), so the mask is built in a flipped byte layout and flipped
                    // back at the end.
                    startBit = ReverseBytes(startBit);
                }

                // Due to rounding this calculation will always have to be done.
                int endBit = (startBit + dataLength) - 1;
                byte[] bytes = new byte[8];
                
                int startByteIndex = startBit / 8;
                int endByteIndex = endBit / 8;

                for (int byteIndex = startByteIndex; byteIndex <= endByteIndex; ++byteIndex)
                {
                    // Bytes past index 7 are skipped, so a signal that runs off the end of the
                    // message is clipped to the eight data bytes instead of throwing.
                    if (byteIndex < bytes.Length)
                    {
                        if (byteIndex == startByteIndex)
                        {
                            // Create a byte which has startBit to end bit set to 1.
                            // AND with BitBox data byte to get the selected bits.
                            bytes[byteIndex] = SetBits(startBit % 8, endByteIndex > startByteIndex ? 7 : endBit % 8);
                        }
                        else if (byteIndex == endByteIndex)
                        {
                            // AND with BitBox data byte to get the selected bits.
                            bytes[byteIndex] = SetBits(0, endBit % 8);
                        }
                        else
                        {
                            // Bytes strictly between the first and last byte are fully covered by
                            // the signal.
                            bytes[byteIndex] = 0xff;
                        }
                    }
                }

                // Reversing the array undoes the byte mirroring applied to the start bit, so the
                // mask lines up with the displayed data bytes.
                if (byteOrder == ByteOrder.LittleEndian)
                {
                    // Pad with zeros in key places before data.
                    // eg if the CanSignal is start bit 16, Data Length 32 then
                    // first byte 0 will be 00000000
                    // second byte 1 will be 00000000 as 
                    // it spans a full byte - (16 + 32) - 3*8 = 0
                    // thrid byte 2 will be 11111111
                    // fourth byte 3 will be 11100000 as  
                    // This will AND correctly with the CanByte data which will read
                    // 5 bytes LSB to MSB as
                    // CanByte[0][7] CanByte[0][6] ... CanByte[0][0]
                    // CanByte[1][7] CanByte[1][6] ... CanByte[1][0]
                    // CanByte[2][7] CanByte[2][6] ... CanByte[2][0]
                    // CanByte[3][7] CanByte[3][6] CanByte[3][5] 0         0         0         0         0
                    // CanByte[4][7] CanByte[4][6] CanByte[4][5] CanByte[4][4] CanByte[4][3] CanByte[4][2] CanByte[4][1] CanByte[4][0]
                    bytes = ReverseBytes(bytes);
                }

                // Value will be LSB first so read in a LSB-First order to get proper byte order.
                return BitConverter.ToUInt64(bytes, 0);
            }
            catch
            {
                return 0;
            }
        }

        // Sets all bits between startBit and endBit inclusive.
        static byte SetBits(int startBitIndex, int endBitIndex)
        {
            byte result = 0;

            // Bits startBitIndex through endBitIndex are set inclusively. SetBits(0, 7) gives
            // 0xFF; if start is greater than end the result is 0.
            for (int bitIndex = startBitIndex; bitIndex <= endBitIndex; bitIndex++)
                result |= (byte)(1 << bitIndex);

            return result;
        }

        /// <summary>
        /// Reverses a byte array.
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        static byte[] ReverseBytes(byte[] bytes)
        {
            byte tempByte;
            int endIndex = bytes.Length - 1;
            // The array is reversed in place and the same array is returned, so callers see their
            // array changed.
            for (int i = 0; i < bytes.Length / 2; i++)
            {
                tempByte = bytes[i];
                bytes[i] = bytes[endIndex];
                bytes[endIndex] = tempByte;
                endIndex--;
            }

            return bytes;
        }

        /// <summary>
        /// Reverses the byte index of a start bit location.
        /// </summary>
        /// <param name="startBit"></param>
        /// <returns></returns>
        static int ReverseBytes(int startBit)
        {
            // Keeps the bit within its byte and mirrors the byte index: 10 (byte 1, bit 2) becomes
            // 58 (byte 6, bit 2).
            int bit = startBit % 8;
            int byteIndex = startBit / 8;
            byteIndex = 7 - byteIndex;
            return (byteIndex * 8) + bit;
        }

        /// <summary>
        /// Reverses the bits of an n byte start bit location.
        /// </summary>
        /// <param name="startBit"></param>
        /// <returns></returns>
        static int ReverseBits(int startBit)
        {
            // Keeps the byte and mirrors the bit within it: 10 (byte 1, bit 2) becomes 13.
            int byteIndex = startBit / 8;
            int bit = startBit % 8;
            return (byteIndex * 8) + (7 - bit);
        }
        #endregion
                
        #region METHODS
        /// <summary>
        /// Arranges the BitBoxes in the available space, where Width is the smallest of either the actual UserControl Width, 
        /// or the desired width of the data bytes in BitBox Format.
        /// </summary>
        /// <param name="arrangeBounds">The available space</param>
        /// <returns>The actual space consumed by the UserControl</returns>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // 44 = 6*7+2.The first bitbox start X pos is +6 for every widening and second is +2 and diff between 
            // start pos for remaining bitboxes are +7
            // 64 = 8*8. 8 bitboxes(one for each bit)
            double noOfBits = Math.Max(0d, Math.Floor(((arrangeBounds.Width - 44d) / 64d) - 1));
            // The arranged width is rounded down to the width actually used by those bits, so the
            // leftover pixels are not handed to the panel.
            double boundedWidth = ((noOfBits + 1) * 64) + 44;

            // Set the bit width for each byte
            foreach (BitBox box in this.bitBoxes)
            {
                box.BitWidth = noOfBits;
            }

            return base.ArrangeOverride(new Size(boundedWidth, arrangeBounds.Height));
        }
        #endregion
    }
}
