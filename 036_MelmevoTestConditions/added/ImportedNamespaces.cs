// Some files import these namespaces without using a type of them: Melmevo.SessionManager (part 056,
// which this library does not reference) and Melmevo.LapTiming.Corrections (not in part 026).
namespace Melmevo.SessionManager
{
}

namespace Melmevo.LapTiming.Corrections
{
}
