/*
 * Switches TestButton's caption between the localised Stop and Test strings according to its
 * checked state, refreshing it on load, on click and whenever the UI culture changes while the
 * control is loaded.
 */
using System.Windows;
using Infralution.Localization.Wpf;

namespace Melmevo.SetupUI.VBox
{
    /// <summary>
    /// Interaction logic for OutputControl.xaml
    /// </summary>
    public partial class OutputControl
    {
        public OutputControl()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateLocalisedResources();

            CultureManager.UICultureChanged += OnUICultureChanged;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // CultureManager's event is static, so without this removal it would keep a reference
            // to this control after it is unloaded.
            CultureManager.UICultureChanged -= OnUICultureChanged;
        }

        private void OnUICultureChanged(object sender, System.EventArgs e)
        {
            UpdateLocalisedResources();
        }

        private void OnTestButtonClick(object sender, RoutedEventArgs e)
        {
            UpdateLocalisedResources();
        }

        private void UpdateLocalisedResources()
        {
            // A null IsChecked counts as unchecked and shows Test.
            TestButton.Content = TestButton.IsChecked.HasValue && TestButton.IsChecked.Value ? Properties.Resources.Stop : Properties.Resources.Test;
        }
    }
}
