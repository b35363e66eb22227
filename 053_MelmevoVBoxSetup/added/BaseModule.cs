using System;
using System.Collections.Generic;
using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Base of every module the set-up program talks to: the units it connects to
    /// (<see cref="MelmevoModule"/>) and the CAN modules behind them (<see cref="CanBaseModule"/>).
    /// </summary>
    public abstract class BaseModule : BasePropertyChanged
    {
    }
}
