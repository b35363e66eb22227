// The view pages' code-behind imports these namespaces of other layers of the set-up program; no
// type of them is used by the pages, so they are declared empty here.
namespace Melmevo.SetupUI.SetupUnitType
{
}

namespace Melmevo.VDMS
{
}

namespace Melmevo.SetupUI.Base
{
}

namespace Melmevo.Setup.Modules.Options
{
}

namespace Melmevo.Setup.ModulesContract
{
}

namespace Melmevo.SetupUI.Core
{
}
