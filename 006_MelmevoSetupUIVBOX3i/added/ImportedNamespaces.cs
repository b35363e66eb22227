// The UI's files import namespaces of another layer of the set-up program; no type of them is used
// here, so they are declared empty.
namespace Melmevo.Setup
{
}

namespace Melmevo.Setup.ModulesBase
{
}
