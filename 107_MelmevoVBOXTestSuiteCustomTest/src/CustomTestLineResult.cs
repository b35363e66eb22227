using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Properties;

namespace Melmevo.VBOXTestSuite.CustomTest
{
    /// <summary>
    /// The Custom Test Line Result.
    /// </summary>
    /// <remarks>
    /// Inherits from the <see cref="TestRunLineResultBase"/> class.
    /// </remarks>
    public class CustomTestLineResult : TestRunLineResultBase
    {
        /// <summary>
        /// Gets the Time.
        /// </summary>
        /// <remarks>
        /// The localizable description attribute is part of the type converter system allowing a helpful description
        /// to be displayed in property grids.
        /// </remarks>
        [LocalizableDescription(nameof(Resources.Time), typeof(Resources))]
        [ResultColumn(1)]
        public TimeAlwaysInSeconds Time => TimeAtLine;

        /// <summary>
        /// Gets the Speed.
        /// </summary>
        /// <remarks>
        /// The localizable description attribute is part of the type converter system allowing a helpful description
        /// to be displayed in property grids.
        /// </remarks>
        [LocalizableDescription(nameof(Resources.Speed), typeof(Resources))]
        [ResultColumn(2)]
        public SpeedKilometresPerHour Speed => SpeedAtLine;

        /// <summary>
        /// Gets the Distance.
        /// </summary>
        /// <remarks>
        /// The localizable description attribute is part of the type converter system allowing a helpful description
        /// to be displayed in property grids.
        /// </remarks>
        [LocalizableDescription(nameof(Resources.Distance), typeof(Resources))]
        [ResultColumn(3)]
        public DistanceMetres Distance => DistanceAtLine;

        /// <summary>
        /// Gets the Time Between Lines.
        /// </summary>
        /// <remarks>
        /// The localizable description attribute is part of the type converter system allowing a helpful description
        /// to be displayed in property grids.
        /// </remarks>
        [LocalizableDescription(nameof(Resources.TimeBetweenLines), typeof(Resources))]
        [ResultColumn(4)]
        public TimeAlwaysInSeconds? TimeBetweenLines => TimeDelta;

        /// <summary>
        /// Gets the Speed Between Lines.
        /// </summary>
        /// <remarks>
        /// The localizable description attribute is part of the type converter system allowing a helpful description
        /// to be displayed in property grids.
        /// </remarks>
        [LocalizableDescription(nameof(Resources.SpeedBetweenLines), typeof(Resources))]
        [ResultColumn(5)]
        public SpeedKilometresPerHour? SpeedBetweenLines => SpeedDelta;

        /// <summary>
        /// Gets the Distance Between Lines.
        /// </summary>
        /// <remarks>
        /// The localizable description attribute is part of the type converter system allowing a helpful description
        /// to be displayed in property grids.
        /// </remarks>
        [LocalizableDescription(nameof(Resources.DistanceBetweenLines), typeof(Resources))]
        [ResultColumn(6)]
        public DistanceMetres? DistanceBetweenLines => DistanceDelta;
    }
}
