using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Melmevo.Geodetics;
using Melmevo.Utilities;
using Melmevo.Maths;
using AngleUnit = Melmevo.DataSource.AngleUnit;
using SpeedUnit = Melmevo.DataSource.SpeedUnit;
using System.Runtime.CompilerServices;

namespace Melmevo.Kinematics
{
	/// <summary>
	/// Represents a route with straight line sections and optional arcs segments between waypoints and the entry and exit of corners.
	/// </summary>
	public class StraightLineRoute : Route
	{
		private readonly IReadOnlyList<Waypoint> waypoints;
		private readonly CancellationToken cancellation;
		private readonly bool cancelled;

		/// <summary>
		/// Initialises a new instance of the <see cref="StraightLineRoute"/> class.
		/// </summary>
		/// <param name="waypoints">The waypoints, one should be specified for every coordinates change voluntarily or not.</param>
		/// <param name="dynamics">The <see cref="Dynamics"/> to use when calculating the route.</param>
		/// <param name="defaultVelocity">When velocity data is missing and cannot be interpolated from adjacent waypoints, this is the velocity that will be assumed at affected waypoints.</param>
		/// <param name="defaultApexLimit">When ApexLimit data is missing and cannot be interpolated from adjacent waypoints, this is the ApexLimit that will be assumed at affected waypoints. Set to zero to disable.</param>
		/// <param name="cancellationToken">A cancellation token to cancel the calculation during execution. When the token is cancelled, the <see cref="Cancelled"/> property will be true.</param>
		[MethodImpl(MethodImplOptions.AggressiveOptimization)]
		public StraightLineRoute(IReadOnlyList<Waypoint> waypoints, Dynamics dynamics, in double defaultVelocity = 0, in double defaultApexLimit = 0, in CancellationToken? cancellationToken = null)
			: this(waypoints, false, dynamics, defaultVelocity, defaultApexLimit, in cancellationToken)
		{
		}

