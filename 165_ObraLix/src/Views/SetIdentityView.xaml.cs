/*
 * Code-behind for a WPF user control whose constructor builds the content declared in its XAML
 * markup.
 */
using Melmevo.Core;
using System.Windows;
using System.Windows.Controls;

namespace ObraLix.Views
{
    /// <summary>
    /// Interaction logic for SetIdentityView.xaml
    /// </summary>
    public partial class SetIdentityView : UserControl
    {
        #region Constructor

        public SetIdentityView()
        {
            // Creates and wires the markup's elements, so it must run before any named element is
            // used.
            InitializeComponent();
        }
        #endregion
    }
}
