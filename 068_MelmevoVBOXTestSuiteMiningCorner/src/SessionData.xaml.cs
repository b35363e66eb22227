/*
 * WPF user control whose code-behind only loads the XAML-defined layout through
 * InitializeComponent and keeps no state of its own.
 */
using System.Windows;
using System.Windows.Controls;

using Melmevo.DataSource;
using Melmevo.WPF.Controls;

namespace Melmevo.VBOXTestSuite.MiningCornerAnalysis
{
    /// <summary>
    /// Interaction logic for SessionData.xaml
    /// </summary>
    public partial class SessionData : UserControl
    {
        public SessionData()
        {
            InitializeComponent();
        }
    }
}