		[MethodImpl(MethodImplOptions.AggressiveOptimization)]
		private StraightLineRoute(IReadOnlyList<Waypoint> waypoints, bool finite, Dynamics dynamics, double defaultVelocity, double defaultApexLimit, in CancellationToken? cancellationToken)
			: base(dynamics)
		{
			// A null token falls back to CancellationToken.None, so the later
			// IsCancellationRequested checks never need a null test.
			this.cancellation = cancellationToken ?? CancellationToken.None;

			// An empty list is rejected before Split, which would otherwise return a single empty
			// part and fail at split[0].
			if (waypoints.Count < 1)
				throw new ArgumentException("At least one waypoint is required", nameof(waypoints));

			// Zero means "not supplied", so the velocity of the dynamics is used for every
			// waypoint that has none.
			if (defaultVelocity == 0)
				defaultVelocity = dynamics.HorizontalVelocity;

			this.waypoints = waypoints;

			// Split collapses repeated locations and breaks the list at every waypoint with a
			// delay, so each part runs from one stop to the next.
			var split = Split(waypoints);
			if (split.Length > 1)
			{
				// Each part is built as its own route in parallel; AsOrdered keeps the parts in
				// waypoint order when they are appended. Every part after the first is built with
				// finite set to true, so its starting delay is not added a second time and it does
				// not compute its own totals.
				foreach (var route in split.AsParallel().AsOrdered().Select((w, i) => new StraightLineRoute(w, i > 0, dynamics, defaultVelocity, defaultApexLimit, cancellation)))
					SectionList.AddLast(route);
			}
			else
			{
				// With a single part, the working list becomes the deduplicated waypoints rather
				// than the raw input.
				waypoints = split[0];
				this.waypoints = waypoints;

				// A single waypoint produces no travel, only a hold at that location.
				if (waypoints.Count == 1)
				{
					Geodetic geo = waypoints[0].Location;
					double delay = Constants.GetDouble(14);
					SectionList.AddLast(new DelaySection(geo, delay));
				}
				else if (waypoints.Count == 2)
				{
					SectionList.AddLast(new WaypointTransition(a: waypoints[0], b: waypoints[1], finite, dynamics, defaultVelocity, cancellation));
				}
				else
				{
					ApexSection? entry = null;

					// Each interior waypoint i is a corner between i-1 and i+1, so the first and
					// last waypoints never get a corner.
					for (int i = 1; i < waypoints.Count - 1; i++)
					{
						Geodetic a = waypoints[i - 1].Location;
						Geodetic b = waypoints[i].Location;
						Geodetic c = waypoints[i + 1].Location;

						ApexSection? curve = new ApexSection(a, b, c, waypoints[i - 1].Velocity ?? defaultVelocity, dynamics.LateralAcceleration, dynamics.LateralJerk, waypoints[i].ApexLimit ?? defaultApexLimit);

						// A corner that is both very short and sharply angled is dropped, and the
						// legs on either side are joined without an arc.
						if (curve.Length < Constants.GetDouble(6) && curve.ArcAngle > Constants.GetDouble(23))
							curve = null;

						// entry holds the exit of the previous corner arc. While it is set, the
						// next leg has to start from that arc and not from the waypoint.
						if (entry != null)
						{
							if (curve != null)
							{
								BlendSection arc = new(waypoints[i - 1], entry, curve, dynamics, defaultVelocity, cancellation);
								SectionList.AddLast(arc);
								entry = arc.ExitPoint;
							}
							else
							{
								// This corner has no arc, so the leg from the previous arc's exit
								// runs straight to this waypoint and clears the pending entry.
								SectionList.AddLast(new ApexSection2(waypoints[i - 1], entry, waypoints[i], dynamics, defaultVelocity, cancellation));
								entry = null;
							}
						}
						else if (curve != null)
						{
							var arc = new EntrySection(waypoints[i - 1], curve, finite, dynamics, defaultVelocity, cancellation);
							SectionList.AddLast(arc);
							entry = arc.ExitPoint;
						}
						else
						{
							SectionList.AddLast(new WaypointTransition(a: waypoints[i - 1], b: waypoints[i], finite, dynamics, defaultVelocity, cancellation));
						}

						// Cancellation is checked once per corner, so a long list can stop partway
						// through. The sections already added are left in place.
						if (cancellation.IsCancellationRequested)
						{
							cancelled = true;
							return;
						}
					}

					// The final leg starts either from the last corner's exit or from the
					// second-to-last waypoint.
					if (entry != null)
					{
						SectionList.AddLast(new ApexSection2(waypoints[waypoints.Count - 2], entry, waypoints[waypoints.Count - 1], dynamics, defaultVelocity, cancellation));
					}
					else
					{
						SectionList.AddLast(new WaypointTransition(waypoints[waypoints.Count - 2], waypoints[waypoints.Count - 1], finite, dynamics, defaultVelocity, cancellation));
					}

					//Join contiguous arcs where possible

					for (
						LinkedListNode<Section>? current = SectionList.Last;
						current != null && !cancellation.IsCancellationRequested; current = current.Previous
						)
					{
						if (current.Value is not ConnectedSection arc1 || arc1.EntryPoint == null)
							continue;
						if (current.Previous?.Value is ConnectedSection arc0)
							arc0.LinkEntry(arc1.EntryPoint);
					}
				}
			}

			//Cancellation requested whilst building route
			if (cancellation.IsCancellationRequested)
			{
				cancelled = true;
				return;
			}

			// Only the top-level route, or the first part, starts the time totals at zero.
			if (!finite)
				UpdateTotals(0);
		}

		/// <summary>
		/// Gets the <see cref="Waypoint"/> that this route is based on.
		/// </summary>
		public IReadOnlyList<Waypoint> Waypoints => waypoints;

		/// <summary>
		/// Gets a value indicating whether cancelling the route generation during execution.
		/// </summary>
		public bool Cancelled => cancelled;

