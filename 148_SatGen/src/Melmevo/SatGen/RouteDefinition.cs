/*
 * Three ways to define a route: Auto, Performance or Accurate.
 */
namespace Melmevo.SatGen;

public enum RouteDefinition
{
    Auto,
    Performance,
    Accurate
}
