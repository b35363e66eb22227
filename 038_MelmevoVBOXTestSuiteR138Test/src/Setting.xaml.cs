namespace Melmevo.VBOXTestSuite.R138Test
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for Setting.xaml
    /// </summary>
    public partial class Setting : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Setting"/> class.
        /// </summary>
        public Setting()
        {
            // Loads the matching XAML, which declares no controls.
            this.InitializeComponent();
        }
    }
}
