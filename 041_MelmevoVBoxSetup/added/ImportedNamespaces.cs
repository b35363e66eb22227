// The speed sensor module imports the set-up program's module contract namespace; no type of it
// is used by the module, so it is declared empty here.
namespace Melmevo.Setup.ModulesContract
{
}
