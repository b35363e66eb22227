using Melmevo.DataSource;
using Melmevo.Utilities;

namespace Melmevo.FileRoutines
{
    public enum StructureType : uint
    {
        /// <summary>
        /// Later members count up from 1; reordering or inserting shifts their values.
        /// </summary>
        Comments = 1,
        SingleLane,
        CornerInfo,
        StaticPoints,
        ContactPointsSubject,
        ContactPointsTarget1,
        ContactPointsTarget2,
        RobotElririxSettings,
        /// <summary>
        /// Takes value 9, after RobotElririxSettings; new kinds go last so existing values hold.
        /// </summary>
        ContactPointsTarget3,
    }
}
