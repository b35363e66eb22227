/*
 * Edits one CAN signal together with the frame that carries it, working on cloned pending copies
 * so the selected originals are not touched until a commit. Selecting a frame or signal clones it
 * into PendingFrame or PendingSignal, and the setters move the pending signal into the pending
 * frame. Property-change handlers on both copies react to format, multiplexor and signal-list
 * changes and re-raise everything as PendingDataChanged. CommitChangesCommand, enabled by
 * IsPendingStateValid, clones the pending pair into OutputFrame and OutputSignal, and CleanDown
 * then resets selections and pending objects. Messages on WeakReferenceMessenger.Default
 * recalculate bounds, set the flexible data rate flag and keep the properties expanders of
 * registered editors in step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuaneniaSoftware.Windows.Controls;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Melmevo.DataSource;
using Melmevo.DataSource.Can;
using static Melmevo.Utilities.Extensions;
using Melmevo.WPF.Controls.CAN.Signal;
using Melmevo.WPF.Controls.CAN.Messages;
using Melmevo.WPF.Controls.CAN.SharedValidationRules;

#nullable enable
namespace Melmevo.WPF.Controls.CAN.Controls.Composite
{
    /// <summary>
    /// Interaction logic for SignalCentricStackedEditor.xaml
    /// </summary>
    public partial class SignalCentricStackedEditor : ComponentControlBase,
        IRecipient<RecalculateMinMaxMessage>,
        IRecipient<SetIsFlexibleDataRateCanEnabledMessage>,
        IRecipient<SignalPropertiesExpanderStateChangeMessage>
    {
        #region Dependency Properties
        /// <summary>
        /// Dependency property for <see cref="DataFrames"/>
        /// </summary>
        public static readonly DependencyProperty DataFramesProperty =
            DependencyProperty.Register("DataFrames", typeof(ObservableCollection<DataFrame>),
                typeof(SignalCentricStackedEditor));

        /// <summary>
        /// Dependency property for <see cref="SupportsMultiplexing"/>
        /// </summary>
        public static readonly DependencyProperty SupportsMultiplexingProperty =
            DependencyProperty.Register("SupportsMultiplexing", typeof(bool), typeof(SignalCentricStackedEditor),
                new PropertyMetadata(false));

        /// <summary>
        /// Dependency property for <see cref="SelectedDataFrame"/>
        /// </summary>
        public static readonly DependencyProperty SelectedDataFrameProperty =
            DependencyProperty.Register("SelectedDataFrame", typeof(DataFrame), typeof(SignalCentricStackedEditor),
                new PropertyMetadata(SelectedDataFrameChanged));

        /// <summary>
        /// Dependency property for <see cref="SelectedSignal"/>
        /// </summary>
        public static readonly DependencyProperty SelectedSignalProperty =
            DependencyProperty.Register("SelectedSignal", typeof(DataSignal), typeof(SignalCentricStackedEditor),
                new PropertyMetadata(SelectedSignalChanged));

        /// <summary>
        /// Dependency property for <see cref="AllowedDataFormats"/>
        /// </summary>
        public static readonly DependencyProperty AllowedDataFormatsProperty =
            DependencyProperty.Register("AllowedDataFormats",
                typeof(ObservableCollection<DataFormat>), typeof(SignalCentricStackedEditor),
                new PropertyMetadata(new ObservableCollection<DataFormat>(Enum.GetValues(typeof(DataFormat))
                    .Cast<DataFormat>().Where(format => format != DataFormat.RawBytes))));

        /// <summary>
        /// Dependency property for <see cref="AllowedByteOrders"/> 
        /// </summary>
        public static readonly DependencyProperty AllowedByteOrdersProperty =
            DependencyProperty.Register("AllowedByteOrders",
                typeof(ObservableCollection<ByteOrder>), typeof(SignalCentricStackedEditor),
                new PropertyMetadata(new ObservableCollection<ByteOrder>(Enum.GetValues(typeof(ByteOrder))
                    .Cast<ByteOrder>())));

        /// <summary>
        /// Dependency property for <see cref="ShowFlexibleDataRateCan"/> 
        /// </summary>
        public static readonly DependencyProperty ShowFlexibleDataRateCanProperty =
            DependencyProperty.Register("ShowFlexibleDataRateCan",
                typeof(bool), typeof(SignalCentricStackedEditor),
                new PropertyMetadata(false));

        /// <summary>
        /// Dependency property for <see cref="AllowDataLengthCodeZero"/> 
        /// </summary>
        public static readonly DependencyProperty AllowDataLengthCodeZeroProperty =
            DependencyProperty.Register("AllowDataLengthCodeZero",
                typeof(bool), typeof(SignalCentricStackedEditor),
                new PropertyMetadata(false));

        /// <summary>
        /// Dependency property for <see cref="ShowDataFrameName"/> 
        /// </summary>
        public static readonly DependencyProperty ShowDataFrameNameProperty =
            DependencyProperty.Register("ShowDataFrameName",
                typeof(bool), typeof(SignalCentricStackedEditor),
                new PropertyMetadata(true));

        /// <summary>
        /// Dependency property for <see cref="SignalDataFormats"/> 
        /// </summary>
        public static readonly DependencyProperty SignalDataFormatsProperty =
            DependencyProperty.Register("SignalDataFormats",
                typeof(ObservableCollection<DataFormat>), typeof(SignalCentricStackedEditor),
                new PropertyMetadata(new ObservableCollection<DataFormat>(Enum.GetValues(typeof(DataFormat))
                        .Cast<DataFormat>().Where(format => format != DataFormat.RawBytes)), null,
                    CoerceSignalDataFormats));

        /// <summary>
        /// Dependency property for <see cref="SignalByteOrders"/> 
        /// </summary>
        public static readonly DependencyProperty SignalByteOrdersProperty =
            DependencyProperty.Register("SignalByteOrders",
                typeof(ObservableCollection<ByteOrder>), typeof(SignalCentricStackedEditor),
                new PropertyMetadata(new ObservableCollection<ByteOrder>(Enum.GetValues(typeof(ByteOrder))
                    .Cast<ByteOrder>())));

        /// <summary>
        /// Dependency property for <see cref="OutputFrame"/> 
        /// </summary>
        public static readonly DependencyProperty OutputFrameProperty =
            DependencyProperty.Register("OutputFrame", typeof(DataFrame),
                typeof(SignalCentricStackedEditor));

        /// <summary>
        /// Dependency property for <see cref="OutputSignal"/> 
        /// </summary>
        public static readonly DependencyProperty OutputSignalProperty =
            DependencyProperty.Register("OutputSignal", typeof(DataSignal),
                typeof(SignalCentricStackedEditor));

        /// <summary>
        /// Dependency property for <see cref="ShowMaximumAndMinimum"/> 
        /// </summary>
        public static readonly DependencyProperty ShowMaximumAndMinimumProperty =
            DependencyProperty.Register("ShowMaximumAndMinimum",
                typeof(bool), typeof(SignalCentricStackedEditor),
                new PropertyMetadata(true));

        /// <summary>
        /// Dependency property for <see cref="PropertiesPanelHorizontalAlignment"/> 
        /// </summary>
        public static readonly DependencyProperty PropertiesPanelHorizontalAlignmentProperty =
            DependencyProperty.Register("PropertiesPanelHorizontalAlignment",
                typeof(HorizontalAlignment), typeof(SignalCentricStackedEditor),
                new PropertyMetadata(HorizontalAlignment.Stretch));

        /// <summary>
        /// Dependency property for <see cref="PropertiesPanelWidth"/> 
        /// </summary>
        public static readonly DependencyProperty PropertiesPanelWidthProperty =
            DependencyProperty.Register("PropertiesPanelWidth",
                typeof(double), typeof(SignalCentricStackedEditor),
                new PropertyMetadata(double.NaN));

        /// <summary>
        /// Dependency property for <see cref="ShowLargeNameEditor"/> 
        /// </summary>
        public static readonly DependencyProperty ShowLargeNameEditorProperty =
            DependencyProperty.Register("ShowLargeNameEditor",
                typeof(bool), typeof(SignalCentricStackedEditor),
                new PropertyMetadata(false));

        /// <summary>
        /// Dependency property for <see cref="PropertiesPanelMargin"/> 
        /// </summary>
        public static readonly DependencyProperty PropertiesPanelMarginProperty =
            DependencyProperty.Register("PropertiesPanelMargin",
                typeof(Thickness), typeof(SignalCentricStackedEditor),
                new PropertyMetadata(new Thickness(0)));

        /// <summary>
        /// Dependency property for <see cref="PropertiesPanelHeader"/> 
        /// </summary>
        public static readonly DependencyProperty PropertiesPanelHeaderProperty =
            DependencyProperty.Register("PropertiesPanelHeader",
                typeof(string), typeof(SignalCentricStackedEditor),
                new PropertyMetadata(Properties.Resources.Log));

        /// <summary>
        /// Dependency property for <see cref="ShowPropertiesInExpander"/> 
        /// </summary>
        public static readonly DependencyProperty ShowPropertiesInExpanderProperty =
            DependencyProperty.Register("ShowPropertiesInExpander",
                typeof(bool), typeof(SignalCentricStackedEditor),
                new PropertyMetadata(false, OnShowPropertiesInExpanderPropertyChanged));

        /// <summary>
        /// Dependency property for <see cref="OnlyAllowByteAlignedDoubles"/>
        /// </summary>
        public static readonly DependencyProperty OnlyAllowByteAlignedDoublesProperty =
            DependencyProperty.Register("OnlyAllowByteAlignedDoubles",
                typeof(bool), typeof(SignalCentricStackedEditor),
                new PropertyMetadata(false));
        #endregion

        #region Events
        /// <summary>
        /// Fired when the pending data has changed
        /// </summary>
        public event EventHandler<System.ComponentModel.PropertyChangedEventArgs>? PendingDataChanged;

        /// <summary>
        /// Fired when the Cancel button has been pressed
        /// </summary>
        public event EventHandler? CancelPressed;
        #endregion

        #region Custom Properties
        /// <summary>
        /// DataFrames to be used when adding a existing data signal to a data frame
        /// </summary>
        public ObservableCollection<Melmevo.DataSource.Can.DataFrame> DataFrames
        {
            get => (ObservableCollection<Melmevo.DataSource.Can.DataFrame>)GetValue(DataFramesProperty);
            set => SetValue(DataFramesProperty, value);
        }

        /// <summary>
        /// True if multiplexing is supported
        /// </summary>
        public bool SupportsMultiplexing
        {
            get => (bool)GetValue(SupportsMultiplexingProperty);
            set => SetValue(SupportsMultiplexingProperty, value);
        }

        /// <summary>
        /// Gets or sets the selected data frame
        /// </summary>
        public Melmevo.DataSource.Can.IDataFrame SelectedDataFrame
        {
            // The property is registered with type DataFrame, so only a DataFrame or null can be
            // stored even though the property is typed IDataFrame; this cast relies on that.
            get => (Melmevo.DataSource.Can.DataFrame)GetValue(SelectedDataFrameProperty);
            set => SetValue(SelectedDataFrameProperty, value);
        }

        /// <summary>
        /// Runs when SelectedDataFrame changes. A new DataFrame is cloned into PendingFrame, so
        /// edits only ever touch the copy. A null or non-DataFrame value returns early and leaves
        /// the current pending frame in place.
        /// </summary>
        private static void SelectedDataFrameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not SignalCentricStackedEditor editor || e.NewValue is not DataFrame newFrame)
            {
                return;
            }

            // Going through the PendingFrame setter moves the pending signal into the clone and
            // moves the change handler onto it.
            editor.PendingFrame = (IDataFrame)newFrame.Clone();
        }

        /// <summary>
        /// Handler attached to whichever frame is currently pending. A change to ContainedSignals
        /// refreshes the reserved multiplexor region. Every change, whatever its property name, is
        /// then forwarded as PendingDataChanged with the frame as sender.
        /// </summary>
        private void FramePropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is not IDataFrame frame)
            {
                return;
            }

            switch (e.PropertyName)
            {
                case "ContainedSignals":
                    UpdateReservedSignalValues();
                    break;
            }

            PendingDataChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// True when the selected data frame differs to the pending data frame
        /// </summary>
        public bool DataFrameHasBeenModified =>
            SelectedDataFrame != null && PendingFrame != null && !SelectedDataFrame.Equals(pendingFrame);

        /// <summary>
        /// True when the selected signal differs to the pending signal
        /// </summary>
        public bool SignalHasBeenModified =>
            !(SelectedSignal is DataSignal selectedSignalItem &&
              PendingSignal is DataSignal pendingSignalItem &&
              selectedSignalItem.Equals(pendingSignalItem));

        /// <summary>
        /// Gets or sets the selected signal
        /// </summary>
        public Melmevo.DataSource.Can.IDataSignal SelectedSignal
        {
            // As with SelectedDataFrame, the registered type is DataSignal, so only a DataSignal
            // or null can be stored here.
            get => (Melmevo.DataSource.Can.DataSignal)GetValue(SelectedSignalProperty);
            set => SetValue(SelectedSignalProperty, value);
        }

        /// <summary>
        /// Runs when SelectedSignal changes. A new signal is cloned into PendingSignal, whose
        /// setter swaps it into the pending frame's signal list.
        /// </summary>
        private static void SelectedSignalChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            if (d is not SignalCentricStackedEditor editor)
            {
                return;
            }

            if (e.NewValue is not IDataSignal dataSignal)
            {
                // Clearing a selection that held a DataSignal resets the editor. Clearing an
                // already empty selection does nothing.
                if (e.OldValue is DataSignal)
                {
                    // Inside CleanDown, SelectedSignal is already null here, so CleanDown takes
                    // its reset branch and replaces the pending signal with a new DataSignal.
                    editor.CleanDown();
                }

                return;
            }

            editor.PendingSignal = (DataSignal)((ICloneable)dataSignal).Clone();
        }

        /// <summary>
        /// Handler attached to whichever signal is currently pending. A DataFormat change fixes or
        /// frees the length, and a MultiplexorType change refreshes the reserved multiplexor
        /// region. Every change is forwarded as PendingDataChanged.
        /// </summary>
        private void SignalPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is not IDataSignal signal)
            {
                return;
            }

            switch (e.PropertyName)
            {
                case "DataFormat":
                    SignalDataFormatChanged(signal);
                    break;
                case "MultiplexorType":
                    UpdateReservedSignalValues();
                    break;
            }

            PendingDataChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Gets or sets the allowed data formats
        /// </summary>
        public ObservableCollection<Melmevo.DataSource.DataFormat> AllowedDataFormats
        {
            // The default list holds every DataFormat except RawBytes. A metadata default is one
            // collection object shared by every editor that keeps the default, so changing its
            // contents affects all of them.
            get => (ObservableCollection<Melmevo.DataSource.DataFormat>)GetValue(AllowedDataFormatsProperty);
            set => SetValue(AllowedDataFormatsProperty, value);
        }
        
        /// <summary>
        /// Gets or sets the allowed byte orders
        /// </summary>
        public ObservableCollection<Melmevo.DataSource.ByteOrder> AllowedByteOrders
        {
            // The default list holds every ByteOrder value and, like the data format default, is
            // one object shared by every editor that keeps it.
            get => (ObservableCollection<Melmevo.DataSource.ByteOrder>)GetValue(AllowedByteOrdersProperty);
            set => SetValue(AllowedByteOrdersProperty, value);
        }

        /// <summary>
        /// Gets or sets whether to show the flexible data rate CAN option.
        /// </summary>
        public bool ShowFlexibleDataRateCan
        {
            get => (bool)GetValue(ShowFlexibleDataRateCanProperty);
            set => SetValue(ShowFlexibleDataRateCanProperty, value);
        }

        /// <summary>
        /// Gets or sets wether to allow the length code to be zero.
        /// </summary>
        public bool AllowDataLengthCodeZero
        {
            get => (bool)GetValue(AllowDataLengthCodeZeroProperty);
            set => SetValue(AllowDataLengthCodeZeroProperty, value);
        }

        /// <summary>
        /// Gets or sets whether to show the data frame name option.
        /// </summary>
        public bool ShowDataFrameName
        {
            get => (bool)GetValue(ShowDataFrameNameProperty);
            set => SetValue(ShowDataFrameNameProperty, value);
        }

        /// <summary>
        /// Restricts the data formats that are available if the data length is too
        /// small. E.g. if the data length code is below 8, then don't show Float64 as an option.
        /// </summary>
        /// <param name="d">The calling SignalCentricStackedEditor object</param>
        /// <param name="baseValue">The viable signal data formats</param>
        /// <returns>Data formats that are viable given the current data length</returns>
        private static object? CoerceSignalDataFormats(
            DependencyObject d,
            object? baseValue)
        {
            if (d is not SignalCentricStackedEditor editor)
            {
                return baseValue;
            }

            // A new collection is built from the base value, so the removals below never change
            // the assigned list or the shared default.
            var signalDataFormats = new ObservableCollection<DataFormat>((
                ObservableCollection<DataFormat>)baseValue
            );

            // Example: a DataLengthCode of 6 drops Float64 but keeps Float32. A code of 3 drops
            // both. A code of 8 or more keeps the list whole. This runs only when WPF coerces the
            // property, such as when SignalDataFormats is set.
            if (editor.PendingFrame.DataLengthCode < 8)
            {
                signalDataFormats.Remove(DataFormat.Float64);
            }

            if (editor.PendingFrame.DataLengthCode < 4)
            {
                signalDataFormats.Remove(DataFormat.Float32);
            }

            return signalDataFormats;
        }

        /// <summary>
        /// Gets or sets the allowed data formats
        /// </summary>
        public ObservableCollection<DataFormat> SignalDataFormats
        {
            // Reading returns the coerced list, which may lack Float32 or Float64 compared with
            // the list that was assigned.
            get => (ObservableCollection<DataFormat>)GetValue(SignalDataFormatsProperty);
            set => SetValue(SignalDataFormatsProperty, value);
        }
        /// <summary>
        /// Gets or sets the allowed byte orders
        /// </summary>
        public ObservableCollection<ByteOrder> SignalByteOrders
        {
            get => (ObservableCollection<ByteOrder>)GetValue(SignalByteOrdersProperty);
            set => SetValue(SignalByteOrdersProperty, value);
        }

        /// <summary>
        /// Gets or sets the saved DataFrame
        /// </summary>
        public DataFrame OutputFrame
        {
            // Written by SavePendingChanges with a clone of the pending frame whose signal list
            // holds the cloned OutputSignal.
            get => (DataFrame)GetValue(OutputFrameProperty);
            set => SetValue(OutputFrameProperty, value);
        }

        /// <summary>
        /// Gets or sets the saved signal
        /// </summary>
        public DataSignal OutputSignal
        {
            get => (DataSignal)GetValue(OutputSignalProperty);
            set => SetValue(OutputSignalProperty, value);
        }
        
        /// <summary>
        /// Gets or sets whether to show the minimum and maximum bounds.
        /// </summary>
        public bool ShowMaximumAndMinimum
        {
            get => (bool)GetValue(ShowMaximumAndMinimumProperty);
            set => SetValue(ShowMaximumAndMinimumProperty, value);
        }

        /// <summary>
        /// Gets or sets horizontal alignment of the properties panel.
        /// </summary>
        public HorizontalAlignment PropertiesPanelHorizontalAlignment
        {
            get
            {
                return (HorizontalAlignment)GetValue(PropertiesPanelHorizontalAlignmentProperty);
            }
            set
            {
                SetValue(PropertiesPanelHorizontalAlignmentProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the width of the properties panel.
        /// </summary>
        public double PropertiesPanelWidth
        {
            get
            {
                // The default NaN leaves WPF to size the panel automatically.
                return (double)GetValue(PropertiesPanelWidthProperty);
            }
            set
            {
                SetValue(PropertiesPanelWidthProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets whether to show a larger name editor.
        /// </summary>
        public bool ShowLargeNameEditor
        {
            get => (bool)GetValue(ShowLargeNameEditorProperty);
            set => SetValue(ShowLargeNameEditorProperty, value);
        }

        /// <summary>
        /// Property for the margin on the properties panel
        /// </summary>
        public Thickness PropertiesPanelMargin
        {
            get
            {
                return (Thickness)GetValue(PropertiesPanelMarginProperty);
            }
            set
            {
                SetValue(PropertiesPanelMarginProperty, value);
            }
        }

        /// <summary>
        /// Sets the header of the Properties panel
        /// </summary>
        public string PropertiesPanelHeader
        {
            get
            {
                // The default text comes from the Log resource string.
                return (string)GetValue(PropertiesPanelHeaderProperty);
            }
            set
            {
                SetValue(PropertiesPanelHeaderProperty, value);
            }
        }


        /// <summary>
        /// Shows the properties in an expander.
        /// </summary>
        public bool ShowPropertiesInExpander
        {
            get
            {
                return (bool)GetValue(ShowPropertiesInExpanderProperty);
            }
            set
            {
                SetValue(ShowPropertiesInExpanderProperty, value);
            }
        }

        /// <summary>
        /// Moves PropertiesPanel out of mainStackPanel into a newly built AnimatedExpander placed
        /// at the same position, and wires the expander's events to the state broadcast.
        /// </summary>
        private static void OnShowPropertiesInExpanderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            
            // Acts only on a change from false to true. A change back to false leaves the layout
            // as it is.
            if (d is SignalCentricStackedEditor editor && e.NewValue is bool value && value && e.OldValue is bool oldValue && !oldValue)
            {
                // Dispatcher.Invoke runs the rebuild synchronously on the control's own thread.
                editor.Dispatcher.Invoke(() =>
                {
                    editor.PropertiesExpander = new AnimatedExpander
                    {
                        Name = "expander",
                        Header = new TextBlock()
                        {
                            Text = Properties.Resources.Properties,
                            FontSize = 18,
                            Foreground = System.Windows.Media.Brushes.Gray
                        },
                        Margin = new Thickness(0, 5, 0, 0),
                    };
                    // The expander takes the panel's slot before the panel is removed, so the
                    // order of the other children is kept. IndexOf only finds the panel while it
                    // is still a direct child of mainStackPanel.
                    editor.mainStackPanel.Children.Insert(editor.mainStackPanel.Children.IndexOf(editor.PropertiesPanel),
                        editor.PropertiesExpander);
                    editor.mainStackPanel.Children.Remove(editor.PropertiesPanel);
                    // Only the left margin changes, reduced by 20; for example, a left margin of
                    // 25 becomes 5, and the top, right and bottom values are kept.
                    editor.PropertiesPanel.Margin = new Thickness(editor.PropertiesPanel.Margin.Left - 20, editor.PropertiesPanel.Margin.Top,
                        editor.PropertiesPanel.Margin.Right, editor.PropertiesPanel.Margin.Bottom);
                    editor.PropertiesExpander.Content = editor.PropertiesPanel;
                    // Both events use one handler, which broadcasts the new state; the finalizer
                    // detaches them.
                    editor.PropertiesExpander.Expanded += editor.PropertiesExpander_ExpandedOrCollapsed;
                    editor.PropertiesExpander.Collapsed += editor.PropertiesExpander_ExpandedOrCollapsed;
                });
                
            }
        }

        /// <summary>
        /// If true then if the signal is a Double i.e. FLoat64 then the start bit must select a whole byte.
        /// </summary>
        public bool OnlyAllowByteAlignedDoubles
        {
            get
            {
                return (bool)GetValue(OnlyAllowByteAlignedDoublesProperty);
            }
            set
            {
                SetValue(OnlyAllowByteAlignedDoublesProperty, value);
            }
        }

        /// <summary>
        /// Null until ShowPropertiesInExpander first turns true, so the code that uses it checks
        /// for null.
        /// </summary>
        private AnimatedExpander PropertiesExpander { get; set; }
        #endregion

        #region Readonly Variables
        /// <summary>
        /// Set through MultiplexorPair. Its Signal defines the reserved region shown in the data
        /// field, and its Frame seeds the pending frame.
        /// </summary>
        private DataFrameSignalPair? multiplexorPair;
        #endregion

        #region Writeable Variables
        private bool isLengthReadOnly;
        /// <summary>
        /// Starts as an empty DataSignal so the constructor can attach its handler before any
        /// selection.
        /// </summary>
        private IDataSignal? pendingSignal = new DataSignal();
        /// <summary>
        /// The initial frame does not contain the initial signal. That link is only made when a
        /// frame is assigned through the PendingFrame setter.
        /// </summary>
        private IDataFrame? pendingFrame = new DataFrame();
        /// <summary>
        /// Backing fields for the commands, each created on first read.
        /// </summary>
        private RelayCommand? commitChangesCommand;
        private RelayCommand? recalculateMinMaxCommandBackingField;
        private RelayCommand? cancelCommand;
        #endregion

        #region Constructors
        /// <summary>
        /// Instantiates a new instance of the SignalCentricStackedEditor class
        /// </summary>
        public SignalCentricStackedEditor()
        {
            // InitializeComponent runs first so the named child controls exist. RegisterAll then
            // subscribes this editor to each message type it implements IRecipient for, and the
            // messenger holds it by a weak reference.
            InitializeComponent();
            WeakReferenceMessenger.Default.RegisterAll(this);
            // The field initializers bypass the PendingSignal and PendingFrame setters, so the
            // handlers are attached here by hand.
            pendingSignal.PropertyChanged += SignalPropertyChanged;
            pendingFrame.PropertyChanged += FramePropertyChanged;
        }
        #endregion

        #region Destructors
        /// <summary>
        /// Destructor to remove all event handlers
        /// </summary>
        ~SignalCentricStackedEditor()
        {
            // Undoes the constructor's registration and detaches the handlers from the current
            // pending objects and from the expander, if one was built.
            WeakReferenceMessenger.Default.UnregisterAll(this);
            pendingSignal.PropertyChanged -= SignalPropertyChanged;
            pendingFrame.PropertyChanged -= FramePropertyChanged;
            if (PropertiesExpander is not null)
            {
                PropertiesExpander.Expanded -= PropertiesExpander_ExpandedOrCollapsed;
                PropertiesExpander.Collapsed -= PropertiesExpander_ExpandedOrCollapsed;
            }
        }
        #endregion
        #region Properties
        /// <summary>
        /// Stores whether the current length is not modifiable
        /// </summary>
        public bool IsLengthReadOnly
        {
            get => isLengthReadOnly;
            set
            {
                isLengthReadOnly = value;
                // Raises change notification so bindings see when SignalDataFormatChanged locks or
                // unlocks the length.
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The temporary frame being used by the composite editor
        /// </summary>
        public IDataFrame? PendingFrame
        {
            get => pendingFrame;
            set
            {
                // The old frame loses its handler and the pending signal before the new frame
                // gains both. This keeps the pending signal inside whichever frame is pending.
                // Assigning null only detaches.
                if (pendingFrame is not null)
                {
                    pendingFrame.PropertyChanged -= FramePropertyChanged;
                    pendingFrame.ContainedSignals.Remove(pendingSignal);
                }
                pendingFrame = value;
                pendingFrame?.ContainedSignals.Add(pendingSignal);
                // Refreshed on every assignment, because the reserved region depends on
                // PendingFrame being non-null.
                UpdateReservedSignalValues();
                if (pendingFrame is not null)
                {
                    pendingFrame.PropertyChanged += FramePropertyChanged;
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The temporary signal being used by the composite editor
        /// </summary>
        public IDataSignal? PendingSignal
        {
            get => pendingSignal;
            set
            {
                // Mirrors PendingFrame. The old signal is detached and taken out of the pending
                // frame, and the new one is wired and added, so earlier pending signals do not
                // stay in the frame's list.
                if (pendingSignal is not null)
                {
                    pendingSignal.PropertyChanged -= SignalPropertyChanged;
                    pendingFrame?.ContainedSignals.Remove(pendingSignal);
                }
                pendingSignal = value;
                if (pendingSignal is not null)
                {
                    pendingSignal.PropertyChanged += SignalPropertyChanged;
                    pendingFrame?.ContainedSignals.Add(pendingSignal);
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The pair of multiplexor and SR frame to use
        /// </summary>
        public DataFrameSignalPair? MultiplexorPair
        {
            get => multiplexorPair;
            set
            {
                // A pair with a frame replaces the pending frame with a clone of that frame, which
                // also moves the pending signal into it. A null pair, or a pair without a frame,
                // keeps the pending frame and only refreshes the reserved region.
                multiplexorPair = value;
                if (multiplexorPair?.Frame is not null)
                {
                    PendingFrame = (IDataFrame)((ICloneable)multiplexorPair.Frame).Clone();
                }

                UpdateReservedSignalValues();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the commit changes command
        /// </summary>
        public RelayCommand CommitChangesCommand
        {
            // Created on first read and then reused. Its can-execute check is IsPendingStateValid,
            // evaluated whenever the command is queried.
            get => commitChangesCommand ?? (commitChangesCommand = new RelayCommand(SavePendingChanges, IsPendingStateValid));
            private set => commitChangesCommand = value;
        }

        /// <summary>
        /// Gets the command the recalculate the min/max command
        /// </summary>
        public RelayCommand RecalculateMinMaxCommand => recalculateMinMaxCommandBackingField ?? (recalculateMinMaxCommandBackingField = new RelayCommand(RecalculateMinMax));

        #endregion Properties

        #region Functions

        /// <summary>
        /// Sends this editor's new expansion state on the default messenger. Every registered
        /// editor, this one included, applies it in its Receive handler for this message type.
        /// </summary>
        private void PropertiesExpander_ExpandedOrCollapsed(object sender, RoutedEventArgs e)
        {
            if (sender is AnimatedExpander expander)
            {
                WeakReferenceMessenger.Default.Send(SignalPropertiesExpanderStateChangeMessage.Create(expander.IsExpanded,
                    SignalPropertiesExpanderStateChangeMessage.MessageType.ExpanderStateChanged));
            }
        }

        private void SignalDataFormatChanged(IDataSignal dataSignal)
        {
            // Float formats have fixed widths, so Float64 sets Length to 64 and Float32 sets it to
            // 32, and both lock the length. Any other format unlocks the length and keeps whatever
            // length the signal had.
            switch (dataSignal.DataFormat)
            {
                case DataFormat.Float64:
                    dataSignal.Length = 64;
                    IsLengthReadOnly = true;
                    break;
                case DataFormat.Float32:
                    dataSignal.Length = 32;
                    IsLengthReadOnly = true;
                    break;
                default:
                    IsLengthReadOnly = false;
                    break;
            }
        }

        /// <summary>
        /// Gives the CommandBinding a method to call when saving
        /// </summary>
        public void SavePendingChanges()
        {
            // Both pending objects are cloned, so later edits don't reach the outputs. A clone
            // that is not a DataFrame gives a null OutputFrame and skips the list steps below.
            OutputFrame = PendingFrame.Clone() as DataFrame;
            OutputSignal = PendingSignal.Clone() as DataSignal;
            // The output frame's list is emptied and then given the separately cloned
            // OutputSignal. This leaves it holding only that signal, whatever the pending frame
            // contained.
            OutputFrame?.ContainedSignals.Clear();

            if (OutputFrame != null && !OutputFrame.ContainedSignals.Contains(OutputSignal))
            {
                OutputFrame.ContainedSignals.Add(OutputSignal);
            }

            // Runs after the outputs are written, so resetting the pending state does not alter
            // them.
            CleanDown();
        }

        /// <summary>
        /// Sets everything to defaults
        /// </summary>
        public void CleanDown()
        {
            // When a signal is selected, clearing it fires SelectedSignalChanged, which calls
            // CleanDown again. In that nested call SelectedSignal is null, so the else branch
            // replaces the pending signal, and the nested call also clears SelectedDataFrame.
            if (SelectedSignal is not null)
            {
                SelectedSignal = null;
            }
            else
            {
                // The outgoing signal is renamed while its handler is still attached, and is then
                // replaced. The setter takes it out of the pending frame and adds the new signal,
                // whose StartBit is then set to 0.
                PendingSignal.Name = "a";
                PendingSignal = new DataSignal();
                PendingSignal.StartBit = 0;
            }

            // After the nested call described above, SelectedDataFrame is already null, so the
            // else branch replaces the pending frame. When no signal was selected and a frame was,
            // only the selection is cleared, because SelectedDataFrameChanged ignores null.
            if (SelectedDataFrame is not null)
            {
                SelectedDataFrame = null;
            }
            else
            {
                // The outgoing frame is renamed and then replaced by an empty DataFrame, and the
                // setter moves the current pending signal into it.
                PendingFrame.Name = "a";
                PendingFrame = new DataFrame();
            }
        }

        #region Min/Max
        private void RecalculateMinMax()
        {
            // Writes straight to the pending signal, so each bound change also goes out through
            // SignalPropertyChanged as PendingDataChanged.
            PendingSignal.Minimum = CalculateMinimum();
            PendingSignal.Maximum = CalculateMaximum();
        }

        private double CalculateMinimum()
        {
            // The float formats return the full range of their type; for Float32 that is
            // float.MinValue widened to double.
            if (PendingSignal.DataFormat == DataFormat.Float32)
            {
                return float.MinValue;
            }

            if (PendingSignal.DataFormat == DataFormat.Float64)
            {
                return double.MinValue;
            }

            // Unsigned gives 0. Every other non-float format gives -(2^(Length-1) - 1); for a
            // Length of 8 that is -(128 - 1) = -127.
            var minimum = PendingSignal.DataFormat == DataFormat.Unsigned
                ? 0
                : (Math.Pow(2, (PendingSignal.Length - 1)) - 1) * -1;

            return minimum;
        }

        private double CalculateMaximum()
        {
            if (PendingSignal.DataFormat == DataFormat.Float32)
            {
                return float.MaxValue;
            }

            if (PendingSignal.DataFormat == DataFormat.Float64)
            {
                return double.MaxValue;
            }

            // Unsigned uses all Length bits, while other formats lose one bit to the sign. A
            // Length of 8 gives 2^8 - 1 = 255 unsigned and 2^7 - 1 = 127 otherwise.
            var maximum = Math.Pow(2, PendingSignal.Length - (PendingSignal.DataFormat == DataFormat.Unsigned ? 0 : 1)) - 1;

            return maximum;
        }
        #endregion Min/Max

        #region Reserved Signals
        /// <summary>
        /// Update the reserved region of the DataFieldVisualisation to show where the multiplexor is
        /// before enabling/disabling Signal Centric components.
        /// </summary>
        private void UpdateReservedSignalValues()
        {
            // Returns early while the visualisation control does not exist yet, which is before
            // InitializeComponent has created it.
            if (DataFieldVisualisationControl is null)
            {
                return;
            }

            IDataSignal? multiplexor = MultiplexorPair?.Signal;

            // The region is shown only for a Multiplexed pending signal when a pending frame and a
            // multiplexor pair signal exist. Otherwise length and start bit go to 0, and the byte
            // order keeps its last value.
            if (multiplexor is null || PendingFrame is null || PendingSignal?.MultiplexorType != MultiplexorType.Multiplexed)
            {
                DataFieldVisualisationControl.ReservedSignalLength = 0;
                DataFieldVisualisationControl.ReservedSignalStartBit = 0;
            }
            else
            {
                DataFieldVisualisationControl.ReservedSignalLength = multiplexor.Length;
                // The multiplexor's start bit is cast to int for the control, which receives the
                // multiplexor's own length and byte order alongside it.
                DataFieldVisualisationControl.ReservedSignalStartBit = (int)multiplexor.StartBit;
                DataFieldVisualisationControl.ReservedSignalByteOrder = multiplexor.ByteOrder;
            }
        }
        #endregion

        #region Command Can Execute Methods
        internal bool IsPendingStateValid()
        {
            // Every check must pass. A Multiplexed signal needs a Multiplexor, the base IsValid
            // must hold, and the name must pass three rules. The frame needs a non-empty name only
            // when ShowDataFrameName is true. The value type check covers Float64 alignment. The
            // && chain stops at the first failure.
            return
                   (PendingSignal.MultiplexorType != MultiplexorType.Multiplexed || PendingSignal.Multiplexor is not null)
                && IsValid
                && IsSignalNameValid(PendingSignal.Name)
                && (!ShowDataFrameName || !string.IsNullOrEmpty(PendingFrame.Name))
                && IsValueTypeValid(PendingSignal.DataFormat, (uint)PendingSignal.StartBit, OnlyAllowByteAlignedDoubles);
        }

        internal static bool IsSignalNameValid(string name)
        {
            // The name must pass the non-empty, start-character and allowed-character rules,
            // checked in that order with no culture. Evaluation stops at the first rule that
            // fails.
            return new StringMustBeNonEmptyRule().Validate(name, null).IsValid &&
                   new NameStartCharacterRule().Validate(name, null).IsValid &&
                   new NameAllowedCharactersRule().Validate(name, null).IsValid;
        }

        private bool IsValueTypeValid(DataFormat dataFormat, uint startBit, bool onlyAllowByteAlignedDoubles)
        {
            // Fails only when the format is Float64, alignment is required and the start bit is
            // not a multiple of 8. Example: a start bit of 12 gives 12 % 8 = 4 and fails, while 16
            // gives 0 and passes.
            return dataFormat != DataFormat.Float64 || startBit % 8 == 0 || !onlyAllowByteAlignedDoubles;
        }
        #endregion Command Can Execute Methods
        #endregion Functions
        #region Messages
        /// <inheritdoc/>
        public void Receive(RecalculateMinMaxMessage message)
        {
            // Runs the same command bindings use, so one sent message recomputes the pending
            // bounds in every registered editor.
            RecalculateMinMaxCommand.Execute(null);
        }

        /// <inheritdoc/>
        public void Receive(SetIsFlexibleDataRateCanEnabledMessage message)
        {
            // Does nothing without a pending frame. The flag goes on the pending copy, not on the
            // selected frame.
            if (PendingFrame is not null)
            {
                PendingFrame.IsFlexibleDataRate = message.Value;
            }
        }

        /// <inheritdoc/>
        public void Receive(SignalPropertiesExpanderStateChangeMessage message)
        {
            // Applies only ExpanderStateChanged messages, and only once the expander exists.
            // Editors that never moved their properties into an expander ignore the message.
            if (message.Token is SignalPropertiesExpanderStateChangeMessage.MessageType { } type
                && type == SignalPropertiesExpanderStateChangeMessage.MessageType.ExpanderStateChanged
                && PropertiesExpander is not null)
            {
                PropertiesExpander.IsExpanded = message.Value;
            }
        }
        #endregion
        #region CancelCommand

        /// <summary>
        /// Gets the command that cancels an edit
        /// </summary>
        public RelayCommand CancelCommand
        {
            // Only raises CancelPressed, with null event args. Pending and selected state are left
            // as they are.
            get => cancelCommand ?? (cancelCommand = new RelayCommand(() => CancelPressed?.Invoke(this, null)));
            private set => cancelCommand = value;
        }

        #endregion
        #region Overriden Functions
        /// <inheritdoc />
        protected override bool AreAllLogicalChildrenValid()
        {
            // Combines the IsValid flag of each named child editor, and stops at the first invalid
            // one.
            return MetadataPropertiesControl.IsValid &&
                   TypePropertiesControl.IsValid &&
                   NameEditorControl.IsValid &&
                   IdentifierPropertiesControl.IsValid &&
                   DataLengthPropertiesControl.IsValid &&
                   ValueAdjustmentSettingsControl.IsValid &&
                   DataFormatComboBoxControl.IsValid &&
                   DataFieldRegionControl.IsValid &&
                   ValueBoundsControl.IsValid;
        }
        #endregion
    }
}
