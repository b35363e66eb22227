// The module's model imports this namespace of another layer of the set-up program; no type of it is
// used by the module, so it is declared empty here.
namespace Melmevo.Setup.ViewModel
{
}
