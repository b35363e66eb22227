using System.Windows;
using System.Windows.Controls;

#pragma warning disable S1118 // Utility classes should not have public constructors
namespace Melmevo.VBOXTestSuite.CustomTest
{
    /// <summary>
    /// Interaction logic for Setting.xaml.
    /// </summary>
    /// <remarks>
    /// Inherits from the <see cref="UserControl"/> class.
    /// </remarks>
    public partial class Setting : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Setting"/> class.
        /// </summary>
        public Setting()
        {
            // This loads the markup in Setting.xaml, including the element named main, so it must
            // run before that name is used.
            InitializeComponent();
        }
    }
}
#pragma warning restore S1118 // Utility classes should not have public constructors
