/*
 * Lets the user choose how a CAN signal takes part in multiplexing and, for a multiplexed signal,
 * which multiplexor signal and value select it. Assigning DataFrames builds MultiplexorFrames, a
 * list that pairs each multiplexor signal with the frame holding it. Setting that list refreshes
 * AvailableSignalTypes, which offers Multiplexed only while the list has entries. A later change
 * of SignalType resets SelectedMultiplexor and MultiplexorValue to match the new type.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Melmevo.DataSource;
using Melmevo.DataSource.Can;
using Melmevo.WPF.Controls.CAN.Properties;

namespace Melmevo.WPF.Controls.CAN.Signal
{
    /// <summary>
    /// Interaction logic for TypeProperties.xaml
    /// </summary>
    public partial class TypeProperties : ComponentControlBase
    {
        public static readonly DependencyProperty SignalTypeProperty =
            DependencyProperty.Register("SignalType", typeof(MultiplexorType), typeof(TypeProperties), new PropertyMetadata(SignalTypeChanged));

        public static readonly DependencyProperty DataFramesProperty =
            DependencyProperty.Register("DataFrames", typeof(ObservableCollection<DataFrame>), typeof(TypeProperties), new PropertyMetadata(KnownDataFramesChanged));

        public static readonly DependencyProperty SelectedMultiplexorProperty =
            DependencyProperty.Register("SelectedMultiplexor", typeof(DataFrameSignalPair), typeof(TypeProperties));

        public static readonly DependencyProperty MultiplexorValueProperty =
            DependencyProperty.Register("MultiplexorValue", typeof(float?), typeof(TypeProperties));

        /// <summary>
        /// Backing store for MultiplexorFrames, created empty on first read if it was never
        /// assigned.
        /// </summary>
        private List<DataFrameSignalPair> multiplexorFrames;

        public TypeProperties()
        {
            // Runs before InitializeComponent, so AvailableSignalTypes already holds None and
            // Multiplexor when the XAML bindings first read it.
            UpdateAvailableSignalTypes();

            InitializeComponent();
        }

        private static void SignalTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TypeProperties properties = d as TypeProperties;

            // Don't continue if the properties are null or the new value is not a signal type.
            if (properties is null || !(e.NewValue is MultiplexorType signalType))
            {
                return;
            }

            // Reset the multiplexor value and the selected multiplexor if the signal is a multiplexed type.
            if (signalType == MultiplexorType.Multiplexed)
            {
                // No multiplexor is selected while MultiplexorFrames is empty; Multiplexed is only
                // offered while it holds at least one pair.
                properties.MultiplexorValue = 0;
                properties.SelectedMultiplexor = properties.MultiplexorFrames.FirstOrDefault();
            }
            else
            {
                // Types other than Multiplexed carry no multiplexor, so both values are cleared
                // rather than kept from an earlier choice.
                properties.MultiplexorValue = null;
                properties.SelectedMultiplexor = null;
            }
        }

        public MultiplexorType SignalType
        {
            get => (MultiplexorType)GetValue(SignalTypeProperty);
            set => SetValue(SignalTypeProperty, value);
        }

        /// <summary>
        /// The collection instance is created once and then only edited in place, so bindings to it
        /// see the items change.
        /// </summary>
        public ObservableCollection<MultiplexorType> AvailableSignalTypes { get; private set; }

        public ObservableCollection<DataFrame> DataFrames
        {
            get => (ObservableCollection<DataFrame>)GetValue(DataFramesProperty);
            set => SetValue(DataFramesProperty, value);
        }

        /// <summary>
        /// Runs only when the DataFrames collection itself is replaced; adding or removing frames
        /// inside it does not rebuild MultiplexorFrames. A null new value returns early and keeps
        /// the previous list. Example: frame A holds S1 (Multiplexor) and S2 (None), and frame B
        /// holds S3 (Multiplexor); the result is the pairs (A, S1) and (B, S3).
        /// </summary>
        private static void KnownDataFramesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TypeProperties properties = d as TypeProperties;

            // Don't continue if the properties are null or the new value for the data frames is null.
            if (properties is null || !(e.NewValue is ObservableCollection<DataFrame> sources))
            {
                return;
            }

            // An empty collection ends with an empty MultiplexorFrames, which withdraws
            // Multiplexed from the offered types.
            if (sources.Any() is false)
            {
                properties.MultiplexorFrames = new List<DataFrameSignalPair>();
            }

            // Get the list of multiplexed frames from all the data frames.
            properties.MultiplexorFrames = sources.SelectMany(message => message.ContainedSignals, (message, signal) => new { message, signal })
                                                  .Where(item => item.signal.MultiplexorType == MultiplexorType.Multiplexor)
                                                  .Select(item => new DataFrameSignalPair(item.message, item.signal))
                                                  .ToList();
        }

        public List<DataFrameSignalPair> MultiplexorFrames
        {
            get => multiplexorFrames ?? (multiplexorFrames = new List<DataFrameSignalPair>());
            // Only KnownDataFramesChanged replaces the list, and each replacement re-evaluates the
            // offered signal types before notifying bindings.
            private set
            {
                multiplexorFrames = value;
                UpdateAvailableSignalTypes();
                OnPropertyChanged(nameof(MultiplexorFrames));
            }
        }

        public DataFrameSignalPair SelectedMultiplexor
        {
            get => GetValue(SelectedMultiplexorProperty) as DataFrameSignalPair;
            set => SetValue(SelectedMultiplexorProperty, value);
        }

        public float? MultiplexorValue
        {
            get => (float?)GetValue(MultiplexorValueProperty);
            set => SetValue(MultiplexorValueProperty, value);
        }

        /// <summary>
        /// None and Multiplexor are always offered, while Multiplexed is added or removed depending
        /// on whether any multiplexor pair exists. The Contains checks mean repeated calls leave at
        /// most one copy of Multiplexed and never try to remove it when it is absent.
        /// </summary>
        private void UpdateAvailableSignalTypes()
        {
            if (AvailableSignalTypes == null)
            {
                AvailableSignalTypes = new ObservableCollection<MultiplexorType>
                {
                    MultiplexorType.None,
                    MultiplexorType.Multiplexor
                };
            }

            if (MultiplexorFrames.Any())
            {
                if (!AvailableSignalTypes.Contains(MultiplexorType.Multiplexed))
                {
                    AvailableSignalTypes.Add(MultiplexorType.Multiplexed);
                }
            }
            else
            {
                if (AvailableSignalTypes.Contains(MultiplexorType.Multiplexed))
                {
                    AvailableSignalTypes.Remove(MultiplexorType.Multiplexed);
                }
            }
        }

        /// <summary>
        /// Valid only if the type selector, the multiplexor selector and the multiplexor value host
        /// all report valid.
        /// </summary>
        protected override bool AreAllLogicalChildrenValid()
        {
            return SignalTypeHost.IsValid &&
                   MultiplexorSignalHost.IsValid &&
                   MultiplexorValueHost.IsValid;
        }
    }
}
