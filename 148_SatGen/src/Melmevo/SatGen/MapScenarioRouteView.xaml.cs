using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Infralution.Localization.Wpf;
using Melmevo.MapsLibrary;
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Maths;
using Melmevo.MapsLibrary;
using Melmevo.SatGen.Core;
using Melmevo.SatGen.Properties;
using Melmevo.SatGen;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Utilities;

namespace Melmevo.SatGen
{
    /// <summary>
    /// Interaction logic for MapScenarioRouteView.xaml
    /// </summary>
    public partial class MapScenarioRouteView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MapScenarioRouteView"/> class.
        /// </summary>
        public MapScenarioRouteView()
        {
            // Only the XAML is loaded here. The map route screen gets its content and behaviour
            // from that markup and its bound data context.
            this.InitializeComponent();
        }
    }
}
