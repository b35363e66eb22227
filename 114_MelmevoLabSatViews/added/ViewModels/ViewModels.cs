// The view imports this namespace, where Caliburn.Micro looks for the view-model of ScenarioView by
// name; no type of it is called from this assembly.
namespace Melmevo.LabSat.ViewModels
{
}
