// The module's files import these namespaces of the set-up program's module layers; no type of them
// is used by the module, so they are declared empty here.
namespace Melmevo.Setup.ModulesBase
{
}

namespace Melmevo.Setup.Eeprom
{
}
