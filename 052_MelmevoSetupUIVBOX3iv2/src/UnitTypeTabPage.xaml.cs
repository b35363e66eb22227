using System.Windows;
using System.Windows.Controls;
using QuaneniaSoftware.Windows.Controls;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// Interaction logic for UnitTypeTabPage.xaml
    /// </summary>
    public partial class UnitTypeTabPage : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnitTypeTabPage"/> class.
        /// </summary>
        public UnitTypeTabPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Identifies the <see cref="UnitTypeTabPage.Title"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title),
            typeof(string),
            typeof(UnitTypeTabPage),
            new FrameworkPropertyMetadata(
                "Module",
                FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// This gets or sets what the title should be when only one tab is displayed.
        /// </summary>
        /// <value>The title.</value>
        [System.ComponentModel.Description("Channel table title displayed at the top")]
        [System.ComponentModel.Category("Misc")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public string Title
        {
            // Backed by the dependency property so bindings and styles can set it. Defaults to
            // "Module".
            get { return (string)GetValue(TitleProperty); }
            // Only calls SetValue, because bindings and XAML bypass this setter, so logic added
            // here would not run.
            set { SetValue(TitleProperty, value); }
        }
    }
}
