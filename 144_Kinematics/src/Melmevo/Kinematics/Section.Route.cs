using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security;
using Melmevo.Geodetics;
using Melmevo.Utilities;

namespace Melmevo.Kinematics
{
	/// <summary>
	/// Represents a distance, time and characteristics independent <see cref="Section"/> of a route.
	/// </summary>
	public abstract class Route : Section
	{
		/// <summary>
		/// Gets the initial <see cref="Dynamics"/> of this route.
		/// </summary>
		public Dynamics Dynamics
		{
			[DebuggerStepThrough]
			get;
		}

		/// <summary>
		/// List of sections that are part of this route.
		/// </summary>
		private protected LinkedList<Section> SectionList
		{
			[DebuggerStepThrough]
			get;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Route"/> class.
		/// </summary>
		/// <param name="dynamics">An instance of the <see cref="Dynamics"/> class.</param>
		private protected Route( Dynamics dynamics )
		{
			this.Dynamics = dynamics;
			this.SectionList = new LinkedList<Section>();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Route"/> class with a collection of sections.
		/// </summary>
		/// <param name="dynamics">An instance of the <see cref="Dynamics"/> class.</param>
		/// <param name="sections">A collection of <see cref="Section"/>s.</param>
		private protected Route( Dynamics dynamics, IEnumerable<Section> sections )
		{
			this.Dynamics = dynamics;
			this.SectionList = new LinkedList<Section>( sections );
			UpdateTotals();
		}

		/// <summary>
		/// Gets the vehicle distance covered at <paramref name="time"/>.
		/// </summary>
		/// <param name="time">The time in seconds at which the distance will be calculated.</param>
		public override Double DistanceAtTime( in Double time )
		{
			Double runningTime = 0.0;
			Double distance = 0.0;

			// Each time is passed to the child as local time. When a time falls exactly on a
			// boundary, the earlier section handles it.
			foreach( Section section in this.SectionList )
			{
				Double sectionTime = runningTime + section.Time;
				if( time <= sectionTime )
				{
					return distance + section.DistanceAtTime( time - runningTime );
				}

				runningTime = sectionTime;
				distance += section.Length;
			}

			return this.Length;
		}

		/// <summary>
		/// Gets the vehicle distance covered at multiple times.
		/// </summary>
		/// <param name="times">An array of times in seconds.</param>
		public Double[] DistancesAtTimes( Double[] times )
		{
			// Expects times sorted in ascending order, so that the scan can move through sections
			// only once. An empty array throws on the first read.
			Int32 index = 0;
			Double time = times[ 0 ];
			Double runningTime = 0.0;
			Double distance = 0.0;

			Double[] distances = new Double[ times.Length ];

			foreach( Section section in this.SectionList )
			{
				Double sectionTime = runningTime + section.Time;
				while( time <= sectionTime )
				{
					distances[ index ] = distance + section.DistanceAtTime( time - runningTime );
					if( ++index >= times.Length )
					{
						break;
					}
					time = times[ index ];
				}

				// Stops once all times are used or the current time is beyond the end. Any
				// remaining entries are filled with the end value.
				if( index >= times.Length || time >= this.Time )
				{
					break;
				}

				runningTime = sectionTime;
				distance += section.Length;
			}

			while( index < times.Length )
			{
				distances[ index++ ] = this.Length;
			}

			return distances;
		}

		/// <summary>
		/// Gets the vehicle geodetic location at <paramref name="time"/>.
		/// </summary>
		/// <param name="time">The time in seconds at which the geodetic location will be calculated.</param>
		public sealed override Geodetic LocationAtTime( in Double time )
		{
			Double runningTime = 0.0;

			foreach( Section section in this.SectionList )
			{
				Double sectionTime = runningTime + section.Time;
				if( time <= sectionTime )
				{
					return section.LocationAtTime( time - runningTime );
				}

				runningTime = sectionTime;
			}

			return this.ExitLocation;
		}

		/// <summary>
		/// Gets the vehicle geodetic location at multiple times.
		/// </summary>
		/// <param name="times">An array of times in seconds.</param>
		public Geodetic[] LocationsAtTimes( Double[] times )
		{
			Int32 index = 0;
			Double time = times[ 0 ];
			Double runningTime = 0.0;

			Geodetic[] locations = new Geodetic[ times.Length ];

			foreach( Section section in this.SectionList )
			{
				Double sectionTime = runningTime + section.Time;
				while( time <= sectionTime )
				{
					locations[ index ] = section.LocationAtTime( time - runningTime );
					if( ++index >= times.Length )
					{
						break;
					}
					time = times[ index ];
				}

				if( index >= times.Length || time >= this.Time )
				{
					break;
				}

				runningTime = sectionTime;
			}

			while( index < times.Length )
			{
				locations[ index++ ] = this.ExitLocation;
			}

			return locations;
		}

		/// <summary>
		/// Gets the vehicle geodetic location at <paramref name="distance"/>, calculated from the start of the dynamics.
		/// </summary>
		/// <param name="distance">The distance in metres where the location will be calculated.</param>
		public sealed override Geodetic LocationAtDistance( in Double distance )
		{
			Double runningDistance = 0.0;

			foreach( Section section in this.SectionList )
			{
				Double sectionDistance = runningDistance + section.Length;

				if( distance <= sectionDistance )
				{
					return section.LocationAtDistance( distance - runningDistance );
				}

				runningDistance = sectionDistance;
			}

			return this.ExitLocation;
		}

		/// <summary>
		/// Gets the vehicle velocity at <paramref name="time"/>.
		/// </summary>
		/// <param name="time">The time in seconds at which the velocity will be calculated.</param>
		public override Double VelocityAtTime( in Double time )
		{
			Double runningTime = 0.0;

			foreach( Section section in this.SectionList )
			{
				Double sectionTime = runningTime + section.Time;
				if( time <= sectionTime )
				{
					return section.VelocityAtTime( time - runningTime );
				}

				runningTime = sectionTime;
			}

			return this.ExitVelocity;
		}

		/// <summary>
		/// Gets the vehicle velocity at multiple times.
		/// </summary>
		/// <param name="times">An array of times in seconds.</param>
		public Double[] VelocitiesAtTimes( Double[] times )
		{
			Int32 index = 0;
			Double time = times[ 0 ];
			Double runningTime = 0.0;

			Double[] velocities = new Double[ times.Length ];

			foreach( Section section in this.SectionList )
			{
				Double sectionTime = runningTime + section.Time;
				while( time <= sectionTime )
				{
					velocities[ index ] = section.VelocityAtTime( time - runningTime );
					if( ++index >= times.Length )
					{
						break;
					}
					time = times[ index ];
				}

				if( index >= times.Length || time >= this.Time )
				{
					break;
				}

				runningTime = sectionTime;
			}

			while( index < times.Length )
			{
				velocities[ index++ ] = this.ExitVelocity;
			}

			return velocities;
		}

		/// <summary>
		/// Gets the vehicle velocity at <paramref name="distance"/>, calculated from the start of the dynamics.
		/// </summary>
		/// <param name="distance">The distance in metres where the velocity will be calculated.</param>
		internal override Double VelocityAtDistance( in Double distance )
		{
			Double runningDistance = 0.0;

			foreach( Section section in this.SectionList )
			{
				Double sectionDistance = runningDistance + section.Length;

				if( distance <= sectionDistance )
				{
					return section.VelocityAtDistance( distance - runningDistance );
				}

				runningDistance = sectionDistance;
			}

			return this.ExitVelocity;
		}

		/// <summary>
		/// Updates the route's length, distance and time dependent characteristics.
		/// </summary>
		private protected virtual void UpdateTotals( in Double? init = default )
		{
			Double length = 0.0;
			Double distance = 0.0;
			Double time = 0.0;

			foreach( Section section in this.SectionList )
			{
				if( section is Route route )
				{
					// Passes on the start time of each child: init plus the time of the sections
					// before it. A null init stays null.
					route.UpdateTotals( init is null ? null : init + time );
				}

				length += section.Length;
				distance += section.Distance;
				time += section.Time;
			}

			this.Length = length;
			this.Distance = distance;
			this.Time = time;

			Section firstSection = this.SectionList.First?.Value;

			if( firstSection is not null )
			{
				this.EntryLocation = firstSection.EntryLocation;
				this.EntryVelocity = firstSection.EntryVelocity;
				this.EntryHeading = firstSection.EntryHeading;
				this.EntryGradient = firstSection.EntryGradient;
			}

			Section lastSection = this.SectionList.Last?.Value;

			if( lastSection is not null )
			{
				this.ExitLocation = lastSection.ExitLocation;
				this.ExitVelocity = lastSection.ExitVelocity;
				this.ExitHeading = lastSection.ExitHeading;
				this.ExitGradient = lastSection.ExitGradient;
			}
		}

		#region NMEA

		/// <summary>
		/// Creates an NMEA-formatted GGA string for a single sample based on the route's computed location at a specific time.
		/// </summary>
		/// <param name="sampleIndex">Zero-based index of desired sample to retrieve.</param>
		/// <param name="startTime">The timestamp to be associated with the first sample of data.</param>
		/// <param name="sampleRate">The rate, in hertz, at which each sample was collected.</param>
		/// <param name="latLongDecimalPlaces">The number of decimal places to use for latitude and longitude fields. Must be between 0 and 9, inclusive. Default value is 9.</param>
		/// <param name="altDecimalPlaces">The number of decimal places to use for the altitude field. Must be between 0 and 9, inclusive. Default value is 6.</param>
		public String GetGGALine( Int32 sampleIndex, in DateTime startTime, in Int32 sampleRate, in Int32 latLongDecimalPlaces = 9, in Int32 altDecimalPlaces = 6 )
		{
			Int32 timestampDecimalPlaces = Geodetic.GetNmeaTimestampDecimalPlaces( sampleRate, out TimeSpan stepDuration );

			// Timestamps before the start are clamped to the start, and those after the end are
			// clamped to the end, so an out-of-range index repeats the first or last position.
			DateTime timeStamp = startTime + sampleIndex * stepDuration;

			if( timeStamp < startTime )
			{
				timeStamp = startTime;
			}
			else
			{
				DateTime endTime = startTime + TimeSpan.FromSeconds( this.Time );
				if( timeStamp > endTime )
				{
					timeStamp = endTime;
				}
			}

			Double timeElapsed = ( timeStamp - startTime ).TotalSeconds;

			Geodetic location = LocationAtTime( in timeElapsed );

			return location.ToGGALine( ref timeStamp, timestampDecimalPlaces, latLongDecimalPlaces, altDecimalPlaces );
		}

		/// <summary>
		///  Creates an NMEA-formatted GGA file based on the route's computed locations.
		/// </summary>
		/// <param name="filePath">The path of the NMEA file to create.</param>
		/// <param name="startTime">The timestamp to be associated with the first sample of data.</param>
		/// <param name="sampleRate">The rate, in hertz, at which each sample was collected.</param>
		/// <param name="latLongDecimalPlaces">The number of decimal places to use for latitude and longitude fields. Must be between 0 and 9, inclusive. Default value is 9.</param>
		/// <param name="altDecimalPlaces">The number of decimal places to use for the altitude field. Must be between 0 and 9, inclusive. Default value is 6.</param>
		public Boolean WriteNmea( String filePath, in DateTime startTime, in Int32 sampleRate, in Int32 latLongDecimalPlaces = 9, in Int32 altDecimalPlaces = 6 )
		{
			try
			{
				// Returns false and logs on I/O, argument, access or security errors. Other
				// exceptions propagate.
				using( StreamWriter outputFile = new StreamWriter( filePath ) )
				{
					Int32 timestampDecimalPlaces = Geodetic.GetNmeaTimestampDecimalPlaces( sampleRate, out TimeSpan stepDuration );

					DateTime stopTime = startTime + TimeSpan.FromSeconds( Time );

					// Includes a sample at stopTime only when Time is an exact multiple of the
					// step. ToGGALine takes the timestamp by ref, so any change it makes shifts
					// the following steps.
					for( DateTime timeStamp = startTime; timeStamp <= stopTime; timeStamp += stepDuration )
					{
						Double timeElapsed = ( timeStamp - startTime ).TotalSeconds;

						Geodetic location = LocationAtTime( in timeElapsed );

						String ggaLine = location.ToGGALine( ref timeStamp, timestampDecimalPlaces, latLongDecimalPlaces, altDecimalPlaces );

						outputFile.WriteLine( ggaLine );
					}
				}
			}
			catch( IOException io )
			{
				RLLogger.GetLogger().LogException( io );
				return false;
			}
			catch( ArgumentException ae )
			{
				RLLogger.GetLogger().LogException( ae );
				return false;
			}
			catch( UnauthorizedAccessException uae )
			{
				RLLogger.GetLogger().LogException( uae );
				return false;
			}
			catch( SecurityException se )
			{
				RLLogger.GetLogger().LogException( se );
				return false;
			}

			return true;
		}

		#endregion
	}
}
