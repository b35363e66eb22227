// The pages import namespaces of a later layout of this UI (a view model per page, and the set-up
// program's contract); no type of them is used by the pages, so they are declared empty here. The
// GPS and IMU pages import their view models' static members and use none of them.
namespace Melmevo.Setup
{
}

namespace Melmevo.SetupUI.VB05_100SPS.Imu
{
    public static class ImuViewModel
    {
    }
}

namespace Melmevo.SetupUI.VB05_100SPS.InputOutput
{
}

namespace Melmevo.SetupUI.VB05_100SPS.Gps
{
    public static class GpsViewModel
    {
    }
}
