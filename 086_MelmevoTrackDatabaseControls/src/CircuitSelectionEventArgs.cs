/*
 * Carries the circuit that was clicked or selected in the picker to CircuitSelectionEvent
 * handlers.
 */
using System;

namespace Melmevo.TrackDatabaseControls
{
    public class CircuitSelectionEventArgs : EventArgs
    {
        public Circuit SelectedCircuit { get; }

        public CircuitSelectionEventArgs(Circuit selectedCircuit)
        {
            SelectedCircuit = selectedCircuit;
        }
    }
}
