namespace Melmevo.VBOXTestSuite.R139Test
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for SessionData.xaml.
    /// </summary>
    public partial class SessionData : UserControl
    {
        /// <summary>
        /// The control has no content, so the constructor only loads the XAML.
        /// </summary>
        public SessionData()
        {
            this.InitializeComponent();
        }
    }
}
