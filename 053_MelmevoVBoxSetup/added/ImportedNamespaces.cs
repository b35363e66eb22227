// Module files import these namespaces of other layers of the set-up program (EEPROM helpers,
// module contract, filters, Windows helpers); no type of them is used by this library, so they
// are declared empty here.
namespace Melmevo.Eeprom
{
}

namespace Melmevo.Setup.Misc
{
}

namespace Melmevo.Setup.ModulesContract.Interfaces
{
}

namespace Melmevo.FileRoutines.AnalogueChannel
{
}

namespace Melmevo.SerialBus
{
}

namespace Melmevo.Core.Windows
{
}

namespace Melmevo.VBox.Setup.Helpers
{
}

namespace Melmevo.Maths.RL_Filters
{
}

namespace Melmevo.DataSource.Win
{
}
