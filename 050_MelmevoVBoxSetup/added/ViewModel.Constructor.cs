using System.ComponentModel.Composition;
using System.Reflection;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The module's constructor, which no file of the part holds: ModuleSetup's MEF import (as the
    /// VBOX 4 module's and the robot module's take it), and the wheel speed inputs that the module
    /// always supports.
    /// </summary>
    public partial class ViewModel
    {
        [ImportingConstructor]
        public ViewModel([Import("ModuleSetup")] ModuleSetup moduleSetup)
            : base(moduleSetup, Assembly.GetExecutingAssembly())
        {
            if (IsWheelSpeedInputSupported)
            {
                CreateWheelSpeed();
            }
        }
    }
}
