/*
 * Gives each kind of structure a fixed unsigned 32-bit code from 1 to 9; no member has the value
 * zero.
 */
namespace Melmevo.FileRoutines
{
  public enum VbcStructureType : uint
  {
    Comments = 1,
    SingleLane = 2,
    CornerInfo = 3,
    StaticPoints = 4,
    ContactPointsSubject = 5,
    ContactPointsTarget1 = 6,
    ContactPointsTarget2 = 7,
    RobotElririxSettings = 8,
    /// <summary>
    /// Target3 takes code 9 because 8 is already used by the preceding member.
    /// </summary>
    ContactPointsTarget3 = 9,
  }
}
