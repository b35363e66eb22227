/*
 * Edits a working copy of one CAN signal and its parent frame, and applies the copies only on
 * commit. Selecting a frame or a signal copies it into PendingFrame or PendingSignal, and the
 * child controls edit those pending objects. Change handlers on the pending objects do two jobs:
 * they lock the signal length for fixed-size formats, and they keep the data field view's reserved
 * multiplexor bit region up to date. The commit command adds the pending signal to the pending
 * frame and publishes that frame through OutputDataFrame. It then starts over with fresh copies of
 * the current selection, while the cancel command only raises CancelPressed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Melmevo.DataSource;
using Melmevo.DataSource.Can;
using Melmevo.WPF.Controls.CAN.BinaryVisualisations;
using Melmevo.WPF.Controls.CAN.Message;
using Melmevo.WPF.Controls.CAN.Signal;
using Melmevo.WPF.Utilities;

namespace Melmevo.WPF.Controls.CAN.Composite
{
    /// <summary>
    /// The SignalCentricStackedEditor provides a singular editor for all properties of a signal and it's parent message
    /// </summary>
    public partial class SignalCentricStackedEditor : ComponentControlBase
    {
        /// <summary>
        /// Frames the editor can offer; nothing in this class reads the collection, so only the
        /// bound child controls use it.
        /// </summary>
        public static readonly DependencyProperty DataFramesProperty = DependencyProperty.Register("DataFrames", typeof(ObservableCollection<DataFrame>), typeof(SignalCentricStackedEditor));

        public static readonly DependencyProperty SupportsMultiplexingProperty = DependencyProperty.Register("SupportsMultiplexing", typeof(bool), typeof(SignalCentricStackedEditor), new PropertyMetadata(false));

        /// <summary>
        /// The change callback copies each newly selected frame into PendingFrame, so edits never
        /// touch the selected instance; a null selection is ignored and the pending copy stays as
        /// it was.
        /// </summary>
        public static readonly DependencyProperty SelectedDataFrameProperty = DependencyProperty.Register("SelectedDataFrame", typeof(DataFrame), typeof(SignalCentricStackedEditor), new PropertyMetadata(SelectedDataFrameChanged));

        /// <summary>
        /// The default is one DataSignal instance used as the default by every editor. The change
        /// callback does not run for that default, only for values set later.
        /// </summary>
        public static readonly DependencyProperty SelectedSignalProperty = DependencyProperty.Register("SelectedSignal", typeof(DataSignal), typeof(SignalCentricStackedEditor), new PropertyMetadata(new DataSignal(), SelectedSignalChanged));

        /// <summary>
        /// Double is left out of the default format list. As with other metadata defaults, one
        /// collection instance serves every editor that does not set its own.
        /// </summary>
        public static readonly DependencyProperty AllowedDataFormatsProperty = DependencyProperty.Register("AllowedDataFormats",
                                                                            typeof(ObservableCollection<DataFormat>),
                                                                            typeof(SignalCentricStackedEditor),
                                                                            new PropertyMetadata(new ObservableCollection<DataFormat>(Enum.GetValues(typeof(DataFormat)).Cast<DataFormat>().Where(format => format != DataFormat.Double))));

        public static readonly DependencyProperty AllowedByteOrdersProperty = DependencyProperty.Register("AllowedByteOrders",
                                                                            typeof(ObservableCollection<ByteOrder>),
                                                                            typeof(SignalCentricStackedEditor),
                                                                            new PropertyMetadata(new ObservableCollection<ByteOrder>(Enum.GetValues(typeof(ByteOrder)).Cast<ByteOrder>())));

        public static readonly DependencyProperty ShowFlexibleDataRateCanProperty = DependencyProperty.Register("ShowFlexibleDataRateCan",
                                                                            typeof(bool),
                                                                            typeof(SignalCentricStackedEditor),
                                                                            new PropertyMetadata(false));

        public static readonly DependencyProperty AllowDataLengthCodeZeroProperty = DependencyProperty.Register("AllowDataLengthCodeZero",
                                                                            typeof(bool),
                                                                            typeof(SignalCentricStackedEditor),
                                                                            new PropertyMetadata(false));

        public static readonly DependencyProperty ShowDataFrameNameProperty = DependencyProperty.Register("ShowDataFrameName",
                                                                            typeof(bool),
                                                                            typeof(SignalCentricStackedEditor),
                                                                            new PropertyMetadata(true));

        /// <summary>
        /// Starts with the same formats as AllowedDataFormats, but in a separate collection, and
        /// each value set passes through CoerceSignalDataFormats, which trims formats that do not
        /// fit the pending frame's length.
        /// </summary>
        public static readonly DependencyProperty SignalDataFormatsProperty = DependencyProperty.Register("SignalDataFormats",
                                                                                                        typeof(ObservableCollection<DataFormat>),
                                                                                                        typeof(SignalCentricStackedEditor),
                                                                                                        new PropertyMetadata(new ObservableCollection<DataFormat>(Enum.GetValues(typeof(DataFormat)).Cast<DataFormat>().Where(format => format != DataFormat.Double)), null, CoerceSignalDataFormats));

        public static readonly DependencyProperty SignalByteOrdersProperty = DependencyProperty.Register("SignalByteOrders",
                                                                            typeof(ObservableCollection<ByteOrder>),
                                                                            typeof(SignalCentricStackedEditor),
                                                                            new PropertyMetadata(new ObservableCollection<ByteOrder>(Enum.GetValues(typeof(ByteOrder)).Cast<ByteOrder>())));

        /// <summary>
        /// Shares SelectedDataFrameChanged, so assigning OutputDataFrame also copies that frame
        /// into PendingFrame.
        /// </summary>
        public static readonly DependencyProperty OutputDataFrameProperty = DependencyProperty.Register("OutputDataFrame", typeof(DataFrame), typeof(SignalCentricStackedEditor), new PropertyMetadata(SelectedDataFrameChanged));

        /// <summary>
        /// Both pending objects start empty so that handlers and bindings have an instance before
        /// anything is selected.
        /// </summary>
        private DataSignal pendingSignal = new DataSignal();
        private DataFrame pendingFrame = new DataFrame();

        /// <summary>
        /// Backing field for IsLengthReadOnly, which is true while the pending signal has a format
        /// whose length is fixed.
        /// </summary>
        private bool isLengthReadOnly;

        /// <summary>
        /// Backing field for MultiplexorPair; its Signal marks the bits reserved by the
        /// multiplexor.
        /// </summary>
        private DataFrameSignalPair multiplexorPair;

        public SignalCentricStackedEditor()
        {
            InitializeComponent();
            // Only the signal handler is attached here; the frame handler is attached when a frame
            // is first selected or when PendingFrame is assigned.
            PendingSignal.PropertyChanged += SignalPropertyChanged;
        }

        ~SignalCentricStackedEditor()
        {
            // Detaches the handler added in the constructor, from whichever pending signal is
            // current when the finalizer runs.
            PendingSignal.PropertyChanged -= SignalPropertyChanged;
        }

        public ObservableCollection<DataFrame> DataFrames
        {
            get { return GetValue(DataFramesProperty) as ObservableCollection<DataFrame>; }
            set { SetValue(DataFramesProperty, value); }
        }

        public bool SupportsMultiplexing
        {
            get { return (bool)GetValue(SupportsMultiplexingProperty); }
            set { SetValue(SupportsMultiplexingProperty, value); }
        }

        public DataFrame SelectedDataFrame
        {
            get { return GetValue(SelectedDataFrameProperty) as DataFrame; }
            set { SetValue(SelectedDataFrameProperty, value); }
        }

        private static void SelectedDataFrameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The handler is detached around Copy so that copying ContainedSignals does not call
            // UpdateReservedSignalValues through FramePropertyChanged. The pending frame instance
            // is kept, so bindings to it stay in place.
            if (d is SignalCentricStackedEditor baseComponent && e.NewValue is IDataFrame newValue)
            {
                baseComponent.PendingFrame.PropertyChanged -= baseComponent.FramePropertyChanged;
                baseComponent.PendingFrame.Copy(newValue);
                baseComponent.PendingFrame.PropertyChanged += baseComponent.FramePropertyChanged;
            }
        }

        private void FramePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!(sender is IDataFrame))
            {
                return;
            }

            // Only a change to ContainedSignals matters here; every other frame property is
            // ignored.
            switch (e.PropertyName)
            {
                case "ContainedSignals":
                    UpdateReservedSignalValues();
                    break;
            }
        }

        public DataSignal SelectedSignal
        {
            get { return GetValue(SelectedSignalProperty) as DataSignal; }
            set { SetValue(SelectedSignalProperty, value); }
        }

        private static void SelectedSignalChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is SignalCentricStackedEditor baseComponent && e.NewValue is DataSignal newValue)
            {
                // The handler is detached during Copy so that copying a DataFormat does not run
                // SignalDataFormatChanged and force a length onto the pending copy; IsLengthReadOnly
                // is recomputed from the new signal's format afterwards instead.
                baseComponent.PendingSignal.PropertyChanged -= baseComponent.SignalPropertyChanged;
                baseComponent.PendingSignal.Copy(newValue);
                baseComponent.PendingSignal.PropertyChanged += baseComponent.SignalPropertyChanged;
                // Recomputed directly because the handler was detached during Copy: Float and
                // UInt64 lock the length, and every other format unlocks it.
                baseComponent.IsLengthReadOnly = newValue.DataFormat == DataFormat.Float || newValue.DataFormat == DataFormat.UInt64;
                // The new signal's MultiplexorType may differ from the old one, so the reserved
                // region is refreshed.
                baseComponent.UpdateReservedSignalValues();
            }
        }

        private void SignalPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!(sender is IDataSignal dataSignal))
            {
                return;
            }

            switch (e.PropertyName)
            {
                // A format change may force the signal's length, through SignalDataFormatChanged.
                case "DataFormat":
                    SignalDataFormatChanged(dataSignal);
                    break;
                // Switching to or from Extended multiplexing turns the reserved region on or off.
                case "MultiplexorType":
                    UpdateReservedSignalValues();
                    break;
            }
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

        public bool ShowFlexibleDataRateCan
        {
            get { return (bool)GetValue(ShowFlexibleDataRateCanProperty); }
            set { SetValue(ShowFlexibleDataRateCanProperty, value); }
        }

        public bool AllowDataLengthCodeZero
        {
            get { return (bool)GetValue(AllowDataLengthCodeZeroProperty); }
            set { SetValue(AllowDataLengthCodeZeroProperty, value); }
        }

        public bool ShowDataFrameName
        {
            get { return (bool)GetValue(ShowDataFrameNameProperty); }
            set { SetValue(ShowDataFrameNameProperty, value); }
        }

        private static object CoerceSignalDataFormats(DependencyObject d, object baseValue)
        {
            // Without an editor there is no pending frame to check against, so the value passes
            // through unchanged.
            if (!(d is SignalCentricStackedEditor baseComponent))
            {
                return baseValue;
            }

            // Filters a new collection so that the caller's collection keeps all its entries.
            var dataFormats = new ObservableCollection<DataFormat>((ObservableCollection<DataFormat>)baseValue);

            // A data length code below 8 cannot hold a 64-bit value. For example, with code 6,
            // UInt64 is removed here and Float is kept by the next test.
            if (baseComponent.PendingFrame.DataLengthCode < 8)
            {
                dataFormats.Remove(DataFormat.UInt64);
            }

            // A code below 4 cannot hold a 32-bit float. With code 2, both Float and UInt64 are
            // removed.
            if (baseComponent.PendingFrame.DataLengthCode < 4)
            {
                dataFormats.Remove(DataFormat.Float);
            }

            return dataFormats;
        }

        public ObservableCollection<DataFormat> SignalDataFormats
        {
            get { return (ObservableCollection<DataFormat>)GetValue(SignalDataFormatsProperty); }
            set { SetValue(SignalDataFormatsProperty, value); }
        }

        public ObservableCollection<ByteOrder> SignalByteOrders
        {
            get { return (ObservableCollection<ByteOrder>)GetValue(SignalByteOrdersProperty); }
            set { SetValue(SignalByteOrdersProperty, value); }
        }

        public DataFrame OutputDataFrame
        {
            get { return GetValue(OutputDataFrameProperty) as DataFrame; }
            set { SetValue(OutputDataFrameProperty, value); }
        }
        
        public bool IsLengthReadOnly
        {
            get { return isLengthReadOnly; }
            // Raises a change on every assignment, even when the value is the same, so bound
            // length fields refresh.
            set
            {
                isLengthReadOnly = value;
                OnPropertyChanged("IsLengthReadOnly");
            }
        }

        public DataFrame PendingFrame
        {
            get { return pendingFrame; }
            set
            {
                // The handler moves from the old frame to the new one, so only the current pending
                // frame reports changes to this editor.
                if (pendingFrame != null)
                {
                    pendingFrame.PropertyChanged -= FramePropertyChanged;
                }
                pendingFrame = value;
                // The reserved region depends on MultiplexorPair and PendingSignal, not on the
                // frame, so it can be refreshed before the handler is attached.
                UpdateReservedSignalValues();
                if (pendingFrame != null)
                {
                    pendingFrame.PropertyChanged += FramePropertyChanged;
                }

                OnPropertyChanged("PendingFrame");
            }
        }

        public DataSignal PendingSignal
        {
            get { return pendingSignal; }
            set
            {
                // As with PendingFrame, the handler moves to the new instance, so format and
                // multiplexor changes on the old signal are no longer tracked.
                if (pendingSignal != null)
                {
                    pendingSignal.PropertyChanged -= SignalPropertyChanged;
                }
                // Setting the field does not copy anything, so the pending signal becomes the same
                // instance as the value given.
                pendingSignal = value;
                OnPropertyChanged("PendingSignal");
                if (pendingSignal != null)
                {
                    pendingSignal.PropertyChanged += SignalPropertyChanged;
                }
            }
        }

        public DataFrameSignalPair MultiplexorPair
        {
            get { return multiplexorPair; }
            set
            {
                multiplexorPair = value;
                // Copies into the existing pending frame instead of replacing it, so the frame
                // handler and bindings stay attached; a pair without a frame leaves the pending
                // frame unchanged.
                if (multiplexorPair?.Frame != null)
                {
                    PendingFrame.Copy(multiplexorPair.Frame);
                }
                // Runs even when the pair or its Signal is null, and then clears the reserved
                // region.
                UpdateReservedSignalValues();

                OnPropertyChanged("MultiplexorPair");
            }
        }
        
        /// <summary>
        /// Handler for if the DataFormat is changed to a data format that doesn't allow you to set the data length
        /// so it is locked down to the lowest value that fits within that data types
        /// as defined by 32-Bit Float being changed from 20 to 32 and then displayed as read only
        /// </summary>
        /// <param name="dataSignal">the data signal you are setting the data format for</param>
        private void SignalDataFormatChanged(IDataSignal dataSignal)
        {
            // Float is fixed at 32 bits and UInt64 at 64. Setting Length here raises another
            // change on the signal, but SignalPropertyChanged handles only DataFormat and
            // MultiplexorType, so nothing recurses.
            switch (dataSignal.DataFormat)
            {
                case DataFormat.Float:
                    dataSignal.Length = 32;
                    IsLengthReadOnly = true;
                    break;
                case DataFormat.UInt64:
                    {
                        dataSignal.Length = 64;
                        IsLengthReadOnly = true;
                    }
                    break;
                default:
                    IsLengthReadOnly = false;
                    break;
            }
        }

        public void SavePendingChanges()
        {
            // Contains follows DataSignal's equality. If the signal is found, for example when it
            // was copied in with the frame, the frame's entry is left as it is and not replaced by
            // the pending signal.
            if (!PendingFrame.ContainedSignals.Contains(PendingSignal))
            {
                PendingFrame.ContainedSignals.Add(PendingSignal);
            }
            // Publishes the pending frame instance itself, with the pending signal inside it.
            // Through the shared change callback, this also copies that frame into PendingFrame
            // before PendingFrame is replaced below.
            OutputDataFrame = PendingFrame;
            // Because the pending objects are replaced with fresh copies of the selected instances,
            // the old pending frame, now held in OutputDataFrame, stays separate from them.
            var signal = new DataSignal();
            if (SelectedSignal != null)
            {
                signal.Copy(SelectedSignal);
            }
            // The replacements go through the property setters, so the change handlers move to the
            // fresh copies.
            PendingSignal = signal;
            var frame = new DataFrame();
            if (SelectedDataFrame != null)
            {
                frame.Copy(SelectedDataFrame);
            }
            PendingFrame = frame;
        }

        private void UpdateReservedSignalValues()
        {
            // The visualisation control is created by InitializeComponent, so calls that come
            // before it exists have nothing to update.
            if (DataFieldVisualisationControl == null)
            {
                return;
            }

            var multiplexor = MultiplexorPair?.Signal;

            // A region is reserved only when a multiplexor signal is known and the pending signal
            // is Extended multiplexed. Otherwise the region is cleared to start bit 0 and length
            // 0, and the byte order keeps its last value.
            if (multiplexor == null || PendingSignal.MultiplexorType != MultiplexorType.Extended)
            {
                DataFieldVisualisationControl.ReservedSignalLength = 0;
                DataFieldVisualisationControl.ReservedSignalStartBit = 0;
            }
            else
            {
                // For example, a multiplexor with StartBit 8 and Length 4 reserves those 4 bits
                // from bit 8 in the data field view.
                DataFieldVisualisationControl.ReservedSignalLength = multiplexor.Length;
                DataFieldVisualisationControl.ReservedSignalStartBit = multiplexor.StartBit;
                DataFieldVisualisationControl.ReservedSignalByteOrder = multiplexor.ByteOrder;
            }
        }

        /// <summary>
        /// Raised with null event data by CancelCommand; the editor itself resets nothing on
        /// cancel.
        /// </summary>
        public event EventHandler CancelPressed;

        /// <summary>
        /// Command that all sub controls can bind to for committing the pending changes of this editor
        /// </summary>
        public RelayCommand CommitChangesCommand
        {
            get
            {
                // Created on first use. The command can run only while IsPendingStateValid holds,
                // which the command re-checks as the pending state changes.
                return commitChangesCommand ?? (commitChangesCommand = new RelayCommand(sender => SavePendingChanges(), sender => IsPendingStateValid()));
            }

            private set
            {
                commitChangesCommand = value;
            }
        }

        /// <summary>
        /// An Extended multiplexed signal must also have a Multiplexor value. Beyond that, the base
        /// class IsValid decides.
        /// </summary>
        private bool IsPendingStateValid() => !(PendingSignal.MultiplexorType == MultiplexorType.Extended && !PendingSignal.Multiplexor.HasValue) && IsValid;

        private RelayCommand commitChangesCommand;
        private RelayCommand cancelCommand;

        public RelayCommand CancelCommand
        {
            get
            {
                // Created on first use through the private setter; executing it only raises
                // CancelPressed.
                return cancelCommand ?? (CancelCommand = new RelayCommand(sender => CancelPressed?.Invoke(this, null)));
            }

            private set
            {
                cancelCommand = value;
            }
        }

        /// <summary>
        /// Every one of the nine named child controls must report valid for the editor's children
        /// to count as valid; any single invalid control makes the result false.
        /// </summary>
        protected override bool AreAllLogicalChildrenValid() => MetadataPropertiesControl.IsValid
                                                                && TypePropertiesControl.IsValid
                                                                && NameEditorControl.IsValid
                                                                && IdentifierPropertiesControl.IsValid
                                                                && DataLengthPropertiesControl.IsValid
                                                                && ValueAdjustmentSettingsControl.IsValid
                                                                && DataFormatComboBoxControl.IsValid
                                                                && DataFieldRegionControl.IsValid
                                                                && ValueBoundsControl.IsValid;
    }
}
