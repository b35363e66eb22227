/*
 * Code-behind for a WPF user control whose constructor only loads the content declared in its
 * XAML, with no other state or logic.
 */
using System.Windows;
using System.Windows.Controls;
using Melmevo.Core;

namespace Melmevo.SetupUI.GalviVan
{
    /// <summary>
    /// Interaction logic for CentrelineDriftSetupControl.xaml
    /// </summary>
    public partial class CentrelineDriftSetupControl : UserControl
    {
        public CentrelineDriftSetupControl()
        {
            InitializeComponent();
        }
    }
}
