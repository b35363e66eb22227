/*
 * Ribbon control that closes its file menu drop-down whenever the MainViewModel in its DataContext
 * raises ScenarioReloaded. It subscribes in the constructor if that view model is already present,
 * otherwise on DataContextChanged, and unsubscribes when unloaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SatGen
{
    /// <summary>
    /// Interaction logic for RibbonView.xaml
    /// </summary>
    public partial class RibbonView : UserControl
    {
        public RibbonView()
        {
            this.InitializeComponent();
            // If the DataContext is not yet a MainViewModel, subscribing is deferred until the
            // DataContext changes.
            if (this.DataContext is MainViewModel viewModel)
            {
                viewModel.ScenarioReloaded += OnCloseDropDownRequested;
            }
            else
            {
                this.DataContextChanged += this.RibbonView_OnDataContextChanged;
            }
        }

        private void OnCloseDropDownRequested(object sender, EventArgs e)
        {
            this.FileMenuRibbonButton.CloseDropDownCommand.Execute(null);
        }

        private void RibbonView_OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is MainViewModel viewModel)
            {
                // Pairs with the subscription made in the constructor or in the DataContextChanged
                // handler.
                viewModel.ScenarioReloaded -= this.OnCloseDropDownRequested;
            }
        }

        private void RibbonView_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext is MainViewModel viewModel)
            {
                viewModel.ScenarioReloaded += this.OnCloseDropDownRequested;
            }
        }
    }
}
