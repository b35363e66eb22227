/*
 * Builds one leg between two waypoints as an optional hold at the start, a curve, and an optional
 * hold at the end, then totals them.
 */
using System.Threading;
using Melmevo.Kinematics;

internal sealed class WaypointTransition : Route
{
	private readonly Waypoint waypoint1;
	private readonly Waypoint waypoint2;

	public WaypointTransition
	(
		Waypoint a,
		Waypoint b,
		in bool looped,
		Dynamics dynamics,
		in double defaultVelocity,
		in CancellationToken? cancellationToken = null
	)
		: base(dynamics)
	{
		waypoint1 = a;
		waypoint2 = b;

		var dynamicsRef = Dynamics;

		var aLocRef = a.Location;
		var bLocRef = b.Location;

		double velocity1 = a.Velocity ?? defaultVelocity;
		// Continuation legs drop the start hold, because the route builder's previous part already
		// ends with this waypoint and its hold.
		double delay = looped ? 0 : a.Delay;
		double delay2 = b.Delay;

		var sign = delay2 > 0 ? TravelDirection.Positive : TravelDirection.Negative;

		if (delay > 0)
		{
			SectionList.AddLast(new DelaySection(aLocRef, delay));
		}

		var arc1 = new CurveSection(aLocRef, bLocRef, 0, velocity1, 0, sign, dynamicsRef, cancellationToken);
		// A curve at or below this length adds no section.
		if (arc1.Length > Constants.GetDouble(6))
		{
			SectionList.AddLast(arc1);
		}

		if (delay2 > 0)
		{
			var arc2 = new DelaySection(bLocRef, delay2);
			SectionList.AddLast(arc2);
		}

		UpdateTotals(null);
	}

	private protected override void UpdateTotals(in double? a = null)
	{
		base.UpdateTotals(a);
		if (a != null)
		{
			waypoint1.RouteTime = a.Value;
			// Arrival excludes the closing hold: start 10, Time 25 and Delay 5 give 30.
			waypoint2.RouteTime = a.Value + Time - waypoint2.Delay;
		}
	}
}
