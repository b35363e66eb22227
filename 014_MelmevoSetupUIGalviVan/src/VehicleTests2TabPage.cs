/*
 * A WPF UserControl that acts as a second vehicle-tests tab page; its code only builds the
 * declared content when it is constructed.
 */
using System.Resources;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Threading;

using Melmevo.MVVM;
using Melmevo.SetupUI.SetupUnitType;
using Melmevo.WPF.Controls;

using Melmevo.VDMS;
using Melmevo.SetupUI.Base;
using Melmevo.Core;
using Melmevo.Setup.Modules.Options;
using Melmevo.Setup.ModulesContract;
using Melmevo.SetupUI.Core;

namespace Melmevo.SetupUI.GalviVan
{
    public partial class VehicleTests2TabPage : UserControl
    {
        public VehicleTests2TabPage()
        {
            // Must run before any named child element is used, because this call is what creates
            // those elements.
            InitializeComponent();
        }
    }
}
