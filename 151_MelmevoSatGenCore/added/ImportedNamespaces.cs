// The outputs and the scenario import the LabSat device namespace; no type of it is used, so it is declared
// empty here (an empty namespace of another assembly is not visible to this one).
namespace Melmevo.Gnss.LabSat
{
}
