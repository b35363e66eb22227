// VboxFileTrajectory and SignalCurveCache import these namespaces of the geodetics, session and LabSat
// libraries; no type of them is used, so they are declared empty here (an empty namespace of another assembly is not visible to this one).
namespace Melmevo.Geodetics.MathsHelper
{
}

namespace Melmevo.SessionManager.Interfaces
{
}

namespace Melmevo.Gnss.LabSat
{
}
