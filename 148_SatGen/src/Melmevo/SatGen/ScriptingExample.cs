/*
 * Names the built-in scripting examples, from simple shapes and pole circles to rockets.
 */
namespace Melmevo.SatGen;

public enum ScriptingExample
{
    Acceleration,
    Circle,
    Square,
    FigureOfEight,
    AirportTakeoff,
    NorthPoleCircle,
    SouthPoleCircle,
    EquatorCircle,
    CircleAroundASetPoint,
    SquareWithStopsUsingRepeatCommand,
    Rocket,
    ConstantAcceleration
}
