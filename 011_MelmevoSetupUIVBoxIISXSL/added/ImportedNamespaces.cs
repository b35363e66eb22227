// The UI's modules control imports this namespace of another layer of the set-up program; no type of it
// is used here, so it is declared empty.
namespace Melmevo.Setup.ModulesBase
{
}
