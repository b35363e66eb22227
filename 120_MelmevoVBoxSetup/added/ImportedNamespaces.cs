// The module imports these namespaces of other layers of the set-up program (serialisation, the
// framework's communication and tool set-up interfaces); no type of them is used by the module, so
// they are declared empty here.
namespace Melmevo.Comms.Serialisation
{
}

namespace Melmevo.Setup.Framework.Interfaces.Communications
{
}

namespace Melmevo.Setup.Framework.Interfaces.ToolSetup
{
}
