/*
 * Models one section running along the surface path between two geodetic points, where the speed
 * change follows a SpeedProfile whose acceleration limits are scaled by radius/(radius+altitude).
 * The constructor fits the profile and may end the section short of the requested far point,
 * marking that end as clipped. All of the section's state is fixed once the constructor returns.
 * Queries by time or distance map into the profile and run it backwards for decelerating sections.
 * Two cached factors convert between surface distance and the altitude-scaled Length.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Melmevo.Geodetics;
using Melmevo.Kinematics;
using Melmevo.Maths;

internal sealed class ArcSection : Section
{
	/// <summary>
	/// Speed profile over surface distance, built from the slower to the faster scaled speed; the
	/// query methods mirror it when the section slows down.
	/// </summary>
	private readonly SpeedProfile __arc;

	/// <summary>
	/// Set when the section was collapsed or shortened at the entry end (EntryClipped) or the exit
	/// end (ExitClipped).
	/// </summary>
	private readonly Boolean __reducedEntryBraking;
	private readonly Boolean __reducedExitBraking;

	/// <summary>
	/// Altitude change per unit of surface distance, used to interpolate altitude linearly along
	/// the section.
	/// </summary>
	private readonly Double __altitudeStep;

	/// <summary>
	/// Inverse is Length/Distance and turns surface distance into travelled length; Forward is
	/// Distance/Length and does the reverse.
	/// </summary>
	private readonly Double __lengthFactorInverse;
	private readonly Double __lengthFactorForward;

	private readonly Double __radius;

	[MethodImpl( MethodImplOptions.AggressiveOptimization )]
	public ArcSection( in Geodetic entryLocation, in Geodetic exitLocation, in Double entryVelocity, in Double exitVelocity, in Double referenceAxisAcceleration, in Double referenceAxisDeceleration, TravelDirection behaviour )
	{
		// Velocities may be zero, but both acceleration limits must be strictly positive.
		if( entryVelocity < 0.0 )
		{
			throw new ArgumentOutOfRangeException( nameof( entryVelocity ), "must be zero or positive." );
		}

		if( exitVelocity < 0.0 )
		{
			throw new ArgumentOutOfRangeException( nameof( exitVelocity ), "must be zero or positive." );
		}

		if( referenceAxisAcceleration <= 0.0 )
		{
			throw new ArgumentOutOfRangeException( nameof( referenceAxisAcceleration ), "must be positive." );
		}

		if( referenceAxisDeceleration <= 0.0 )
		{
			throw new ArgumentOutOfRangeException( nameof( referenceAxisDeceleration ), "must be positive." );
		}

		// Each velocity is scaled by radius/(radius+altitude), which brings it down to the
		// surface. For example, 100 m/s at 6,371 m altitude on a 6,371,000 m radius becomes about
		// 99.9 m/s.
		Double entryRadius = entryLocation.GetGeocentricRadius();
		Double entrySpeedOfSound = entryVelocity * entryRadius / ( entryLocation.Altitude + entryRadius );

		Double exitRadius = exitLocation.GetGeocentricRadius();
		Double exitSpeedOfSound = exitVelocity * exitRadius / ( exitLocation.Altitude + exitRadius );

		Double minVelocity = Math.Min( entrySpeedOfSound, exitSpeedOfSound );
		Double maxVelocity = Math.Max( entrySpeedOfSound, exitSpeedOfSound );

		// The reference acceleration limits are first scaled at the midpoint, using the mean
		// altitude. This only gives a first estimate of the profile's step.
		Double distance = entryLocation.SurfaceDistance( exitLocation, out Double bearing, out Double finalBearing );

		Geodetic midLocation = entryLocation.SurfaceTravel( bearing, Section.Half * distance );

		Double midAltitude = Section.Half * ( entryLocation.Altitude + exitLocation.Altitude );

		Double midRadius = midLocation.GetGeocentricRadius();

		Double normFactor = midRadius / ( midRadius + midAltitude );

		Double lateralAcceleration = referenceAxisAcceleration * normFactor;
		Double lateralDeceleration = referenceAxisDeceleration * normFactor;

		// Degenerate case: the points are under 2 m apart, or the scaled speeds are within 1E-3.
		// The section collapses to a single point with a single speed, at the entry for
		// MaxEntrySpeed and otherwise at the exit. The opposite end is marked clipped.
		if( ( distance < 2.0 ) || ( Math.Abs( entrySpeedOfSound - exitSpeedOfSound ) < 1E-3 ) )
		{
			if( behaviour == TravelDirection.MaxEntrySpeed )
			{
				this.EntryLocation = entryLocation;

				this.ExitLocation = entryLocation;

				this.EntryHeading = bearing;
				this.ExitHeading = bearing;

				this.EntryVelocity = entryVelocity;
				this.ExitVelocity = entryVelocity;

				__reducedExitBraking = true;
			}
			else
			{
				this.EntryLocation = exitLocation;

				this.ExitLocation = exitLocation;

				this.EntryHeading = finalBearing;
				this.ExitHeading = finalBearing;

				this.EntryVelocity = exitVelocity;
				this.ExitVelocity = exitVelocity;

				__reducedEntryBraking = true;
			}

			// A zero step angle, and the method returns before the timing and length assignments
			// at the end.
			Double stepAngle = 0.0;

			__arc = new SpeedProfile( in stepAngle, in minVelocity, in maxVelocity, in lateralAcceleration, in lateralDeceleration, behaviour );

			__radius = SpeedProfile.CalculateRadius( in minVelocity, in maxVelocity, in lateralAcceleration, in lateralDeceleration );

			return;
		}

		// The flag is true when the exit's scaled speed is below the entry's. The XOR picks the
		// profile end that is held. For example, MaxEntrySpeed with a faster exit gives false XOR
		// true, so MaxEntrySpeed. MaxEntrySpeed with a slower exit gives MaxExitSpeed.
		Boolean entrySpeedOfSoundLessThanExitSpeedOfSound = exitSpeedOfSound < entrySpeedOfSound;
		TravelDirection arcBehaviour = ( entrySpeedOfSoundLessThanExitSpeedOfSound ^ ( behaviour == TravelDirection.MaxEntrySpeed ) ) ? TravelDirection.MaxEntrySpeed : TravelDirection.MaxExitSpeed;

		__arc = new SpeedProfile( in distance, in minVelocity, in maxVelocity, in lateralAcceleration, in lateralDeceleration, arcBehaviour );

		// The profile is rebuilt with accelerations rescaled at the midpoint of the first step, so
		// the altitude factor matches where the speed change actually happens.
		Double refFactor = CalculateRefFactor( in entryLocation, in exitLocation, in distance, __arc.StepAngle, in bearing, behaviour );

		lateralAcceleration = referenceAxisAcceleration * refFactor;
		lateralDeceleration = referenceAxisDeceleration * refFactor;

		__arc = new SpeedProfile( in distance, in minVelocity, in maxVelocity, in lateralAcceleration, in lateralDeceleration, arcBehaviour );

		__radius = __arc.Radius;

		Double midRadius_2;

		// The step spans the whole distance to within 2 m. The free end's speed is taken from the
		// profile's min or max and scaled back up by (altitude+radius)/radius. It snaps to the
		// requested value when nearly equal.
		if( Math.Abs( __arc.StepAngle - distance ) < 2.0 )
		{
			this.EntryLocation = entryLocation;

			this.ExitLocation = exitLocation;

			this.EntryHeading = bearing;
			this.ExitHeading = finalBearing;

			midRadius_2 = Section.Half * ( entryRadius + exitRadius );
			if( behaviour == TravelDirection.MaxEntrySpeed )
			{
				this.EntryVelocity = entryVelocity;

				Double ref_vel = entrySpeedOfSoundLessThanExitSpeedOfSound ? __arc.MinVelocity : __arc.MaxVelocity;
				this.ExitVelocity = ref_vel * ( exitLocation.Altitude + exitRadius ) / exitRadius;

				if( FastMath.AlmostEquals( this.ExitVelocity, exitVelocity ) )
				{
					this.ExitVelocity = exitVelocity;
				}
			}
			else
			{
				this.ExitVelocity = exitVelocity;

				Double ref_vel = entrySpeedOfSoundLessThanExitSpeedOfSound ? __arc.MaxVelocity : __arc.MinVelocity;
				this.EntryVelocity = ref_vel * ( entryLocation.Altitude + entryRadius ) / entryRadius;

				if( FastMath.AlmostEquals( this.EntryVelocity, entryVelocity ) )
				{
					this.EntryVelocity = entryVelocity;
				}
			}
		}
		else
		{
			// The entry is held and the step is measured from the entry. The exit speed implied at
			// the step point uses an altitude interpolated linearly along the full distance.
			if( behaviour == TravelDirection.MaxEntrySpeed )
			{
				this.EntryLocation = entryLocation;

				this.EntryVelocity = entryVelocity;

				this.EntryHeading = bearing;

				Geodetic stepLocation = entryLocation.SurfaceTravel( bearing, __arc.StepAngle );

				Double stepRadius = stepLocation.GetGeocentricRadius();

				Double stepAltitude = entryLocation.Altitude + ( __arc.StepAngle / distance ) * ( exitLocation.Altitude - entryLocation.Altitude );

				Double ref_vel = entrySpeedOfSoundLessThanExitSpeedOfSound ? __arc.MinVelocity : __arc.MaxVelocity;
				this.ExitVelocity = ref_vel * ( stepAltitude + stepRadius ) / stepRadius;

				entryLocation.SurfaceTravel( bearing, __arc.StepAngle, out Double stepBearing );

				// This refines the profile until the implied exit speed is within 1E-3 of the
				// requested one. It stops early once the step angle leaves the open range (0,
				// distance − 2). Each pass turns the requested exit speed into a surface speed at
				// the current step point, then rebuilds the profile with a new refFactor.
				while( ( Math.Abs( this.ExitVelocity - exitVelocity ) > 1E-3 ) && ( __arc.StepAngle > 0.0 && __arc.StepAngle < distance - 2.0 ) )
				{
					ref_vel = exitVelocity * stepRadius / ( stepAltitude + stepRadius );

					minVelocity = Math.Min( entrySpeedOfSound, ref_vel );
					maxVelocity = Math.Max( entrySpeedOfSound, ref_vel );

					refFactor = CalculateRefFactor( in entryLocation, in exitLocation, in distance, __arc.StepAngle, in bearing, behaviour );

					lateralAcceleration = referenceAxisAcceleration * refFactor;
					lateralDeceleration = referenceAxisDeceleration * refFactor;

					__arc = new SpeedProfile( in distance, in minVelocity, in maxVelocity, in lateralAcceleration, in lateralDeceleration, arcBehaviour );

					stepLocation = entryLocation.SurfaceTravel( bearing, __arc.StepAngle, out stepBearing );

					stepRadius = stepLocation.GetGeocentricRadius();

					stepAltitude = entryLocation.Altitude + ( __arc.StepAngle / distance ) * ( exitLocation.Altitude - entryLocation.Altitude );

					ref_vel = entrySpeedOfSoundLessThanExitSpeedOfSound ? __arc.MinVelocity : __arc.MaxVelocity;
					this.ExitVelocity = ref_vel * ( stepAltitude + stepRadius ) / stepRadius;
				}

				// The step reached the far point, so the section keeps the requested exit location
				// and final bearing.
				if( FastMath.AlmostEquals( __arc.StepAngle, distance ) )
				{
					this.ExitLocation = exitLocation;

					ref_vel = entrySpeedOfSoundLessThanExitSpeedOfSound ? __arc.MinVelocity : __arc.MaxVelocity;
					this.ExitVelocity = ref_vel * ( exitLocation.Altitude + exitRadius ) / exitRadius;

					if( FastMath.AlmostEquals( this.ExitVelocity, exitVelocity ) )
					{
						this.ExitVelocity = exitVelocity;
					}

					this.ExitHeading = finalBearing;

					midRadius_2 = Section.Half * ( entryRadius + exitRadius );
				}
				else
				{
					// The step fell short, so the section ends at the step point with the
					// requested exit speed. The exit end is flagged as clipped.
					__reducedExitBraking = true;
					this.ExitLocation = stepLocation.SetAltitude( stepAltitude );

					this.ExitVelocity = exitVelocity;

					this.ExitHeading = stepBearing;

					midRadius_2 = Section.Half * ( entryRadius + this.ExitLocation.GetGeocentricRadius() );
				}
			}
			else
			{
				// This mirrors the entry branch. The exit is held, and the step is measured back
				// from the exit, which puts it at distance − StepAngle from the entry.
				this.ExitLocation = exitLocation;

				this.ExitVelocity = exitVelocity;

				this.ExitHeading = finalBearing;

				Geodetic stepLocation = entryLocation.SurfaceTravel( bearing, distance - __arc.StepAngle );

				Double stepRadius = stepLocation.GetGeocentricRadius();

				Double stepAltitude = exitLocation.Altitude + ( __arc.StepAngle / distance ) * ( entryLocation.Altitude - exitLocation.Altitude );

				Double ref_vel = entrySpeedOfSoundLessThanExitSpeedOfSound ? __arc.MaxVelocity : __arc.MinVelocity;
				this.EntryVelocity = ref_vel * ( stepAltitude + stepRadius ) / stepRadius;

				entryLocation.SurfaceTravel( bearing, distance - __arc.StepAngle, out Double stepBearing );

				// Same refinement as the entry branch, with the requested entry speed as the
				// target.
				while( ( Math.Abs( this.EntryVelocity - entryVelocity ) > 1E-3 ) && ( __arc.StepAngle > 0.0 && __arc.StepAngle < distance - 2.0 ) )
				{
					ref_vel = entryVelocity * stepRadius / ( stepAltitude + stepRadius );

					minVelocity = Math.Min( ref_vel, exitSpeedOfSound );
					maxVelocity = Math.Max( ref_vel, exitSpeedOfSound );

					refFactor = CalculateRefFactor( in entryLocation, in exitLocation, in distance, __arc.StepAngle, in bearing, behaviour );

					lateralAcceleration = referenceAxisAcceleration * refFactor;
					lateralDeceleration = referenceAxisDeceleration * refFactor;

					__arc = new SpeedProfile( in distance, in minVelocity, in maxVelocity, in lateralAcceleration, in lateralDeceleration, arcBehaviour );

					stepLocation = entryLocation.SurfaceTravel( bearing, distance - __arc.StepAngle, out stepBearing );

					stepRadius = stepLocation.GetGeocentricRadius();

					stepAltitude = exitLocation.Altitude + ( __arc.StepAngle / distance ) * ( entryLocation.Altitude - exitLocation.Altitude );

					ref_vel = entrySpeedOfSoundLessThanExitSpeedOfSound ? __arc.MaxVelocity : __arc.MinVelocity;
					this.EntryVelocity = ref_vel * ( stepAltitude + stepRadius ) / stepRadius;
				}

				if( Math.Abs( __arc.StepAngle - distance ) < 2.0 )
				{
					this.EntryLocation = entryLocation;

					ref_vel = entrySpeedOfSoundLessThanExitSpeedOfSound ? __arc.MaxVelocity : __arc.MinVelocity;
					this.EntryVelocity = ref_vel * ( entryLocation.Altitude + entryRadius ) / entryRadius;

					if( FastMath.AlmostEquals( this.EntryVelocity, entryVelocity ) )
					{
						this.EntryVelocity = entryVelocity;
					}

					this.EntryHeading = bearing;

					midRadius_2 = Section.Half * ( entryRadius + exitRadius );
				}
				else
				{
					// The section starts at the step point instead of the requested entry, and the
					// entry end is flagged.
					__reducedEntryBraking = true;
					this.EntryLocation = stepLocation.SetAltitude( stepAltitude );

					this.EntryVelocity = entryVelocity;

					this.EntryHeading = stepBearing;

					midRadius_2 = Section.Half * ( this.EntryLocation.GetGeocentricRadius() + exitRadius );
				}
			}
		}

		// Distance is the profile's surface step angle. Time comes from the profile's total time.
		Time = __arc.TotalTime;
		Distance = __arc.StepAngle;

		// The gradient uses the section's own entry-to-exit altitude difference spread over its
		// surface distance. Zero distance here gives an infinite or NaN value.
		__altitudeStep = ( this.ExitLocation.Altitude - this.EntryLocation.Altitude ) / Distance;

		Double meanAltitude = Section.Half * ( this.EntryLocation.Altitude + this.ExitLocation.Altitude );

		// Length scales the surface distance up to the mean altitude. For example, 1000 m with a
		// 6,371,000 m radius and a 637.1 m mean altitude gives 1000.1 m.
		Length = Distance * ( midRadius_2 + meanAltitude ) / midRadius_2;

		__lengthFactorInverse = Length / Distance;
		__lengthFactorForward = Distance / Length;
	}

	public Boolean EntryClipped
	{
		[DebuggerStepThrough]
		get
		{
			return __reducedEntryBraking;
		}
	}

	public Boolean ExitClipped
	{
		[DebuggerStepThrough]
		get
		{
			return __reducedExitBraking;
		}
	}

	/// <summary>
	/// Exposes the profile radius, taken either from the degenerate branch or from the fitted
	/// profile.
	/// </summary>
	internal Double ShapeFactor
	{
		[DebuggerStepThrough]
		get
		{
			return __radius;
		}
	}

	/// <summary>
	/// Times outside [0, Time] clamp to 0 or Length.
	/// </summary>
	public override Double DistanceAtTime( in Double time )
	{
		if( time <= 0.0 )
		{
			return 0.0;
		}

		if( time >= this.Time )
		{
			return this.Length;
		}

		Double distanceInTime;
		// When the section slows down, the profile runs backwards. For example, with Time 10 and t
		// = 3, the result is Distance minus the profile distance at 7 s. The surface result is
		// then scaled to Length units.
		if( this.ExitVelocity >= this.EntryVelocity )
		{
			distanceInTime = __arc.DistanceAtTime( in time );
		}
		else
		{
			distanceInTime = this.Distance - __arc.DistanceAtTime( this.Time - time );
		}

		return distanceInTime * __lengthFactorInverse;
	}

	[MethodImpl( MethodImplOptions.AggressiveOptimization )]
	public override Geodetic LocationAtTime( in Double time )
	{
		if( time <= 0.0 )
		{
			return this.EntryLocation;
		}

		if( time >= this.Time )
		{
			return this.ExitLocation;
		}

		Double distanceInTime;
		if( this.ExitVelocity >= this.EntryVelocity )
		{
			distanceInTime = __arc.DistanceAtTime( in time );
		}
		else
		{
			distanceInTime = this.Distance - __arc.DistanceAtTime( this.Time - time );
		}

		// The point is found by travelling the surface distance along EntryHeading. The altitude
		// is interpolated separately and set afterwards.
		Geodetic timeLocation = this.EntryLocation.SurfaceTravel( this.EntryHeading, distanceInTime );

		Double timeAltitude = this.EntryLocation.Altitude + distanceInTime * __altitudeStep;

		return timeLocation.SetAltitude( timeAltitude );
	}

	[MethodImpl( MethodImplOptions.AggressiveOptimization )]
	public override Geodetic LocationAtDistance( in Double distance )
	{
		if( distance <= 0.0 )
		{
			return this.EntryLocation;
		}

		if( distance >= this.Length )
		{
			return this.ExitLocation;
		}

		// The input is in Length units, so it is converted back to surface distance before
		// travelling.
		Double distanceInArc = distance * __lengthFactorForward;

		Geodetic distanceLocation = this.EntryLocation.SurfaceTravel( this.EntryHeading, distanceInArc );

		Double referanceAxisAltitude = this.EntryLocation.Altitude + distanceInArc * __altitudeStep;

		return distanceLocation.SetAltitude( referanceAxisAltitude );
	}

	[MethodImpl( MethodImplOptions.AggressiveOptimization )]
	public override Double VelocityAtTime( in Double time )
	{
		if( time <= 0.0 )
		{
			return this.EntryVelocity;
		}

		if( time >= this.Time )
		{
			return this.ExitVelocity;
		}

		// The profile speed is scaled by Length/Distance to give speed at altitude. Decelerating
		// sections read the profile at mirrored time.
		if( this.ExitVelocity >= this.EntryVelocity )
		{
			return __arc.VelocityAtTime( in time ) * __lengthFactorInverse;
		}

		return __arc.VelocityAtTime( this.Time - time ) * __lengthFactorInverse;
	}

	[MethodImpl( MethodImplOptions.AggressiveOptimization )]
	internal override Double VelocityAtDistance( in Double distance )
	{
		if( distance <= 0.0 )
		{
			return this.EntryVelocity;
		}

		if( distance >= this.Length )
		{
			return this.ExitVelocity;
		}

		// Unlike the other queries, the distance is passed to the profile in Length units without
		// conversion. The mirrored case uses Length − distance.
		if( this.ExitVelocity >= this.EntryVelocity )
		{
			return __arc.VelocityAtDistance( in distance ) * __lengthFactorInverse;
		}

		return __arc.VelocityAtDistance( this.Length - distance ) * __lengthFactorInverse;
	}

	[MethodImpl( MethodImplOptions.AggressiveOptimization )]
	private static Double CalculateRefFactor( in Geodetic entryLocation, in Geodetic exitLocation, in Double distance, in Double stepAngle, in Double bearing, TravelDirection behaviour )
	{
		// The factor is sampled at half the step: measured from the entry for MaxEntrySpeed,
		// otherwise measured back from the exit.
		Double halfStepAngle = Section.Half * stepAngle;

		Double angle = ( behaviour == TravelDirection.MaxEntrySpeed ) ? halfStepAngle : ( distance - halfStepAngle );

		Geodetic stepLocation = entryLocation.SurfaceTravel( bearing, angle );

		Double stepAltitude = entryLocation.Altitude + ( angle / distance ) * ( exitLocation.Altitude - entryLocation.Altitude );

		Double stepRadius = stepLocation.GetGeocentricRadius();

		// The result is radius/(radius+altitude). It is below 1 for positive altitude: for
		// example, 6,371,000/6,377,371 ≈ 0.999.
		return stepRadius / ( stepRadius + stepAltitude );
	}
}
