/*
 * Holds a computed route: its start and end coordinates, origin and destination addresses, ordered
 * steps, total duration and distance, and one path covering the whole route. Each type has typed
 * constructors and string constructors. The string constructors parse coordinates with
 * Geodetic.Parse, using the default Geodetic when parsing yields null. They turn duration and
 * distance text into doubles, with null or empty text giving 0. DirectionStep constructors that
 * take a maneuver chain to a base constructor and then set Maneuver; the others leave it null.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Melmevo.Geodetics;

namespace Melmevo.MapsLibrary.Model
{
    public class Directions
    {
        public Directions(Geodetic startLocation, Geodetic endLocation, string originAddress, string destinationAddress, List<DirectionStep> steps, double totalDuration, double totalDistance)
        {
            StartLocation = startLocation;
            EndLocation = endLocation;
            OriginAddress = originAddress;
            DestinationAddress = destinationAddress;
            Steps = steps;
            TotalDuration = totalDuration;
            TotalDistance = totalDistance;
            // The route path is the steps' paths joined end to end in step order. For example,
            // steps with 3 and 2 points give 5 points. Points shared where one step meets the next
            // are not merged. Steps and each step's Path must be non-null, or SelectMany throws
            // ArgumentNullException.
            Path = Steps.SelectMany(x => x.Path).ToList();
        }

        /// <summary>
        /// Json.NET uses this constructor when deserializing. Path is taken as stored rather than
        /// rebuilt from the steps, so the two are not checked against each other.
        /// </summary>
        [JsonConstructor]
        internal Directions(Geodetic startLocation, Geodetic endLocation, IReadOnlyList<Geodetic> path, string originAddress, string destinationAddress, IReadOnlyList<DirectionStep> steps, double totalDuration, double totalDistance)
        {
            StartLocation = startLocation;
            EndLocation = endLocation;
            Path = path;
            OriginAddress = originAddress;
            DestinationAddress = destinationAddress;
            Steps = steps;
            TotalDuration = totalDuration;
            TotalDistance = totalDistance;
        }

        public Directions(string startLocation, string endLocation, string originAddress, string destinationAddress, List<DirectionStep> steps, string totalDuration, string totalDistance) :
                                this(Geodetic.Parse(startLocation).GetValueOrDefault(), Geodetic.Parse(endLocation).GetValueOrDefault(),
                               originAddress, destinationAddress, steps, !string.IsNullOrEmpty(totalDuration) ? System.Convert.ToDouble(totalDuration) : 0,
                              !string.IsNullOrEmpty(totalDistance) ? System.Convert.ToDouble(totalDistance) : 0)
            
        {}

        public Geodetic StartLocation { get; set; }

        public Geodetic EndLocation { get; set; }

        public IReadOnlyList<Geodetic> Path { get; set; }

        public string OriginAddress { get; set; }

        public string DestinationAddress { get; set; }

        public IReadOnlyList<DirectionStep> Steps { get; set; }

        public double TotalDuration { get; set; }

        public double TotalDistance { get; set; }
    }

    public class DirectionStep
    {
        /// <summary>
        /// Json.NET deserializes through this constructor. Every other constructor also ends here,
        /// so all field assignment happens in one place.
        /// </summary>
        [JsonConstructor]
        internal DirectionStep(int index, Geodetic startLocation, Geodetic endLocation, IReadOnlyList<Geodetic> path,
            string description, double duration, double distance)
        {
            Index = index;
            StartLocation = startLocation;
            EndLocation = endLocation;
            Path = path;
            Description = description;
            Duration = duration;
            Distance = distance;
        }

        /// <summary>
        /// Both coordinate strings go through Geodetic.Parse, so text that does not parse gives a
        /// default Geodetic rather than an exception. For example, duration "" becomes 0, while
        /// "12.5" becomes 12.5 under a culture that uses '.' as its decimal point.
        /// </summary>
        public DirectionStep(int index, string startLocation, string endLocation, IReadOnlyList<Geodetic> path,  string description,
            string duration, string distance) 
            : this(index, Geodetic.Parse(startLocation).GetValueOrDefault(), Geodetic.Parse(endLocation).GetValueOrDefault(), path, description,
                !string.IsNullOrEmpty(duration) ? System.Convert.ToDouble(duration) : 0, !string.IsNullOrEmpty(distance) ? System.Convert.ToDouble(distance) : 0)
        {}

        /// <summary>
        /// Coordinates are already typed, so only duration and distance are converted. Null or
        /// empty text becomes 0.
        /// </summary>
        public DirectionStep(int index, Geodetic startLocation, Geodetic endLocation, IReadOnlyList<Geodetic> path,
            string description,
            string duration, string distance)
            : this(index, startLocation, endLocation, path, description,
                !string.IsNullOrEmpty(duration) ? System.Convert.ToDouble(duration) : 0, !string.IsNullOrEmpty(distance) ? System.Convert.ToDouble(distance) : 0)
        { }

        /// <summary>
        /// The maneuver overloads chain to the base constructor first and then set Maneuver,
        /// because the base leaves it unset.
        /// </summary>
        public DirectionStep(int index, Geodetic startLocation, Geodetic endLocation, IReadOnlyList<Geodetic> path, string description, double duration, double distance, string maneuver) 
            : this(index, startLocation, endLocation, path, description, duration, distance)
        {
            Maneuver = maneuver;
        }

        public DirectionStep(int index, string startLocation, string endLocation, IReadOnlyList<Geodetic> path, string description, string duration, string distance, string maneuver)
            : this(index, Geodetic.Parse(startLocation).GetValueOrDefault(), Geodetic.Parse(endLocation).GetValueOrDefault(), path, description,
                !string.IsNullOrEmpty(duration) ? System.Convert.ToDouble(duration) : 0, !string.IsNullOrEmpty(distance) ? System.Convert.ToDouble(distance) : 0)
        {
            Maneuver = maneuver;
        }

        public DirectionStep(int index, Geodetic startLocation, Geodetic endLocation, IReadOnlyList<Geodetic> path, string description, string duration, string distance, string maneuver)
            : this(index, startLocation, endLocation, path, description,
                !string.IsNullOrEmpty(duration) ? System.Convert.ToDouble(duration) : 0, !string.IsNullOrEmpty(distance) ? System.Convert.ToDouble(distance) : 0)
        {
            Maneuver = maneuver;
        }

        public int Index { get; set; }

        public Geodetic StartLocation { get; set; }

        public Geodetic EndLocation { get; set; }

        public IReadOnlyList<Geodetic> Path { get; set; }

        public string Description { get; set; }

        public double Duration { get; set; }

        public double Distance { get; set; }

        public string Maneuver { get; set; }
    }
}
