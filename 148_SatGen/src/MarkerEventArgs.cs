/*
 * Carries one change notification as event arguments: an event kind, plus an optional marker and
 * property name that default to null. All three are readonly fields set in the constructor and
 * exposed through getters.
 */
using Melmevo.MapsLibrary.Model;
using System;

internal class MarkerEventArgs : EventArgs
{

    /// <summary>
    /// No values are assigned explicitly, so the six leading entries take 0 to 5 and MarkerAdded is
    /// 6. Inserting or reordering entries shifts every later numeric value.
    /// </summary>
    internal enum EventKind
    {
        Value0,
        Value1,
        Value2,
        Value3,
        Value4,
        Value5,
        // The kinds the senders and listeners name.
        MarkerAdded,
        MarkerRemoved,
        MarkerUpdated,
        LocationUpdated,
        RouteChanged,
        RouteUpdated,
        EditedRouteChanged,
        EditedScenarioChanged,
        ScenarioReset,
        StartEndDelayChanged,
        ImportModeChanged,
        ImportStatus,
        ImportedTrajectoryDataChanged,
    };

    private readonly EventKind changeEvent;
    private readonly Marker marker;
    private readonly string propertyName;

    /// <summary>
    /// Callers leave marker or propertyName out when the event concerns no single marker or
    /// property.
    /// </summary>
    public MarkerEventArgs(EventKind eventType, Marker marker = null, string propertyName = null)
    {
        changeEvent = eventType;
        this.marker = marker;
        this.propertyName = propertyName;
    }

    public EventKind Event => changeEvent;

    public Marker Marker => marker;

    public string PropertyName => propertyName;
}
