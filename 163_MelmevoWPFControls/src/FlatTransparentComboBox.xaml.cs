/*
 * ComboBox subclass whose look comes from its XAML; the constructor just loads that markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Interaction logic for FlatTransparentComboBox.xaml
    /// </summary>
    public partial class FlatTransparentComboBox : ComboBox
    {
        public FlatTransparentComboBox()
        {
            InitializeComponent();
        }
    }
}
