using System;
using Melmevo.DataSource;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Dashboard data class to be used with lap time table.
    /// </summary>
    public class DashBoardDataEventArgs : EventArgs, IDashboardData
    {
        #region Fields
        /// <summary>
        /// Key used to specify which dashboard control to update.
        /// </summary>
        private readonly string key;

        /// <summary>
        /// Group key to specify which group to update.
        /// </summary>
        private readonly int group;

        /// <summary>
        /// Values to be changed on the dashboard guage.
        /// Note In generic control it is speed. But for other tables can be some other value.
        /// </summary>
        private readonly (TimeSeconds time, SpeedKilometresPerHour speed, object value, ValueCategory category)[] values;

        #endregion Fields

        #region Methods

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DashBoardDataEventArgs"/> class.
        /// </summary>
        /// <param name="Key">Key used to identifiy which group the data belongs to.
        /// Key should be unique within a group and between groups.
        /// Example of incorrect usage:
        /// Group 0:
        /// Key1
        /// Key2
        /// Key1 -> Values will be overwritten in Group 0
        /// Group 0:
        /// Key1
        /// Group 1:
        /// Key2
        /// Key2 -> Values will be overwritten in Group 1
        /// </param>
        /// <param name="values">Values to be changed on the dashboard guage.(Speed, other values i.e. lap times).</param>
        /// <param name="group">Group to which key belongs.</param>
        public DashBoardDataEventArgs(string Key, (TimeSeconds time, SpeedKilometresPerHour speed, object value, ValueCategory category)[] values, int group = 0)
        {
            // The array is kept as given, not copied.
            key = Key;
            this.values = values;
            this.group = group;
        }

        /// <summary>Initializes a new instance of the <see cref="DashBoardDataEventArgs" /> class.</summary>
        /// <param name="Key">      Key used to identifiy which group the data belongs to.
        ///                    Key should be unique within a group and between groups.
        ///                    Example of incorrect usage:
        ///                    Group 0:
        ///                    Key1
        ///                    Key2
        ///                    Key1 -> Values will be overwritten in Group 0
        ///                    Group 0:
        ///                    Key1
        ///                    Group 1:
        ///                    Key2
        ///                    Key2 -> Values will be overwritten in Group 1.</param>
        /// <param name="UtcTime">Utc time of value.</param>
        /// <param name="Speed">  The speed.</param>
        /// <param name="Value">  Values to be shown on the dashboard guage.(Speed, other values i.e. lap times).</param>
        /// <param name="category">The category of the value.</param>
        /// <param name="group">Group to which key belongs.</param>
        public DashBoardDataEventArgs(string Key, TimeSeconds UtcTime, SpeedKilometresPerHour Speed, object Value, ValueCategory category = ValueCategory.None, byte group = 0) :
            this(Key, new[] { (UtcTime, Speed, Value, category) }, group)
        {
        }
        #endregion Constructors

        #endregion Methods

        #region Properties

        public string Key => key;

        /// <summary>
        /// Groups 0 and 1 share the bare key, so the same key in those groups maps to one
        /// UniqueKey; from group 2 the number is appended, e.g. "Speed" in group 3 becomes
        /// "Speed3".
        /// </summary>
        public string UniqueKey => group <= 1 ? key : key + group;

        /// <summary>
        /// The array itself is returned, so callers can change its elements.
        /// </summary>
        public (TimeSeconds time, SpeedKilometresPerHour speed, object value, ValueCategory category)[] Values => values;

        /// <summary>
        /// The single-value constructor takes the group as a byte, so it only reaches groups 0 to
        /// 255.
        /// </summary>
        public int GroupId => group;

        #endregion Properties

        /// <summary>
        /// Marks how a value should be presented; None is the default for the single-value
        /// constructor.
        /// </summary>
        public enum ValueCategory
        {
            None,
            OK,
            NotOK,
            High,
            Low,
            NotStarted,
            InProgress,
            Complete,
            Flash,
            Positive,
            Negative,
            // The plug-ins' categories: a plain value, a valid reading, and a status that is fine or critical.
            Default,
            Valid,
            StatusOK,
            StatusCritical
        }
    }
}
