/*
 * Code-behind for the settings control. It keeps the embedded LaneDefinitionControl once that
 * control has loaded. It then asks that control to redraw whenever a color picker's selection
 * changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using Melmevo.Libraries.Adas;
using Melmevo.Libraries.Adas.Extensions;
using static Melmevo.Libraries.Adas.Vehicle;
using Melmevo.Libraries.Adas.Voronoi;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.Controls;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.VBOXTestSuite.PluginBase.SendReceivePacket;
using Rectangle = System.Windows.Shapes.Rectangle;
using UserControl = System.Windows.Controls.UserControl;

namespace Melmevo.VBOXTestSuite.ParkAssistTest
{
    /// <summary>
    /// Interaction logic for Setting.xaml
    /// </summary>
    public partial class Setting : UserControl
    {       
        LaneDefinitionControl laneDefinitionControl;
        
        public Setting()
        {
            InitializeComponent();
        }

        private void ColorPicker_OnSelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            // Both null checks make color changes before the lane control has loaded, or with no
            // refresh handler attached, do nothing.
            laneDefinitionControl?.RefreshRequest?.Invoke(sender, EventArgs.Empty);
        }

        private void LaneDefinitionControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            
            // The pattern variable shadows the field, so the field is set explicitly through this;
            // a sender of any other type leaves the field unchanged.
            if (!(sender is LaneDefinitionControl laneDefinitionControl)) return;
            this.laneDefinitionControl = laneDefinitionControl;
        }
    }
}
