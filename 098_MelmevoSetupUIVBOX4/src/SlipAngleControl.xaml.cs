/*
 * Slip angle view whose offset combo box, when one selection replaces another, tells the module's
 * dual antenna to swap the removed offset for the added one.
 */
using System.Windows;
using System.Windows.Controls;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for SlipAngleControl.xaml
    /// </summary>
    public partial class SlipAngleControl : UserControl
    {
        public SlipAngleControl()
        {
            InitializeComponent();
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        	// Requiring exactly one added and one removed item skips the first selection, where
        	// nothing is removed. The casts assume the items are ImuLeverArmOffsets.
        	if (DataContext is ModuleSetup moduleSetup && moduleSetup.Module is IDualAntenna dualAntennaModule && e.AddedItems.Count == 1 && e.RemovedItems.Count == 1)
        	{
        		dualAntennaModule.DualAntenna.ChangeOffsetInUse((ImuLeverArmOffsets)e.RemovedItems[0], (ImuLeverArmOffsets)e.AddedItems[0]);
            }
        }
    }
}
