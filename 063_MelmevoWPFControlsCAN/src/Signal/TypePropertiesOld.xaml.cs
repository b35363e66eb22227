/*
 * Edits a signal's multiplexing role from a flat collection of signals. Assigning CanSignals
 * refills Multiplexors with the signals whose type is Multiplexor. Each change to Multiplexors
 * raises CollectionChanged, which re-runs UpdateAvailableSignalTypes to offer or withdraw
 * Multiplexed. SignalType has no change callback here, so MultiplexorSignal and MultiplexorValue
 * keep their values when the type changes.
 */
using System.Linq;
using System.Windows;
using Melmevo.DataSource;
using Melmevo.WPF.Controls.CAN.Properties;
using System.Collections.ObjectModel;

namespace Melmevo.WPF.Controls.CAN.Signal
{
    /// <summary>
    /// Interaction logic for TypePropertiesOld.xaml
    /// </summary>
    public partial class TypePropertiesOld : ComponentControlBase
    {
        public static readonly DependencyProperty SignalTypeProperty =
           DependencyProperty.Register("SignalType", typeof(MultiplexorType), typeof(TypePropertiesOld));

        public static readonly DependencyProperty CanSignalsProperty =
            DependencyProperty.Register("CanSignals", typeof(ObservableCollection<ICanSignal>), typeof(TypePropertiesOld), new PropertyMetadata(CanSignalsChanged));

        public static readonly DependencyProperty MultiplexorSignalProperty =
            DependencyProperty.Register("MultiplexorSignal", typeof(ICanSignal), typeof(TypePropertiesOld));

        public static readonly DependencyProperty MultiplexorValueProperty =
            DependencyProperty.Register("MultiplexorValue", typeof(float), typeof(TypePropertiesOld));

        /// <summary>
        /// Backing store for Multiplexors. It is created once and then only cleared and refilled,
        /// so the handler attached in the constructor stays on the same instance.
        /// </summary>
        private ObservableCollection<ICanSignal> multiplexors;

        public TypePropertiesOld()
        {
            // Builds AvailableSignalTypes before the handler is attached and before the XAML
            // loads. Multiplexors is empty at this point, so only None and Multiplexor are
            // offered.
            UpdateAvailableSignalTypes();

            Multiplexors.CollectionChanged += Multiplexors_CollectionChanged;

            InitializeComponent();
        }

        ~TypePropertiesOld()
        {
            Multiplexors.CollectionChanged -= Multiplexors_CollectionChanged;
        }

        private void Multiplexors_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateAvailableSignalTypes();
        }

        public MultiplexorType SignalType
        {
            get { return (MultiplexorType)GetValue(SignalTypeProperty); }
            set { SetValue(SignalTypeProperty, value); }
        }

        public ObservableCollection<MultiplexorType> AvailableSignalTypes { get; private set; }

        public ObservableCollection<ICanSignal> CanSignals
        {
            get { return (ObservableCollection<ICanSignal>)GetValue(CanSignalsProperty); }
            set { SetValue(CanSignalsProperty, value); }
        }

        /// <summary>
        /// Runs only when the CanSignals collection is replaced, not when signals inside it change.
        /// Example: S1 (Multiplexor), S2 (None) and S3 (Multiplexor) leave Multiplexors holding S1
        /// and S3.
        /// </summary>
        private static void CanSignalsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TypePropertiesOld ctl = d as TypePropertiesOld;

            if (ctl != null)
            {
                // Clear raises a reset event, which withdraws Multiplexed. Each following Add
                // raises an add event, so Multiplexed returns with the first multiplexor found. A
                // null new value leaves the list empty.
                ctl.Multiplexors.Clear();

                (e.NewValue as ObservableCollection<ICanSignal>)?.Where((signal) => (signal.MultiplexorType == MultiplexorType.Multiplexor)).ToList().ForEach((signal) =>
                {
                    ctl.Multiplexors.Add(signal);
                });
            }
        }

        /// <summary>
        /// Only CanSignalsChanged fills this collection; no setter exists.
        /// </summary>
        public ObservableCollection<ICanSignal> Multiplexors
        {
            get { return multiplexors ?? (multiplexors = new ObservableCollection<ICanSignal>()); }
        }

        public ICanSignal MultiplexorSignal
        {
            get { return (ICanSignal)GetValue(MultiplexorSignalProperty); }
            set { SetValue(MultiplexorSignalProperty, value); }
        }

        /// <summary>
        /// This is a non-nullable float that defaults to 0, so an unset value reads the same as 0.
        /// </summary>
        public float MultiplexorValue
        {
            get { return (float)GetValue(MultiplexorValueProperty); }
            set { SetValue(MultiplexorValueProperty, value); }
        }

        /// <summary>
        /// Follows the same rule as in TypeProperties: Multiplexed is offered only while
        /// Multiplexors has items, and the Contains checks keep at most one copy.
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

            if (Multiplexors.Any())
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

        protected override bool AreAllLogicalChildrenValid()
        {
            return SignalTypeHost.IsValid &&
                   MultiplexorSignalHost.IsValid &&
                   MultiplexorValueHost.IsValid;
        }
    }
}
