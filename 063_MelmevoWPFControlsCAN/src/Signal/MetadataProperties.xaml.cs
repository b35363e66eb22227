using System.Windows;
// ReSharper disable EventExceptionNotDocumented

namespace Melmevo.WPF.Controls.CAN.Signal
{
    /// <summary>
    /// Provides and edits data regarding an CAN signal's metadata properties.
    /// </summary>
    public partial class MetadataProperties
    {
        /// <summary>
        /// The signal name property
        /// </summary>
        public static readonly DependencyProperty SignalNameProperty = DependencyProperty.Register(
            "SignalName",
            typeof(string),
            typeof(MetadataProperties));

        /// <summary>
        /// The signal units property
        /// </summary>
        public static readonly DependencyProperty SignalUnitsProperty = DependencyProperty.Register(
            "SignalUnits",
            typeof(string),
            typeof(MetadataProperties));

        /// <summary>
        /// Initializes a new instance of the <see cref="MetadataProperties"/> class.
        /// </summary>
        public MetadataProperties()
        {
            // The named editor hosts used by AreAllLogicalChildrenValid exist only after the XAML
            // is initialised.
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the name of the signal.
        /// </summary>
        /// <value>
        /// The name of the signal.
        /// </value>
        public string SignalName
        {
            // A direct cast is used, so a null or unset name comes back as null.
            get => (string)GetValue(SignalNameProperty);
            set => SetValue(SignalNameProperty, value);
        }

        /// <summary>
        /// Gets or sets the signal units.
        /// </summary>
        /// <value>
        /// The signal units.
        /// </value>
        public string SignalUnits
        {
            get => (string)GetValue(SignalUnitsProperty);
            set => SetValue(SignalUnitsProperty, value);
        }

        /// <summary>
        /// Determines whether all logical children are valid.
        /// </summary>
        /// <returns>
        /// <c>true</c> if all children are valid, <c>false</c> otherwise.
        /// </returns>
        protected override bool AreAllLogicalChildrenValid() => SignalNameHost.IsValid && SignalUnitsHost.IsValid;
    } // End of class.
} // End of namespace.
