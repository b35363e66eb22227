/*
 * Holds an editable pending copy of a CAN signal's fields, so a bound form can change them without
 * touching the selected signal until they are saved. Assigning SelectedSignal copies its values
 * into the Pending properties through InitialiseEditableFieldValues. SaveEditableFieldValues
 * writes them back and is protected, for derived controls to call. Some Pending setters also
 * recompute limits for binding, such as the highest identifier, start bit and signal length, and
 * every setter raises PropertyChanged. IsPendingStateValid combines the identifier, bit layout,
 * scaling, name and multiplexing checks into one answer.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Melmevo.DataSource;
using Melmevo.Utilities;

namespace Melmevo.WPF.Controls.CAN.Composite.LegacyCanSignal
{
    /// <summary>
    /// Used to edit the properties of <see cref="CanSignal"/> classes.
    /// </summary>
    public class LegacyCanSignalControlBase : UserControl, INotifyPropertyChanged
    {
        #region Dependency property declarations

        /// <summary>
        /// The change callback reloads the pending fields whenever a different non-null signal is
        /// assigned; WPF raises no callback when the same instance is assigned again.
        /// </summary>
        public static readonly DependencyProperty SelectedSignalProperty = DependencyProperty.Register("SelectedSignal", typeof(CanSignal), typeof(LegacyCanSignalControlBase),
            new PropertyMetadata(SelectedSignalChanged));

        /// <summary>
        /// The default collection is created once with the metadata, so every control that never
        /// sets KnownSignals reads the same instance.
        /// </summary>
        public static readonly DependencyProperty KnownSignalsProperty = DependencyProperty.Register("KnownSignals", typeof(ObservableCollection<ICanSignal>),
            typeof(LegacyCanSignalControlBase), new PropertyMetadata(new ObservableCollection<ICanSignal>()));

        /// <summary>
        /// No default is given in metadata, so the value is false until set.
        /// </summary>
        public static readonly DependencyProperty ShowMessagePropertiesProperty = DependencyProperty.Register("ShowMessageProperties", typeof(bool),
            typeof(LegacyCanSignalControlBase));

        /// <summary>
        /// Defaults to every value of DataFormat; like KnownSignals, this default list is one
        /// instance shared by all controls that do not set their own.
        /// </summary>
        public static readonly DependencyProperty AllowedDataFormatsProperty = DependencyProperty.Register("AllowedDataFormats", typeof(ObservableCollection<DataFormat>),
            typeof(LegacyCanSignalControlBase), new PropertyMetadata(new ObservableCollection<DataFormat>(Enum.GetValues(typeof(DataFormat)).Cast<DataFormat>())));

        /// <summary>
        /// Defaults to every value of ByteOrder, again as one shared list.
        /// </summary>
        public static readonly DependencyProperty AllowedByteOrdersProperty = DependencyProperty.Register("AllowedByteOrders", typeof(ObservableCollection<ByteOrder>),
            typeof(LegacyCanSignalControlBase), new PropertyMetadata(new ObservableCollection<ByteOrder>(Enum.GetValues(typeof(ByteOrder)).Cast<ByteOrder>())));
        #endregion

        #region Strongly typed properties

        public Melmevo.DataSource.CanSignal SelectedSignal
        {
            get { return (Melmevo.DataSource.CanSignal)GetValue(SelectedSignalProperty); }
            set { SetValue(SelectedSignalProperty, value); }
        }

        private static void SelectedSignalChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A null new value is skipped, because InitialiseEditableFieldValues reads
            // SelectedSignal without a null check.
            LegacyCanSignalControlBase control = d as LegacyCanSignalControlBase;

            if (control != null && e.NewValue != null)
            {
                //We want to copy all of the properties in the canSignal
                //onto our local copy of it that we will edit and make changes to
                //but not modify the actual selected message
                control.InitialiseEditableFieldValues();
            }
        }

        public ObservableCollection<ICanSignal> KnownSignals
        {
            get { return (ObservableCollection<ICanSignal>)GetValue(KnownSignalsProperty); }
            set { SetValue(KnownSignalsProperty, value); }
        }

        /// <summary>
        /// Limits for binding, recomputed by the PendingIsExtended and PendingDataLengthCode
        /// setters rather than loaded from the signal.
        /// </summary>
        private int maximumMessageIdentifier;
        private int maximumStartBit;
        private int maximumSignalLength;
        /// <summary>
        /// Starts at 1 and the constructor leaves it there, so before any signal is loaded a
        /// big-endian layout is checked with a length of 1.
        /// </summary>
        private int pendingSignalLength = 1;

        /// <summary>
        /// Editable copies of the selected signal's fields, each written through its matching
        /// property so change notifications fire.
        /// </summary>
        private bool pendingIsExtended;
        private int pendingMessageId;
        private string pendingSignalName;
        private string pendingSignalUnits;
        private double pendingScale;
        private double pendingOffset;
        private double pendingMinimum;
        private double pendingMaximum;
        private byte pendingDataLengthCode;
        private bool pendingSignalLengthReadOnly;
        private int pendingStartBit;
        private ByteOrder pendingByteOrder;
        private DataFormat pendingDataFormat;
        private Melmevo.DataSource.MultiplexorType pendingSignalType;
        /// <summary>
        /// The multiplexor value is loaded from and saved to the signal, but the multiplexor signal
        /// reference is not part of the load or the save.
        /// </summary>
        private float? pendingMultiplexorValue;
        private ICanSignal pendingMultiplexorSignal;

        public LegacyCanSignalControlBase()
        {
            // Goes through the setter, so MaximumStartBit is 63 and MaximumSignalLength is 64
            // before any signal is loaded.
            PendingDataLengthCode = 8;
        }

        public bool IsPendingStateValid()
        {
            // The checks run left to right and stop at the first failure; a null or empty name
            // fails.
            return IsPendingIdValid()
                && AreAllBytesInSignalEnabled()
                && IsMinimumValueWithinBounds()
                && !string.IsNullOrEmpty(PendingSignalName)
                && IsSignalTypeSettingValid();
        }

        private bool IsPendingIdValid()
        {
            // Zero and negative identifiers fail in both modes. The upper bounds are the 29-bit
            // extended and 11-bit standard CAN ranges, one above MaximumMessageIdentifier, so 2047
            // passes and 2048 fails when not extended.
            if (PendingMessageId <= 0) return false;
            else if (PendingIsExtended)
            {
                return PendingMessageId < 536870912;
            }
            else
            {
                return PendingMessageId < 2048;
            }
        }

        private bool IsMinimumValueWithinBounds()
        {
            // Adds the offset to the scale; for offset 10 and scale 0.5 the result 10.5 passes
            // only if PendingMinimum is at most 10.5 and PendingMaximum at least 10.5.
            double minimumLogicalValue = (1 * PendingOffset) + PendingScale;
            return minimumLogicalValue >= PendingMinimum && minimumLogicalValue <= PendingMaximum;
        }

        private bool AreAllBytesInSignalEnabled()
        {
            // For big-endian the start bit plus length must not exceed the payload bit count. For
            // example, a DLC of 8 gives 64 bits, so start 10 with length 16 gives 26 and passes.
            if (PendingByteOrder == ByteOrder.BigEndian)
            {
                return (PendingStartBit + pendingSignalLength) <= (PendingDataLengthCode * 8);
            }
            else
            {
                // Little-endian only needs the start bit inside the payload: with a DLC of 8,
                // start bit 63 passes and 64 fails, whatever the length.
                return PendingStartBit < (PendingDataLengthCode * 8);
            }
        }

        private bool IsSignalTypeSettingValid()
        {
            // Only a multiplexed signal needs a chosen multiplexor signal.
            // InitialiseEditableFieldValues does not fill PendingMultiplexorSignal, so a loaded
            // multiplexed signal fails here until one is picked.
            if (PendingSignalType == MultiplexorType.MultiplexedSignal)
            {
                return PendingMultiplexorSignal != null;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Gets or sets whether the message panel is shown.
        /// </summary>
        public bool ShowMessageProperties
        {
            get { return (bool)GetValue(ShowMessagePropertiesProperty); }
            set { SetValue(ShowMessagePropertiesProperty, value); }
        }

        /// <summary>
        /// Needs SelectedSignal to be non-null, which the change callback ensures. Order matters:
        /// PendingDataFormat is set after PendingSignalLength, so for Single or Double the loaded
        /// length is replaced by 32 or 64. PendingIsExtended and PendingDataLengthCode also refresh
        /// the maximum limits as they are assigned.
        /// </summary>
        protected void InitialiseEditableFieldValues()
        {
            CanSignal selectedCanSignal = SelectedSignal;

            PendingIsExtended = selectedCanSignal.IsExtended;
            PendingMessageId = selectedCanSignal.Identifier;
            PendingDataLengthCode = selectedCanSignal.DataLengthCode;
            PendingSignalName = selectedCanSignal.Name;
            PendingSignalType = selectedCanSignal.MultiplexorType;
            PendingMultiplexorValue = selectedCanSignal.Multiplexor;
            PendingScale = selectedCanSignal.Scale;
            PendingOffset = selectedCanSignal.Offset;
            PendingMinimum = selectedCanSignal.Minimum;
            PendingMaximum = selectedCanSignal.Maximum;
            PendingSignalLength = selectedCanSignal.Length;
            PendingStartBit = selectedCanSignal.StartBit;
            PendingByteOrder = selectedCanSignal.ByteOrder;
            PendingDataFormat = selectedCanSignal.DataFormat;
        }

        /// <summary>
        /// Writes the pending values onto the same SelectedSignal object, which must be non-null.
        /// It does not call IsPendingStateValid, so a caller that wants only valid state saved
        /// checks first. Length and start bit are narrowed to byte.
        /// </summary>
        protected void SaveEditableFieldValues()
        {
            SelectedSignal.IsExtended = PendingIsExtended;
            SelectedSignal.Identifier = PendingMessageId;
            SelectedSignal.DataLengthCode = PendingDataLengthCode;
            SelectedSignal.Name = PendingSignalName;
            SelectedSignal.MultiplexorType = PendingSignalType;
            SelectedSignal.Multiplexor = PendingMultiplexorValue;
            SelectedSignal.Scale = PendingScale;
            SelectedSignal.Offset = PendingOffset;
            SelectedSignal.Minimum = PendingMinimum;
            SelectedSignal.Maximum = PendingMaximum;
            SelectedSignal.Length = (byte)PendingSignalLength;
            SelectedSignal.StartBit = (byte)PendingStartBit;
            SelectedSignal.ByteOrder = PendingByteOrder;
            SelectedSignal.DataFormat = PendingDataFormat;
        }

        #endregion

        #region Regular properties

        /// <summary>
        /// Set by PendingIsExtended to 536870911 when extended and 2047 otherwise.
        /// </summary>
        public int MaximumMessageIdentifier
        {
            get { return maximumMessageIdentifier; }
            set
            {
                maximumMessageIdentifier = value;
                OnPropertyChanged(nameof(MaximumMessageIdentifier));
            }
        }

        /// <summary>
        /// Set by PendingDataLengthCode to DLC × 8 − 1, the last bit index; a DLC of 8 gives 63 and
        /// a DLC of 0 gives −1.
        /// </summary>
        public int MaximumStartBit
        {
            get { return maximumStartBit; }
            set
            {
                maximumStartBit = value;
                OnPropertyChanged(nameof(MaximumStartBit));
            }
        }

        /// <summary>
        /// Set by PendingDataLengthCode to DLC × 8, for example 64 for a DLC of 8.
        /// </summary>
        public int MaximumSignalLength
        {
            get { return maximumSignalLength; }
            set
            {
                maximumSignalLength = value;
                OnPropertyChanged(nameof(MaximumSignalLength));
            }
        }

        public bool PendingIsExtended
        {
            get { return pendingIsExtended; }
            set
            {
                pendingIsExtended = value;
                OnPropertyChanged(nameof(PendingIsExtended));
                // Keeps the bound limit in step with the mode; IsPendingIdValid compares against
                // its own constants, not this property.
                MaximumMessageIdentifier = value ? 536870911 : 2047;
            }
        }

        public int PendingMessageId
        {
            get { return pendingMessageId; }
            set
            {
                pendingMessageId = value;
                OnPropertyChanged(nameof(PendingMessageId));
            }
        }

        public string PendingSignalName
        {
            get { return pendingSignalName; }
            set
            {
                pendingSignalName = value;
                OnPropertyChanged(nameof(PendingSignalName));
            }
        }

        public string PendingSignalUnits
        {
            get { return pendingSignalUnits; }
            set
            {
                pendingSignalUnits = value;
                OnPropertyChanged(nameof(PendingSignalUnits));
            }
        }

        public double PendingScale
        {
            get { return pendingScale; }
            set
            {
                pendingScale = value;
                OnPropertyChanged(nameof(PendingScale));
            }
        }

        public double PendingOffset
        {
            get { return pendingOffset; }
            set
            {
                pendingOffset = value;
                OnPropertyChanged(nameof(PendingOffset));
            }
        }

        public double PendingMinimum
        {
            get { return pendingMinimum; }
            set
            {
                pendingMinimum = value;
                OnPropertyChanged(nameof(PendingMinimum));
            }
        }

        public double PendingMaximum
        {
            get { return pendingMaximum; }
            set
            {
                pendingMaximum = value;
                OnPropertyChanged(nameof(PendingMaximum));
            }
        }

        public byte PendingDataLengthCode
        {
            get { return pendingDataLengthCode; }
            set
            {
                pendingDataLengthCode = value;
                OnPropertyChanged(nameof(PendingDataLengthCode));
                // The byte is widened to int before multiplying, so even 255 gives 2039 and 2040
                // without overflow.
                MaximumStartBit = value * 8 - 1;
                MaximumSignalLength = value * 8;
            }
        }

        /// <summary>
        /// Only the PendingDataFormat setter changes this, marking the length as fixed for Single
        /// and Double.
        /// </summary>
        public bool PendingSignalLengthReadOnly
        {
            get { return pendingSignalLengthReadOnly; }
            private set
            {
                pendingSignalLengthReadOnly = value;
                OnPropertyChanged(nameof(PendingSignalLengthReadOnly));
            }
        }

        public int PendingSignalLength
        {
            get { return pendingSignalLength; }
            set
            {
                pendingSignalLength = value;
                OnPropertyChanged(nameof(PendingSignalLength));
            }
        }

        public int PendingStartBit
        {
            get { return pendingStartBit; }
            set
            {
                pendingStartBit = value;
                OnPropertyChanged(nameof(PendingStartBit));
            }
        }

        public ByteOrder PendingByteOrder
        {
            get { return pendingByteOrder; }
            set
            {
                pendingByteOrder = value;
                OnPropertyChanged(nameof(PendingByteOrder));
            }
        }

        public DataFormat PendingDataFormat
        {
            get { return pendingDataFormat; }
            set
            {
                pendingDataFormat = value;

                // The switch below assigns the final value. Single forces a length of 32 and
                // Double forces 64, both read-only. Any other format leaves the length as it was
                // and editable. The length changes before PendingDataFormat itself is notified.
                PendingSignalLengthReadOnly = ((pendingDataFormat != DataFormat.Single)
                    && (pendingDataFormat != DataFormat.Double));

                switch (value)
                {
                    case DataFormat.Single:
                        PendingSignalLength = 32;
                        PendingSignalLengthReadOnly = true;
                        break;
                    case DataFormat.Double:
                        PendingSignalLength = 64;
                        PendingSignalLengthReadOnly = true;
                        break;
                    default:
                        PendingSignalLengthReadOnly = false;
                        break;
                }

                OnPropertyChanged(nameof(PendingDataFormat));
            }
        }

        public MultiplexorType PendingSignalType
        {
            get { return pendingSignalType; }
            set
            {
                pendingSignalType = value;
                OnPropertyChanged(nameof(PendingSignalType));
            }
        }
        public float? PendingMultiplexorValue
        {
            get { return pendingMultiplexorValue; }
            set
            {
                pendingMultiplexorValue = value;
                OnPropertyChanged(nameof(PendingMultiplexorValue));
            }
        }
        public ICanSignal PendingMultiplexorSignal
        {
            get { return pendingMultiplexorSignal; }
            set
            {
                pendingMultiplexorSignal = value;
                // The hook runs after the field is stored and before the notification, so an
                // override already reads the new value through the property; the base hook does
                // nothing.
                PendingMultiplexorUpdated(value);
                OnPropertyChanged(nameof(PendingMultiplexorSignal));
            }
        }

        /// <summary>
        /// Called when the multiplexor signal has been changed.
        /// </summary>
        /// <param name="multiplexor">The new multiplexor selection.</param>
        protected virtual void PendingMultiplexorUpdated(ICanSignal multiplexor)
        {
        }

        public ObservableCollection<DataFormat> AllowedDataFormats
        {
            get { return (ObservableCollection<DataFormat>)GetValue(AllowedDataFormatsProperty); }
            set { SetValue(AllowedDataFormatsProperty, value); }
        }

        public ObservableCollection<ByteOrder> AllowedByteOrders
        {
            get { return (ObservableCollection<ByteOrder>)GetValue(AllowedByteOrdersProperty); }
            set { SetValue(AllowedByteOrdersProperty, value); }
        }

        #endregion

        #region INPC

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copying the delegate to a local means a handler removed between the null check and the
        /// call cannot cause a null reference. CallerMemberName fills in the caller's name when
        /// none is passed, though every call here passes nameof.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
