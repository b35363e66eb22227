/*
 * Ribbon tab whose add-gauge and modify-gauge commands pass their parameter on to the matching
 * commands of the data context's DashBoardVM. Each command is created the first time its property
 * is read and is reused afterwards. Before forwarding, each handler unchecks its own ribbon
 * control, addGauge or modifyChannel. Adding is always enabled, while modifying asks the view
 * model's command whether it can run.
 */
using System.Windows;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Controls.GaugeControls;
using Melmevo.Core.Win;
using System.Windows.Controls.Ribbon;
using System.Windows.Controls.Primitives;
using Melmevo.Core;

namespace Melmevo.VBOXTestSuite.PluginBase.DashBoard
{
    /// <summary>
    /// Interaction logic for DashboardRibbonTab.xaml
    /// </summary>
    public partial class DashboardRibbonTab : RibbonTab
    {
        public DashboardRibbonTab()
        {
            InitializeComponent();
        }

        Melmevo.Core.MelmevoCommand addGaugeCommand;
        /// <summary>
        /// Created on the first read, so every binding shares one instance.
        /// </summary>
        public Melmevo.Core.MelmevoCommand AddGaugeCommand
        {
            get
            {
                if (addGaugeCommand == null)
                    addGaugeCommand = new Melmevo.Core.Win.MelmevoCommand(OnAddGauge, CanAddGauge);
                return addGaugeCommand;
            }
        }

        private void OnAddGauge(object parameter)
        {
            // The toggle is unchecked before the view model command runs.
            addGauge.IsChecked = false;
            (DataContext as PluginViewModelBase).DashBoardVM.AddGaugeCommand.Execute(parameter);
        }

        private bool CanAddGauge(object parameter)
        {
            // No condition applies, so adding a gauge is always enabled.
            return true;
        }

        Melmevo.Core.MelmevoCommand modifyGaugeCommand;
        public Melmevo.Core.MelmevoCommand ModifyGaugeCommand
        {
            get
            {
                if (modifyGaugeCommand == null)
                    modifyGaugeCommand = new Melmevo.Core.Win.MelmevoCommand(OnModifyGauge, CanModifyGauge);
                return modifyGaugeCommand;
            }
        }

        private void OnModifyGauge(object parameter)
        {
            modifyChannel.IsChecked = false;
            (DataContext as PluginViewModelBase).DashBoardVM.ModifyGaugeCommand.Execute(parameter);
        }

        private bool CanModifyGauge(object parameter)
        {
            // The enabled state follows the view model's command for the same parameter.
            return (DataContext as PluginViewModelBase).DashBoardVM.ModifyGaugeCommand.CanExecute(parameter);
        }
    }
}
