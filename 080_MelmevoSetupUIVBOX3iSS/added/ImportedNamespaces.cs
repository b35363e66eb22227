// The UI's files import these namespaces of other layers of the set-up program and of the module; no
// type of them is used here, so they are declared empty.
namespace Melmevo.Setup.SpeedSensorWithKalmanFilter
{
}

namespace Melmevo.Setup.VboxSpeedSensorWithKF
{
}

namespace Melmevo.Helpers
{
}

namespace Melmevo.Helpers.Exceptions
{
}

namespace Melmevo.Editor
{
}

namespace Melmevo.Core.ViewModel
{
}

namespace Melmevo.Utilities.Maths
{
}
