// Namespaces that files of this library import but from which they use no type; declaring them lets
// those using directives resolve.
namespace Melmevo.LabSat.Library { }
namespace Melmevo.LabSat.Plugins.Extensions { }
namespace Melmevo.LabSat.Plugins.Views { }
