/*
 * Event data that carries a clicked icon's marker id; only this assembly creates it.
 */
using System;

namespace Melmevo.Charts;

public class ThresholdLineIconClickedEventArgs : EventArgs
{
    internal ThresholdLineIconClickedEventArgs(string eventmarkerid)
    {
        EventMarkerId = eventmarkerid;
    }
    public string EventMarkerId { get; }
}
