namespace Melmevo.VBOXTestSuite.R138Test
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;

    /// <summary>
    /// The view that shows the session data of the R138 test.
    /// </summary>
    public partial class SessionData : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SessionData"/> class.
        /// </summary>
        public SessionData()
        {
            // Loads the matching XAML, which declares no controls.
            this.InitializeComponent();
        }
    }
}
