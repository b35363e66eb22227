// The session files import these namespaces of the set-up program, the database layer, the analogue
// channels and the utility libraries; no type of them is used by this library, so they are declared
// empty here (an empty namespace of another assembly is not visible to this one).
namespace Melmevo.Setup.Eeprom
{
}

namespace Melmevo.SessionManager.Database
{
}

namespace Melmevo.SessionManager.Analog.Channels
{
}

namespace Melmevo.DataSource.Database
{
}

namespace Melmevo.DataSource.Utils
{
}

namespace Melmevo.SessionManageInterface
{
}

namespace Melmevo.Utilities.Gps
{
}

namespace Melmevo.Utilities.ExtensionMethods
{
}

namespace Melmevo.FileRoutines.Csv
{
}

namespace Melmevo.FileRoutines.Kml
{
}

namespace Melmevo.FileRoutines.Vbo
{
}

namespace Melmevo.VBox.Setup
{
}
