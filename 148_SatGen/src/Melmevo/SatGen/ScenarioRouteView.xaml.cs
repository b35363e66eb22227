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
    /// Interaction logic for ScenarioRouteView.xaml
    /// </summary>
    public partial class ScenarioRouteView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScenarioRouteView"/> class.
        /// </summary>
        public ScenarioRouteView()
        {
            // The constructor only loads the XAML through InitializeComponent; this view's layout
            // and behaviour come from that markup and its bindings.
            this.InitializeComponent();
        }
    }
}
