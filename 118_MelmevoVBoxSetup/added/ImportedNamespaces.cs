// The module imports these namespaces of other layers of the set-up program (the module contract,
// the core's HTML helpers); no type of them is used by the module, so they are declared empty here.
namespace Melmevo.Setup.ModulesContract
{
}

namespace Melmevo.Core.Html
{
}
