using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for UnitTypeTabPage.xaml
    /// </summary>
    public partial class UnitTypeTabPage : UserControl
    {
        public UnitTypeTabPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Identifies the Title dependency property.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(UnitTypeTabPage), new FrameworkPropertyMetadata("Module"));

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        [Description("Channel table title displayed at the top"), Category("Misc"), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string Title
        {
            // Returns "Module" until something sets it. Because it is a dependency property, XAML
            // bindings and styles can supply it.
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }
    }
}
