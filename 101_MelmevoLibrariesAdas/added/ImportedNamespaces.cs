// A namespace that ILaneDepartureResult.cs imports but from which it uses no type; declaring it lets the
// using directive resolve.
namespace Melmevo.Libraries.Adas.LaneDepartureWarning { }
