// The main window's second file imports this namespace of another layer of the set-up program; no
// type of it is used, so it is declared empty here.
namespace Melmevo.Setup.ModulesContract
{
}
