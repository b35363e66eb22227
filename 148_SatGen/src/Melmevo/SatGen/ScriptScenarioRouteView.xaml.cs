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
    /// Interaction logic for ScriptScenarioRouteView.xaml
    /// </summary>
    public partial class ScriptScenarioRouteView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptScenarioRouteView"/> class.
        /// </summary>
        public ScriptScenarioRouteView()
        {
            // The constructor just runs InitializeComponent. The script route screen's layout and
            // behaviour live in its XAML and bindings.
            this.InitializeComponent();
        }
    }
}