		/// <summary>
		/// Consecutive waypoints at the same location are merged: their delays are added, and the
		/// later velocity is kept. Exact repeats are dropped. For example, delays 2 and 3 at one
		/// spot become a single waypoint with delay 5.
		/// </summary>
		private static Waypoint[][] Split(IReadOnlyList<Waypoint> raw)
		{
			List<Waypoint> unique = new(raw.Count);

			foreach (var current in raw)
			{
				if (unique.Count == 0)
				{
					unique.Add(current);
					continue;
				}

				Waypoint prev = unique[unique.Count - 1];

				if (current.Location != prev.Location)
				{
					unique.Add(current);
					continue;
				}

				if (current.Delay == prev.Delay && current.Velocity == prev.Velocity)
					continue;

				var updated = new Waypoint(prev.ID, prev.SecondaryID, prev.Location, current.Velocity, prev.Delay + current.Delay, prev.ApexLimit);
				unique[unique.Count - 1] = updated;
			}

			//Leave it be
			if (unique.Count <= 2)
			{
				return new[] { unique.ToArray() };
			}

			List<Waypoint[]> parts = new List<Waypoint[]>();
			List<Waypoint> part = new List<Waypoint>();

			for (int i = 0; i < unique.Count; i++)
			{
				part.Add(unique[i]);

				// A delayed waypoint other than the first one closes the current part. It also
				// opens the next part, unless it is the last waypoint, so neighbouring parts share
				// that stop.
				if (unique[i].Delay > 0 && i > 0)
				{
					parts.Add(part.ToArray());
					part.Clear();

					if (i < unique.Count - 1)
						part.Add(unique[i]);
				}
			}

			// A trailing part that holds only one waypoint cannot form a leg and is discarded.
			if (part.Count > 1)
				parts.Add(part.ToArray());

			return parts.ToArray();
		}

		/// <summary>
		/// Creates a route from a CSV file at a given path.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Each line holds the ID, latitude and longitude as its first comma separated values, together with the altitude, hold time, velocity and apex limit. Lines that cannot be read are skipped.
		/// </para>
		/// <para>
		/// Velocities given in kilometres per hour are converted before use.
		/// </para>
		/// </remarks>
		/// <param name="fileName">Path to the CSV file.</param>
		/// <param name="dynamics">The <see cref="Dynamics"/> to use when calculating the route.</param>
		/// <param name="angleUnit">The units that the latitude and longitude values are stored in.</param>
		/// <param name="speedUnit">The units that the speed values are stored in.</param>
		public static StraightLineRoute? FromCsvFile(string fileName, Dynamics dynamics, AngleUnit angleUnit, SpeedUnit speedUnit)
		{
			List<Waypoint> routePoints = new List<Waypoint>();
			try
			{
				foreach (var line in File.ReadLines(fileName).Where(x => x != null))
				{
					var parts = line.Split(",", StringSplitOptions.None);

					// Any line with fewer fields than the threshold, or too few to reach every
					// indexed field, is skipped.
					if (parts.Length < Constants.GetInt(4) || parts.Length <= Math.Max(Constants.GetInt(7), Math.Max(Constants.GetInt(6), Constants.GetInt(5))))
						continue;

					if (!(int.TryParse(parts[0], out int id) &&
						  double.TryParse(parts[1], out double latitude) &&
						  double.TryParse(parts[2], out double longitude) &&
						  double.TryParse(parts[Constants.GetInt(3)], out double altitude) &&
						  double.TryParse(parts[Constants.GetInt(5)], out double delay) &&
						  double.TryParse(parts[Constants.GetInt(6)], out double velocity) &&
						  double.TryParse(parts[Constants.GetInt(7)], out double apexLimit)))
					{
						continue;
					}

					// Kilometres per hour are divided down to the unit the route uses internally.
					if (speedUnit == SpeedUnit.KilometresPerHour)
						velocity /= Constants.GetDouble(24);

					if (angleUnit == AngleUnit.Degrees)
						routePoints.Add(new Waypoint(id, 0, Geodetic.FromDegrees(latitude, longitude, altitude), velocity, delay, apexLimit));
					else
						routePoints.Add(new Waypoint(id, 0, new Geodetic(latitude, longitude, altitude), velocity, delay, apexLimit));
				}
			}
			catch (Exception ex)
			{
				// Only file-access and argument errors turn into a null result. Every other
				// exception is rethrown.
				if (ex is not (ArgumentException or IOException or System.Security.SecurityException or UnauthorizedAccessException))
					throw;
				return null;
			}

			// A file with no readable lines gives null rather than throwing from the constructor.
			if (routePoints.Count == 0)
				return null;

			return new StraightLineRoute(routePoints, dynamics);
		}
	}
}
