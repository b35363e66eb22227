/*
 * Declares a check that takes an observable collection of API modules, plus read-only properties
 * for a flag and a version.
 */
using System;
using System.Collections.ObjectModel;

namespace Melmevo.VBox.Setup
{
    public interface IPassByNoiseVersionCheckRequired
    {
        bool PassByNoiseModuleChecked { get; }

        Version PassByNoiseVersion { get; }

        /// <summary>
        /// Takes the caller's collection instance itself, not a copy.
        /// </summary>
        void CheckForPassByNoiseModules(ObservableCollection<IVBoxApiModule> modules);
    }
}
