using System.Windows.Controls;

#pragma warning disable S1118 // Utility classes should not have public constructors
namespace Melmevo.VBOXTestSuite.CustomTest
{
    /// <summary>
    /// Interaction logic for SessionData.xaml.
    /// </summary>
    /// <remarks>
    /// Inherits from the <see cref="UserControl"/> class.
    /// </remarks>
    public partial class SessionData : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SessionData"/> class.
        /// </summary>
        public SessionData()
        {
            // This loads the markup declared in SessionData.xaml, so it must run before any named
            // element is used.
            InitializeComponent();
        }
    }
}
#pragma warning restore S1118 // Utility classes should not have public constructors
