/*
 * Edits a CAN data frame and one of its signals through working copies. Assigning SelectedFrame or
 * SelectedSignal copies the object into PendingFrame or PendingSignal, which the form binds to,
 * and CommitChangesCommand copies the pending state back into the selected objects. After each
 * copy, UpdateReservedSignalValues tells the visualisation control which bits the frame's
 * multiplexor occupies when the pending signal is multiplexed. CancelCommand only raises
 * CancelPressed and leaves the pending copies as they are.
 */
using Melmevo.DataSource;
using Melmevo.DataSource.Can;
using Melmevo.DataSource.Input;
using Melmevo.Utilities;
using Melmevo.WPF.Controls.CAN.Composite.LegacyCanSignal;
using Melmevo.WPF.Utilities;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Melmevo.WPF.Controls.CAN.Composite
{
    /// <summary>
    /// Interaction logic for StackedFrameSignal.xaml
    /// </summary>
    public partial class StackedFrameSignal : UserControl, INotifyPropertyChanged
    {
        #region Dependency Properties

        public static readonly DependencyProperty SelectedFrameProperty = DependencyProperty.Register("SelectedFrame", typeof(DataFrame), typeof(StackedFrameSignal),
            new PropertyMetadata(SelectedMessageChanged));

        public static readonly DependencyProperty SelectedSignalProperty = DependencyProperty.Register("SelectedSignal", typeof(DataSignal), typeof(StackedFrameSignal),
            new PropertyMetadata(SelectedSignalChanged));

        /// <summary>
        /// Defaults to every DataFormat except SingleWithSignalLength.
        /// </summary>
        public static readonly DependencyProperty AllowedDataFormatsProperty = DependencyProperty.Register("AllowedDataFormats", typeof(ObservableCollection<DataFormat>),
            typeof(DataSignalControlBase), new PropertyMetadata(new ObservableCollection<DataFormat>(Enum.GetValues(typeof(DataFormat)).Cast<DataFormat>().Where(
                format => format != DataFormat.SingleWithSignalLength))));

        public static readonly DependencyProperty AllowedByteOrdersProperty = DependencyProperty.Register("AllowedByteOrders", typeof(ObservableCollection<ByteOrder>),
            typeof(DataSignalControlBase), new PropertyMetadata(new ObservableCollection<ByteOrder>(Enum.GetValues(typeof(ByteOrder)).Cast<ByteOrder>())));

        public DataFrame SelectedFrame
        {
            get { return GetValue(SelectedFrameProperty) as DataFrame; }
            set { SetValue(SelectedFrameProperty, value); }
        }

        private static void SelectedMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is StackedFrameSignal editor)) return;
            // A null or non-frame value is ignored, and the last pending copy stays in place.
            if (!(e.NewValue is DataFrame originalMessage)) return;

            //Clone the original
            editor.PendingFrame.Copy(originalMessage);
            // The frame is copied into the existing PendingFrame instance, so that setter does not
            // run and the reserved region has to be refreshed here.
            editor.UpdateReservedSignalValues();
            // Points the signal editor's KnownSignals at the pending frame's signals rather than
            // the original's; binding again on each change replaces the earlier binding.
            editor.SignalEditor.SetBinding(DataSignalControlBase.KnownSignalsProperty, new Binding("PendingFrame.ContainedSignals") { Source = editor });
        }

        public DataSignal SelectedSignal
        {
            get { return GetValue(SelectedSignalProperty) as DataSignal; }
            set { SetValue(SelectedSignalProperty, value); }
        }

        private static void SelectedSignalChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is StackedFrameSignal editor)) return;
            if (!(e.NewValue is DataSignal originalSignal)) return;

            //Clone the original
            editor.PendingSignal.Copy(originalSignal);
            // The signal is copied into the existing PendingSignal, and its multiplexor type may
            // now differ, so the reserved region is recomputed.
            editor.UpdateReservedSignalValues();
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
        /// <summary>
        /// Copies the frame first, then the signal. Both SelectedFrame and SelectedSignal must be
        /// set, and the pending objects stay in use for further edits.
        /// </summary>
        public void SavePendingChanges()
        {
            SelectedFrame.Copy(PendingFrame);
            SelectedSignal.Copy(PendingSignal);
        }

        /// <summary>
        /// Created up front so PendingSignal is not null before a signal is selected;
        /// UpdateReservedSignalValues reads its MultiplexorType without a check.
        /// </summary>
        private DataSignal pendingSignal = new DataSignal();

        public DataSignal PendingSignal
        {
            get { return pendingSignal; }
            set
            {
                pendingSignal = value;
                OnPropertyChanged(nameof(PendingSignal));
            }
        }

        private DataFrame pendingFrame = new DataFrame();

        public DataFrame PendingFrame
        {
            get { return pendingFrame; }
            set
            {
                pendingFrame = value;
                // Recomputes the reserved region before notifying, because a replaced frame may
                // hold a different multiplexor.
                UpdateReservedSignalValues();
                OnPropertyChanged(nameof(PendingFrame));
            }
        }

        private void UpdateReservedSignalValues()
        {
            // Does nothing while DataFieldVisualisationControl is null.
            if (DataFieldVisualisationControl is null) return;
            // Only the first signal marked as Multiplexor counts; a null frame or signal list also
            // gives null.
            var multiplexerSignal = PendingFrame?.ContainedSignals?.FirstOrDefault(s => s.MultiplexorType == MultiplexorType.Multiplexor);
            // Clearing sets length and start bit to 0 and leaves the byte order as it was. With a
            // multiplexor at start bit 0 and length 8, those 8 bits are reserved only while the
            // pending signal is multiplexed.
            if (multiplexerSignal is null || PendingSignal.MultiplexorType != MultiplexorType.MultiplexedSignal)
            {
                DataFieldVisualisationControl.ReservedSignalLength = 0;
                DataFieldVisualisationControl.ReservedSignalStartBit = 0;
            }
            else
            {
                DataFieldVisualisationControl.ReservedSignalLength = multiplexerSignal.Length;
                DataFieldVisualisationControl.ReservedSignalStartBit = multiplexerSignal.StartBit;
                DataFieldVisualisationControl.ReservedSignalByteOrder = multiplexerSignal.ByteOrder;
            }
        }
        public event EventHandler CancelPressed;
        private RelayCommand commitChangesCommand;

        public RelayCommand CommitChangesCommand
        {
            get
            {
                // Built on first read and reused; SavePendingChanges is the action and
                // IsPendingStateValid is the second delegate.
                return commitChangesCommand ?? (commitChangesCommand = new RelayCommand(
                    sender => SavePendingChanges(),
                    sender => IsPendingStateValid()));
            }
            private set { commitChangesCommand = value; }
        }
        private bool IsPendingStateValid()
        {
            // A multiplexed signal must have a multiplexor value; every other signal type passes.
            if (PendingSignal.MultiplexorType == MultiplexorType.MultiplexedSignal)
            {
                return PendingSignal.Multiplexor.HasValue;
            }
            return true;
        }

        private RelayCommand cancelCommand;

        public RelayCommand CancelCommand
        {
            get
            {
                // Built once on first read through the private setter; the action raises
                // CancelPressed with null event arguments.
                return cancelCommand ?? (CancelCommand = new RelayCommand(
                    sender =>
                    {
                        CancelPressed?.Invoke(this, null);
                    }));
            }
            private set { cancelCommand = value; }
        }

        #region Constructor
        public StackedFrameSignal()
        {
            // Builds the markup elements, including SignalEditor and
            // DataFieldVisualisationControl, that the callbacks above use.
            InitializeComponent();
        }
        #endregion

        #region INPC

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
