namespace Melmevo.VBOXTestSuite.R139Test
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for Setting.xaml.
    /// </summary>
    public partial class Setting : UserControl
    {
        /// <summary>
        /// The control has no content, so the constructor only loads the XAML.
        /// </summary>
        public Setting()
        {
            this.InitializeComponent();
        }
    }
}
