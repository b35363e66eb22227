/*
 * Base class for a user control that edits a CAN DataSignal and keeps the choices it offers
 * consistent with the frame's data length. Setting SignalToEdit moves the PropertyChanged
 * subscription from the old signal to the new one. When the signal's DataFormat later changes,
 * SignalDataFormatChanged pins Length to 64 or 32 bits for LongLong or Long and marks the length
 * read-only. Setting DataLengthCode re-coerces SignalDataFormats, which drops formats that do not
 * fit in that many bytes, and sets MaximumSignalLength to bytes times eight.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Melmevo.DataSource.Can;
using Melmevo.DataSource;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Linq;

namespace Melmevo.WPF.Controls.CAN.Composite
{
    public class DataSignalControlBase : UserControl, INotifyPropertyChanged
    {


        /// <summary>
        /// Subscription is handled in the change callback, not in the CLR setter, so it also runs
        /// when a binding or XAML sets SignalToEdit.
        /// </summary>
        public static readonly DependencyProperty SignalToEditProperty =
            DependencyProperty.Register("SignalToEdit", typeof(DataSignal), typeof(DataSignalControlBase), new
                PropertyMetadata(SignalToEditChanged));


        public DataSignal SignalToEdit
        {
            get { return (DataSignal)GetValue(SignalToEditProperty); }
            set { SetValue(SignalToEditProperty, value); }
        }

        private static void SignalToEditChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var signalPanel = d as DataSignalControlBase;
            if (signalPanel == null)
            {
                return;
            }

            var oldSignal = e.OldValue as DataSignal;
            if (oldSignal != null)
            {
                oldSignal.PropertyChanged -= signalPanel.SignalPropertyChanged;
            }

            var newSignal = e.NewValue as DataSignal;
            if (newSignal != null)
            {
                newSignal.PropertyChanged += signalPanel.SignalPropertyChanged;
                // Only the read-only flag is derived here; Length is not rewritten as it is in
                // SignalDataFormatChanged. When the new value is null, the flag keeps its previous
                // value.
                signalPanel.IsLengthReadOnly = newSignal.DataFormat == DataFormat.LongLong || newSignal.DataFormat == DataFormat.Long;
            }
        }

        private void SignalPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Events from any sender that is not a DataSignal are ignored.
            if (sender is DataSignal == false)
            {
                return;
            }

            var selectedSignal = (DataSignal)sender;

            // Only DataFormat changes are acted on. Any other property name returns without
            // effect.
            switch (e.PropertyName)
            {
                case "DataFormat":
                    SignalDataFormatChanged(selectedSignal);
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// The default collection is created once in the metadata, so every control that does not
        /// assign its own shares the same instance.
        /// </summary>
        public static readonly DependencyProperty KnownSignalsProperty = DependencyProperty.Register("KnownSignals",
            typeof(ObservableCollection<IDataSignal>), typeof(DataSignalControlBase),
            new PropertyMetadata(new ObservableCollection<IDataSignal>()));

        public ObservableCollection<IDataSignal> KnownSignals
        {
            get { return (ObservableCollection<IDataSignal>)GetValue(KnownSignalsProperty); }
            set { SetValue(KnownSignalsProperty, value); }
        }

        /// <summary>
        /// The default list holds every DataFormat except Double. CoerceSignalDataFormats then
        /// trims it according to DataLengthCode.
        /// </summary>
        public static readonly DependencyProperty SignalDataFormatsProperty =
            DependencyProperty.Register("SignalDataFormats",
                typeof(ObservableCollection<DataFormat>), typeof(DataSignalControlBase),
                new PropertyMetadata(
                    new ObservableCollection<DataFormat>(Enum.GetValues(typeof(DataFormat)).Cast<DataFormat>()
                        .Where(format => format != DataFormat.Double)), null, CoerceSignalDataFormats));

        private static object CoerceSignalDataFormats(DependencyObject d, object baseValue)
        {
            var dataSignalControlBase = d as DataSignalControlBase;
            if (dataSignalControlBase == null)
            {
                return baseValue;
            }

            // Coercion works on a copy, so the base collection stays intact. A later coercion with
            // a larger DataLengthCode can then restore formats that were removed.
            var formats = new ObservableCollection<DataFormat>((ObservableCollection<DataFormat>)baseValue);
            // For example, DataLengthCode 5 removes LongLong only, and DataLengthCode 2 removes
            // both LongLong and Long. Remove does nothing if the format is already absent.
            if (dataSignalControlBase.DataLengthCode < 8)
            {
                formats.Remove(DataFormat.LongLong);    
            }

            if (dataSignalControlBase.DataLengthCode < 4)
            {
                formats.Remove(DataFormat.Long);
            }

            return formats;
        }

        public ObservableCollection<DataFormat> SignalDataFormats
        {
            get { return (ObservableCollection<DataFormat>)GetValue(SignalDataFormatsProperty); }
            set { SetValue(SignalDataFormatsProperty, value); }
        }

        public static readonly DependencyProperty SignalByteOrdersProperty =
            DependencyProperty.Register("SignalByteOrders",
                typeof(ObservableCollection<ByteOrder>), typeof(DataSignalControlBase),
                new PropertyMetadata(new ObservableCollection<ByteOrder>(Enum.GetValues(typeof(ByteOrder)).Cast<ByteOrder>())));

        public ObservableCollection<ByteOrder> SignalByteOrders
        {
            get { return (ObservableCollection<ByteOrder>)GetValue(SignalByteOrdersProperty); }
            set { SetValue(SignalByteOrdersProperty, value); }
        }

        /// <summary>
        /// The default is 0. The callback runs only on changes, so MaximumSignalLength stays 0
        /// until DataLengthCode is first changed.
        /// </summary>
        public static readonly DependencyProperty DataLengthCodeProperty =
            DependencyProperty.Register("DataLengthCode", typeof(int), typeof(DataSignalControlBase), new PropertyMetadata(DataLengthCodeChanged));

        private static void DataLengthCodeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dataSignalControlBase = d as DataSignalControlBase;
            if (dataSignalControlBase == null)
            {
                return;
            }

            // CoerceValue reruns CoerceSignalDataFormats on the base value using the new length.
            // For example, changing from 8 to 4 drops LongLong but keeps Long, and
            // MaximumSignalLength becomes 32.
            dataSignalControlBase.CoerceValue(SignalDataFormatsProperty);
            // MaximumSignalLength is the DataLengthCode value converted from bytes to bits.
            dataSignalControlBase.MaximumSignalLength = (int) e.NewValue * 8;
        }


        public int DataLengthCode
        {
            get { return (int)GetValue(DataLengthCodeProperty); }
            set { SetValue(DataLengthCodeProperty, value); }
        }

        private bool isLengthReadOnly;
        private int maximumSignalLength;

        public bool IsLengthReadOnly
        {
            get { return isLengthReadOnly; }
            set
            {                
                isLengthReadOnly = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Derived from DataLengthCode in DataLengthCodeChanged; for example, DataLengthCode 8
        /// gives 64.
        /// </summary>
        public int MaximumSignalLength
        {
            get { return maximumSignalLength; }
            set
            {
                maximumSignalLength = value;
                OnPropertyChanged();
            }
        }

        private void SignalDataFormatChanged(DataSignal dataSignal)
        {            
            // LongLong and Long force the signal to the full 64 or 32 bits and lock the length.
            // Every other format unlocks it but leaves the current Length as it is.
            switch (dataSignal.DataFormat)
            {
                case DataFormat.LongLong:
                    dataSignal.Length = 64;
                    IsLengthReadOnly = true;
                    break;
                case DataFormat.Long:
                    dataSignal.Length = 32;
                    IsLengthReadOnly = true;
                    break;
                default:
                    IsLengthReadOnly = false;
                    break;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the property name, so IsLengthReadOnly and MaximumSignalLength
        /// call this with no argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
