namespace Melmevo.Kinematics
{
    using System.Diagnostics;
    using System.Runtime.CompilerServices;

    using Geodetics;

    /// <summary>A waypoint along a route, with an optional velocity, delay and apex limit.</summary>
    /// <remarks>Omitted velocity and apex limit are indicated by <c>null</c>.</remarks>
    [DebuggerDisplay("ID {ID}  SID {SecondaryID}  {Location}")]
    public sealed class Waypoint
    {
        /// <summary>Initializes a new instance of the <see cref="Waypoint"/> record.</summary>
        /// <param name="id">The new <see cref="ID"/>.</param>
        /// <param name="secondaryId">The new <see cref="SecondaryID"/>.</param>
        /// <param name="location">The new <see cref="Location"/>.</param>
        /// <param name="velocity">The <see cref="Velocity"/> at the <paramref name="location"/>.</param>
        /// <param name="delay">The desired <see cref="Delay"/> at the <paramref name="location"/>.</param>
        /// <param name="apexLimit">The <see cref="ApexLimit"/> at the <paramref name="location"/>.</param>
        public Waypoint(int id, int secondaryId, Geodetic location, double? velocity = null, double delay = 0, double? apexLimit = null)
        {
            // Every field except routeTime is readonly and set only here, so a waypoint's location
            // and limits are fixed once it is built.
            this.id = id;
            this.secondaryId = secondaryId;
            this.location = location;
            // A null velocity means none is given. Zero is a real value, which the section
            // constructors reject.
            this.velocity = velocity;
            // Delay defaults to zero. ApexSection rejects a negative delay but accepts zero.
            this.delay = delay;
            // A null apex limit means no limit applies. When it has a value, it stands for the
            // apex speed at a corner.
            this.apexLimit = apexLimit;
        }

        /// <summary>Gets the ID of this <see cref="Waypoint"/>.</summary>
        public int ID
        {
            [DebuggerStepThrough]
            get => this.id;
        }

        /// <summary>Gets the secondary ID of this <see cref="Waypoint"/>.</summary>
        public int SecondaryID
        {
            [DebuggerStepThrough]
            get => this.secondaryId;
        }

        /// <summary>Gets the LLA <see cref="Geodetic"/> location of this <see cref="Waypoint"/>.</summary>
        public Geodetic Location
        {
            [DebuggerStepThrough]
            get => this.location;
        }

        /// <summary>Gets the <b>m/s</b> velocity at this <see cref="Waypoint"/>.</summary>
        /// <value>If <c>null</c>, no velocity is specified.</value>
        public double? Velocity
        {
            [DebuggerStepThrough]
            get => this.velocity;
        }

        /// <summary>Gets the desired delay at this <see cref="Waypoint"/>.</summary>
        public double Delay
        {
            [DebuggerStepThrough]
            get => this.delay;
        }

        /// <summary>Gets the <b>m/s</b> limiting velocity at this <see cref="Waypoint"/>, equivalent to apex speed for corners.</summary>
        /// <value>If <c>null</c>, no limit is effective.</value>
        public double? ApexLimit
        {
            [DebuggerStepThrough]
            get => this.apexLimit;
        }

        /// <summary>Gets the time of travel to this <see cref="Waypoint"/> from the start of the route.</summary>
        public double RouteTime
        {
            [DebuggerStepThrough]
            get => this.routeTime;

            // Only RouteTime can change after construction, and only from inside this assembly, so
            // route code can fill it in after the sections are timed.
            [DebuggerStepThrough]
            internal set => this.routeTime = value;
        }

        /// <summary>Specifies the backing field for <see cref="ID"/>.</summary>
        private readonly int id;

        /// <summary>Specifies the backing field for <see cref="SecondaryID"/>.</summary>
        private readonly int secondaryId;

        /// <summary>Specifies the backing field for <see cref="Location"/>.</summary>
        private readonly Geodetic location;

        /// <summary>Specifies the backing field for <see cref="Velocity"/>.</summary>
        private readonly double? velocity;

        /// <summary>Specifies the backing field for <see cref="Delay"/>.</summary>
        private readonly double delay;

        /// <summary>Specifies the backing field for <see cref="ApexLimit"/>.</summary>
        private readonly double? apexLimit;

        /// <summary>Specifies the backing field for <see cref="RouteTime"/>.</summary>
        private double routeTime;
    }
}
