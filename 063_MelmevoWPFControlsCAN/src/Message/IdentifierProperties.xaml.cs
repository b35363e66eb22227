/*
 * Edits a CAN message identifier and whether it uses an extended frame, and keeps an upper bound
 * on the identifier that views can bind to. A change to IsExtendedFrameCan runs
 * UpdateMaximumIdentifier through the property callback. That method sets MaximumCanIdentifier
 * and, when switching to standard frames, lowers Identifier to the 11-bit limit. The constructor
 * runs the same update once, so the bound is set before anything changes.
 */
using System.Windows;

namespace Melmevo.WPF.Controls.CAN.Message
{
    /// <summary>
    /// Interaction logic for IdentifierProperties.xaml
    /// </summary>
    public partial class IdentifierProperties : ComponentControlBase
    {
        public static readonly DependencyProperty IsExtendedFrameCanProperty =
            DependencyProperty.Register(nameof(IsExtendedFrameCan), typeof(bool), typeof(IdentifierProperties), new PropertyMetadata(IsExtendedFrameCanChanged));

        public static readonly DependencyProperty IdentifierProperty =
            DependencyProperty.Register(nameof(Identifier), typeof(uint), typeof(IdentifierProperties));

        /// <summary>
        /// Largest 11-bit standard CAN identifier, 2^11 − 1.
        /// </summary>
        private const int MAXIMUM_CAN_IDENTIFIER = 2047;
        /// <summary>
        /// Largest 29-bit extended CAN identifier, 2^29 − 1.
        /// </summary>
        private const int MAXIMUM_EXTENDED_FRAME_CAN_IDENTIFIER = 536870911;
        private int currentMaximumCanIdentifier;

        public IdentifierProperties()
        {
            InitializeComponent();

            // IsExtendedFrameCan still holds its default false here, so the bound starts at 2047.
            // The change callback does not run for a default value, so this call is what sets the
            // bound.
            UpdateMaximumIdentifier(IsExtendedFrameCan);
        }

        public bool IsExtendedFrameCan
        {
            get => (bool)GetValue(IsExtendedFrameCanProperty);
            set => SetValue(IsExtendedFrameCanProperty, value);
        }

        private static void IsExtendedFrameCanChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((d as IdentifierProperties) == null || !(e.NewValue is bool))
            {
                return;
            }

            (d as IdentifierProperties).UpdateMaximumIdentifier((bool)e.NewValue);
        }

        /// <summary>
        /// Lowers Identifier instead of rejecting it. With Identifier 3000 and isExtendedFrameCan
        /// false, the bound becomes 2047 and Identifier is set to 2047. Extended mode never changes
        /// Identifier.
        /// </summary>
        internal void UpdateMaximumIdentifier(bool isExtendedFrameCan)
        {
            MaximumCanIdentifier = isExtendedFrameCan ? MAXIMUM_EXTENDED_FRAME_CAN_IDENTIFIER : MAXIMUM_CAN_IDENTIFIER;

            if (isExtendedFrameCan == false && Identifier > MAXIMUM_CAN_IDENTIFIER)
            {
                Identifier = MAXIMUM_CAN_IDENTIFIER;
            }
        }

        public int MaximumCanIdentifier
        {
            get { return currentMaximumCanIdentifier; }
            set
            {
                currentMaximumCanIdentifier = value;
                // MaximumCanIdentifier is a plain CLR property, so bindings learn of the new bound
                // only through this notification.
                OnPropertyChanged(nameof(MaximumCanIdentifier));
            }
        }

        public uint Identifier
        {
            get => (uint)GetValue(IdentifierProperty);
            set => SetValue(IdentifierProperty, value);
        }

        protected override bool AreAllLogicalChildrenValid()
        {
            // Valid only when both hosts in the XAML report valid.
            return IsExtendedFrameCanHost.IsValid &&
                   MessageIdentifierHost.IsValid;
        }
    }
}
