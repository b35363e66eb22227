/*
 * A WPF UserControl that acts as a tab page; its code only builds the control's declared content
 * when it is constructed.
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
    public partial class CentrelineTestTabPage : UserControl
    {
        public CentrelineTestTabPage()
        {
            // Creates the declared child elements; without this call the page shows nothing and
            // named elements stay null.
            InitializeComponent();
        }
    }
}
