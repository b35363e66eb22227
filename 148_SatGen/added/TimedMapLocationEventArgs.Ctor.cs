internal partial class TimedMapLocationEventArgs
{
    /// <summary>
    /// The selected time on the timeline with the waypoint picked there, if any (its location and whether to
    /// centre the map on it and show its editor).
    /// </summary>
    public TimedMapLocationEventArgs(double? elapsedTime, MapLocationEventArgs locationEventArgs)
    {
        this.elapsedTime = elapsedTime;
        this.location = locationEventArgs?.Location;
        this.centreOnMap = locationEventArgs?.CentreOnMap ?? false;
        this.showEditor = locationEventArgs?.ShowEditor ?? false;
    }
}
