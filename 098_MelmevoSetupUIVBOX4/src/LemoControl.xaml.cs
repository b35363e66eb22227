using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for LemoControl.xaml
    /// </summary>
    public partial class LemoControl : UserControl
    {
        #region Public Properties, Dependency Properties

        /// <summary>
        /// Dependency property for the Lemo label
        /// </summary>
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register(nameof(Label), typeof(string), typeof(LemoControl), new PropertyMetadata("Not Set"));

        /// <summary>
        /// Gets or sets the lemo label
        /// </summary>
        public string Label
        {
            // Returns the registered default "Not Set" until a value is assigned.
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        /// <summary>
        /// Dependency property for ShowLed.
        /// </summary>
        public static readonly DependencyProperty ShowLedProperty =
            DependencyProperty.Register(nameof(ShowLed), typeof(bool), typeof(LemoControl), new PropertyMetadata(false));

        /// <summary>
        /// Gets or sets a value indicating whether the LED visible.
        /// </summary>
        public bool ShowLed
        {
            // Defaults to false, so the LED stays hidden unless a caller sets it.
            get { return (bool)GetValue(ShowLedProperty); }
            set { SetValue(ShowLedProperty, value); }
        }
        #endregion
        //**************************************************************************/

        #region Public Events/Methods
        /// <summary>
        /// Initialises a new instance of Melmevo.SetupUI.VBOX4.LemoControl class
        /// </summary>
        public LemoControl()
        {
            InitializeComponent();
        }
        #endregion
    }
}
