/*
 * Code-behind for a tab page that exposes an AdasV2CanGroup as a dependency property so its XAML
 * can bind to it.
 */
using System.Windows;
using System.Windows.Controls;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    ///     Interaction logic for NewAdasTxIdentifiersTabPage.xaml.
    /// </summary>
    public partial class NewAdasTxIdentifiersTabPage
    {
        /// <summary>
        /// Defaults to null with no change callback, so setting it only stores the value for
        /// bindings.
        /// </summary>
        public static readonly DependencyProperty AdasCanGroupProperty = DependencyProperty.Register(nameof(AdasCanGroup), typeof(AdasV2CanGroup), typeof(NewAdasTxIdentifiersTabPage),
          new PropertyMetadata((PropertyChangedCallback)null));

        public AdasV2CanGroup AdasCanGroup
        {
            get => (AdasV2CanGroup)GetValue(AdasCanGroupProperty);
            set => SetValue(AdasCanGroupProperty, value);
        }

        public NewAdasTxIdentifiersTabPage()
        {
            InitializeComponent();
        }
    }
}
