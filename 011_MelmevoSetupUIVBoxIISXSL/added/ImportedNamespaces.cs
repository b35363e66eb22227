// The UI's modules control imports this namespace of another layer of the set-up program; of its types the
// control uses only AdasModule (added/ModulesBase/AdasModule.cs).
namespace Melmevo.Setup.ModulesBase
{
}
