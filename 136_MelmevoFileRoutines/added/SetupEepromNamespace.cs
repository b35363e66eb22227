// Data file routines import the namespaces of the set-up program's EEPROM definitions and of the
// core file helpers; no type of them is used by this library, so they are declared empty here.
namespace Melmevo.Setup.Eeprom
{
}

namespace Melmevo.Core.File
{
}
