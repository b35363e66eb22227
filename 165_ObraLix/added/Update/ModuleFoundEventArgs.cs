using System;
using Melmevo.DataSource;

namespace ObraLix.Update
{
    /// <summary>
    /// Raised when the updater has read the identity of the connected unit.
    /// </summary>
    internal class ModuleFoundEventArgs : EventArgs
    {
        internal readonly UnitInformation UnitInformation;

        internal ModuleFoundEventArgs(UnitInformation unitInformation)
        {
            UnitInformation = unitInformation;
        }
    }
}
