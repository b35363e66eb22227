namespace Melmevo.Kinematics
{
    using System.Diagnostics;
    using System.Runtime.CompilerServices;

    using Geodetics;

    /// <summary>A vehicle-path section with relationship between time, distance, location, heading and velocity.</summary>
    /// <remarks>
    /// Time starts at <c>0</c>s; distances start at <c>0</c>m; velocity is always positive.
    /// </remarks>
    public abstract partial class Section
    {
        /// <summary>Specifies the backing field for <see cref="EntryHeading"/>.</summary>
        private double entryHeading = Constants.GetDouble(15);

        /// <summary>Specifies the backing field for <see cref="ExitHeading"/>.</summary>
        private double exitHeading = Constants.GetDouble(15);

        /// <summary>Specifies the backing field for <see cref="EntryGradient"/>.</summary>
        private double entryGradient = Constants.GetDouble(15);

        /// <summary>Specifies the backing field for <see cref="ExitGradient"/>.</summary>
        private double exitGradient = Constants.GetDouble(15);

        /// <summary>Specifies the backing field for <see cref="Length"/>.</summary>
        private double length;

        /// <summary>Specifies the backing field for <see cref="Distance"/>.</summary>
        private double distance;

        /// <summary>Specifies the backing field for <see cref="Time"/>.</summary>
        private double time;

        /// <summary>Specifies the backing field for <see cref="EntryLocation"/>.</summary>
        private Geodetic entryLocation;

        /// <summary>Specifies the backing field for <see cref="ExitLocation"/>.</summary>
        private Geodetic exitLocation;

        /// <summary>Specifies the backing field for <see cref="EntryVelocity"/>.</summary>
        private double entryVelocity;

        /// <summary>Specifies the backing field for <see cref="ExitVelocity"/>.</summary>
        private double exitVelocity;

        /// <summary>Initializes a new instance of the <see cref="Section"/> class.</summary>
        protected Section()
        {
        }

        /// <summary>Gets the length travelled along this <see cref="Section"/> in metres.</summary>
        /// <value>The length, in standard units of metres.<br />Zero by default.</value>
        public double Length
        {
            // Derived sections set Length in their constructor; it stays zero when a section is
            // too short to travel, and the time and distance lookups then return their end values.
            [DebuggerStepThrough]
            get => this.length;

            [DebuggerStepThrough]
            protected set => this.length = value;
        }

        /// <summary>Gets the surface distance covered by this <see cref="Section"/> in metres.</summary>
        /// <value>The distance, in standard units of metres.<br />Zero by default.</value>
        public double Distance
        {
            [DebuggerStepThrough]
            get => this.distance;

            // Distance is measured over the surface with altitude ignored, so it can differ from
            // Length. Derived sections keep both ratios so they can convert between the two.
            [DebuggerStepThrough]
            protected set => this.distance = value;
        }

        /// <summary>Gets the total time taken on this <see cref="Section"/> in seconds.</summary>
        /// <value>The time, in standard units of seconds.<br />Zero by default.</value>
        public double Time
        {
            [DebuggerStepThrough]
            get => this.time;

            // Time is the only upper bound the time-based lookups compare against. When it stays
            // zero, any positive time returns the exit values.
            [DebuggerStepThrough]
            protected set => this.time = value;
        }

        /// <summary>Gets the <see cref="Geodetic"/> location at the start of the <see cref="Section"/>.</summary>
        /// <value>The LLA location when entering the section.<br />Zero by default.</value>
        public Geodetic EntryLocation
        {
            [DebuggerStepThrough]
            get => this.entryLocation;

            // Holds full altitude. Derived sections strip or replace altitude when they work on
            // the surface, then put it back from this value.
            [DebuggerStepThrough]
            protected set => this.entryLocation = value;
        }

        /// <summary>Gets the <see cref="Geodetic"/> location at the end of the <see cref="Section"/>.</summary>
        /// <value>The LLA location when exiting the section.<br />Zero by default.</value>
        public Geodetic ExitLocation
        {
            [DebuggerStepThrough]
            get => this.exitLocation;

            [DebuggerStepThrough]
            protected set => this.exitLocation = value;
        }

        /// <summary>Gets the velocity (<b>m/s</b>) at the start of the <see cref="Section"/>.</summary>
        /// <value>The velocity in metres per second.<br />Zero by default.</value>
        public double EntryVelocity
        {
            [DebuggerStepThrough]
            get => this.entryVelocity;

            // Each derived section sets EntryVelocity before any lookup runs. Its VelocityAtTime
            // and VelocityAtDistance return this value.
            [DebuggerStepThrough]
            protected set => this.entryVelocity = value;
        }

        /// <summary>Gets the velocity (<b>m/s</b>) at the end of the <see cref="Section"/>.</summary>
        /// <value>The velocity in metres per second.<br />Zero by default.</value>
        public double ExitVelocity
        {
            [DebuggerStepThrough]
            get => this.exitVelocity;

            [DebuggerStepThrough]
            protected set => this.exitVelocity = value;
        }

        /// <summary>Gets the heading (<b>rads</b>) at the start of the <see cref="Section"/>.</summary>
        /// <value>The heading in radians, relative to north.</value>
        public double EntryHeading
        {
            [DebuggerStepThrough]
            get => this.entryHeading;

            // Radians relative to north, as produced by the surface-distance call in derived
            // constructors. Straight legs travel along this heading.
            [DebuggerStepThrough]
            protected set => this.entryHeading = value;
        }

        /// <summary>Gets the heading (<b>rads</b>) at the end of the <see cref="Section"/>.</summary>
        /// <value>The heading in radians, relative to north.</value>
        public double ExitHeading
        {
            [DebuggerStepThrough]
            get => this.exitHeading;

            [DebuggerStepThrough]
            protected set => this.exitHeading = value;
        }

        /// <summary>Gets the gradient (<b>rads</b>) at the start of the <see cref="Section"/>.</summary>
        /// <value>The gradient in radians.</value>
        public double EntryGradient
        {
            [DebuggerStepThrough]
            get => this.entryGradient;

            // No shown derived section assigns the gradients, so they keep their field
            // initialisers.
            [DebuggerStepThrough]
            protected set => this.entryGradient = value;
        }

        /// <summary>Gets the gradient (<b>rads</b>) at the end of the <see cref="Section"/>.</summary>
        /// <value>The gradient in radians.</value>
        public double ExitGradient
        {
            [DebuggerStepThrough]
            get => this.exitGradient;

            [DebuggerStepThrough]
            protected set => this.exitGradient = value;
        }

        /// <summary>Gets the distance into the <see cref="Section"/> (<b>m</b>) which is reached at the specified <paramref name="time"/> (<b>s</b>).</summary>
        /// <param name="time">The time of travel on the <see cref="Section"/> (<b>in seconds</b>).</param>
        /// <returns>The distance into the <see cref="Section"/> (<b>meters</b>), from zero to <see cref="Length"/>.</returns>
        /// <remarks>Altitude is ignored; use <see cref="Section.LocationAtTime"/> to take other axes into account.</remarks>
        public abstract double DistanceAtTime(in double time);

        /// <summary>Gets the instantaneous velocity of travel at the specified <paramref name="distance"/> on the <see cref="Section"/>.</summary>
        /// <param name="distance">The distance into the <see cref="Section"/> (<b>meters</b>), from <c>0</c> to <see cref="Length"/>.</param>
        /// <returns>The instantaneous velocity (<b>in metres-per-second</b>).</returns>
        internal abstract double VelocityAtDistance(in double distance);

        /// <summary>Gets the <see cref="Geodetic"/> location at the <paramref name="time"/> specified.</summary>
        /// <param name="time">The time of travel on the <see cref="Section"/> (<b>in seconds</b>).</param>
        /// <returns>The location at the specified time.</returns>
        public abstract Geodetic LocationAtTime(in double time);

        /// <summary>Gets the <see cref="Geodetic"/> location at the <paramref name="distance"/> specified.</summary>
        /// <param name="distance">The distance into the <see cref="Section"/> (<b>meters</b>), from <c>0</c> to <see cref="Length"/>.</param>
        /// <returns>The location at the specified distance.</returns>
        public abstract Geodetic LocationAtDistance(in double distance);

        /// <summary>Gets the instantaneous velocity of travel at the specified <paramref name="time"/> on the <see cref="Section"/>.</summary>
        /// <param name="time">The time of travel on the <see cref="Section"/> (<b>in seconds</b>).</param>
        /// <returns>The instantaneous velocity (<b>in metres-per-second</b>).</returns>
        public abstract double VelocityAtTime(in double time);
    }
}
